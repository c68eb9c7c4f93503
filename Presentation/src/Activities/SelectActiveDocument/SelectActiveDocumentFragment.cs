/*
 * Shows the active documents that match the filter passed in by the starting screen, and opens a
 * document selection for the one tapped. OnCreateView copies the filter values out of Arguments
 * into fields and builds the list. OnResume then fetches the documents for this store and
 * terminal, so the list refreshes on every return to the screen. ItemClicked forwards the same
 * filter to SelectDocumentActivity, with Value replaced by the chosen document's Id.
 */
using Android.OS;
using Android.Views;
using Android.Widget;
using LSOmni.Common.Util;
using Presentation.Activities.Base;
using Presentation.Adapters;
using Presentation.Models;
using Presentation.Utils;
using Presentation.Utils.Utils;
using System.Collections.Generic;

namespace Presentation.Activities.SelectActiveDocument
{
    public class SelectActiveDocumentFragment : InventoryFragment
    {
        /// <summary>
        /// Holds the last fetched list, which may be null when the query returned nothing.
        /// </summary>
        private List<LSRetail.Omni.Domain.DataModel.Inventory.Documents.ActiveDocumentValue> activeDocuments;

        private ActiveDocumentAdapter adapter;
        private DocumentModel documentModel;
        private LSRetail.Omni.Domain.DataModel.Inventory.Documents.DocumentInputType inputType;
        private bool isReceivePO;

        private LSRetail.Omni.Domain.DataModel.Inventory.Documents.DocumentValueType valueType;
        private string value;
        private LSRetail.Omni.Domain.DataModel.Inventory.Documents.DocumentProcessType documentProcessType;
        private string locationCode;
        private LSRetail.Omni.Domain.DataModel.Inventory.Documents.DocumentType documentType;
        
        private AndroidX.RecyclerView.Widget.RecyclerView documentRecyclerView;
        private View emptyView;


        public static SelectActiveDocumentFragment NewInstance()
        {
            return new SelectActiveDocumentFragment();
        }

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            documentModel = new DocumentModel(Activity);

            // Each key falls back to 0 or an empty string when absent, so an enum field then holds
            // its zero value. The fragment expects Arguments to be set, as the hosting activity
            // does from its intent extras.
            valueType = (LSRetail.Omni.Domain.DataModel.Inventory.Documents.DocumentValueType)Arguments.GetInt("ValueType", 0);
            value = Arguments.GetString("Value", "");
            documentProcessType = (LSRetail.Omni.Domain.DataModel.Inventory.Documents.DocumentProcessType)Arguments.GetInt("DocumentProcessType", 0);
            locationCode = Arguments.GetString("LocationCode", "");
            documentType = (LSRetail.Omni.Domain.DataModel.Inventory.Documents.DocumentType)Arguments.GetInt("DocumentType", 0);
            inputType = (LSRetail.Omni.Domain.DataModel.Inventory.Documents.DocumentInputType)Arguments.GetInt("InputType", 0);
            isReceivePO = Arguments.GetBoolean("IsReceivePO", false);

            var caption = Arguments.GetString("Caption", string.Empty);
            // With debug settings on, the title stays as the activity's own label instead of the
            // caption.
            if (!AppData.UseDebugSettings(Activity))
            {
                Activity.Title = caption;
            }
     
            var view = ViewUtils.Inflate(inflater, Resource.Layout.selectactivedocument, null, true);
            documentRecyclerView = view.FindViewById<AndroidX.RecyclerView.Widget.RecyclerView>(Resource.Id.documentRecyclerView);
            emptyView = view.FindViewById(Resource.Id.emptyView);
            ImageUtils.TintImage(view.FindViewById<ImageView>(Resource.Id.imgEmpty).Drawable, new Android.Graphics.Color(AndroidX.Core.Content.ContextCompat.GetColor(Activity, Resource.Color.activityColor)));
            view.FindViewById<TextView>(Resource.Id.tvEmpty).Text = GetString(Resource.String.empty_active_documents);
            documentRecyclerView.SetLayoutManager(new AndroidX.RecyclerView.Widget.LinearLayoutManager(Activity));
            documentRecyclerView.HasFixedSize = true;
            documentRecyclerView.AddItemDecoration(new DefaultItemDecoration(Activity));

            // Taps on a row come back through ItemClicked with the tapped document.
            adapter = new ActiveDocumentAdapter(ItemClicked);
            documentRecyclerView.SetAdapter(adapter);

            return view;
        }

        public override void OnResume()
        {
            base.OnResume();
            // LoadDocuments is async void, so OnResume returns before the list is filled; the
            // fetch runs again on each resume.
            LoadDocuments();
        }

        private async void LoadDocuments()
        {
            var documents = await documentModel.GetActiveDocuments(AppData.Terminal.Store.Id, AppData.Terminal.Id, valueType, value, documentProcessType, locationCode, documentType);
            // A null or empty result hides the list and shows the empty message. The result, null
            // included, is passed to the adapter in both cases.
            if (documents == null || documents.Count == 0)
            {
                documentRecyclerView.Visibility = ViewStates.Gone;
                emptyView.Visibility = ViewStates.Visible;
            }
            else
            {
                documentRecyclerView.Visibility = ViewStates.Visible;
                emptyView.Visibility = ViewStates.Gone;
            }

            activeDocuments = documents;
            adapter.SetItems(activeDocuments);
        }

        /// <summary>
        /// Starts SelectDocumentActivity, whose fragment reads the same keys. Location, value type,
        /// process type, document type, input type and the receive flag pass through unchanged,
        /// while Value becomes the active document's Id and the caption its Name.
        /// </summary>
        private void ItemClicked(LSRetail.Omni.Domain.DataModel.Inventory.Documents.ActiveDocumentValue activeDocument)
        {
            var intent = new Android.Content.Intent();
            intent.SetClass(Activity, typeof(Activities.SelectDocument.SelectDocumentActivity));

            intent.PutExtra("LocationCode", locationCode);
            intent.PutExtra("ValueType", (int)valueType);
            intent.PutExtra("Value", activeDocument.Id);
            intent.PutExtra("DocumentProcessType", (int)documentProcessType);
            intent.PutExtra("DocumentType", (int)documentType);
            intent.PutExtra("InputType", (int)inputType);
            intent.PutExtra("IsReceivePO", isReceivePO);
            intent.PutExtra("Caption", activeDocument.Name);

            StartActivity(intent);
        }
    }
}
