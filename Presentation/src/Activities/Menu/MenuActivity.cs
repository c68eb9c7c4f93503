/*
 * Loads the staff member's menu tree after the list is set up, so the list starts empty and fills
 * when the call returns. A tap maps fixed entry ids to their screens and opens the document search
 * dialog for one id. Any other id is treated as a worksheet id and resolved through MaskModel
 * before a screen is chosen. Every screen started from Open gets the same three extras from the
 * entry. SearchDocument instead opens the document screen with the found document's own id and
 * number.
 */
using System;
using Android.App;
using Android.Content;
using Android.OS;
using Android.Widget;
using AndroidX.AppCompat.App;
using AndroidX.RecyclerView.Widget;
using LSRetail.Omni.Domain.DataModel.Inventory.Masks.SpecialCase;
using LSRetail.Omni.Domain.DataModel.Inventory.Menus;
using Presentation.Adapters;
using Presentation.Dialogs;
using Presentation.Models;

namespace Presentation.Activities.Menu
{
    /// <summary>
    /// The logged-on staff member's menu (MenuModel.GetMenuTree); a tapped entry opens its screen (or the
    /// worksheet it names) with the entry's description as caption.
    /// </summary>
    [Activity(Label = "Menu")]
    public class MenuActivity : AppCompatActivity
    {
        private TextRowAdapter<MenuItem> adapter;

        /// <summary>
        /// The layout and adapter exist before the await, so a tap during loading finds an empty
        /// list.
        /// </summary>
        protected override async void OnCreate(Bundle bundle)
        {
            base.OnCreate(bundle);
            SetContentView(Resource.Layout.layout_list);
            // This needs AppData.Terminal, which the login screen sets; the title is the staff
            // member's name.
            Title = AppData.Terminal.Staff.Name;
            // The detail line shows the entry id, which Open also uses to pick the screen.
            adapter = new TextRowAdapter<MenuItem>(entry => entry.Description, entry => entry.Id, Open);
            var list = FindViewById<RecyclerView>(Resource.Id.listRecyclerView);
            list.SetLayoutManager(new LinearLayoutManager(this));
            list.SetAdapter(adapter);
            var menuTree = await new MenuModel(this).GetMenuTree(AppData.Terminal.Staff);
            // A null tree passes null to SetItems, which the adapter shows as zero rows.
            adapter.SetItems(menuTree?.Items);
        }

        private async void Open(MenuItem entry)
        {
            Type screen;
            // Ids are compared exactly, so case matters.
            switch (entry.Id)
            {
                case "SpgCheck":
                    screen = typeof(SpgCheck.SpgCheckActivity);
                    break;
                case "SelectActiveDocument":
                    screen = typeof(SelectActiveDocument.SelectActiveDocumentActivity);
                    break;
                case "UnsentWorksheets":
                    screen = typeof(UnsentWorksheets.UnsentWorksheetsActivity);
                    break;
                case "Settings":
                    screen = typeof(Settings.SettingsActivity);
                    break;
                case "GeneralSettings":
                    screen = typeof(Settings.GeneralSettingsActivity);
                    break;
                case "DocumentSearch":
                    // Open returns at once; SearchDocument runs later with the number the dialog
                    // reports.
                    new DocumentSearchDialog(SearchDocument).Show(this, entry.Description);
                    return;
                default:
                    // any other entry names a worksheet; one counted by area asks for its area first
                    var mask = await new MaskModel(this).MaskGetById(entry.Id);
                    if (mask is UnknownMask)
                    {
                        return; // the model has shown why
                    }
                    // When UseArea is set, the worksheet goes to the area screen, which asks for
                    // an area before loading.
                    screen = mask.UseArea ? typeof(CountingArea.CountingAreaActivity) : typeof(Journal.JournalActivity);
                    break;
            }
            var intent = new Intent(this, screen);
            // Every target screen gets MaskId, including entries that are not worksheets.
            intent.PutExtra("MaskId", entry.Id);
            intent.PutExtra("Caption", entry.Description);
            intent.PutExtra("IsReceivePO", entry.Id == "SelectActiveDocument"); // the entry receives purchase orders
            StartActivity(intent);
        }

        /// <summary>
        /// Finds the document with the entered number and, once its open dialog is confirmed, shows it.
        /// </summary>
        private async void SearchDocument(string documentNumber)
        {
            var documentModel = new DocumentModel(this);
            // Looks the document up by the entered number; the id in the result is what the
            // document screen needs.
            var document = await documentModel.GetDocumentByNumber(documentNumber);
            if (document == null)
            {
                Toast.MakeText(this, string.Format(GetString(Resource.String.app_document_not_found), documentNumber), ToastLength.Long).Show();
                return;
            }
            // This is deferred so it runs only after the open dialog confirms; the intent carries
            // the document id and shows the document number as the caption.
            Action open = () =>
            {
                var intent = new Intent(this, typeof(Document.DocumentActivity));
                intent.PutExtra("DocumentId", document.Id);
                intent.PutExtra("Caption", document.DocumentNumber);
                StartActivity(intent);
            };
            // A second lookup decides which confirmation dialog to show; DocumentActivity repeats
            // the same ASN check each time it resumes.
            var asnDocument = await documentModel.GetAsnDocument(document.Id);
            if (asnDocument != null)
            {
                new OpenAsnDocumentDialog(asnDocument, open).Show(this);
            }
            else
            {
                new OpenDocumentDialog(document, open).Show(this);
            }
        }
    }
}
