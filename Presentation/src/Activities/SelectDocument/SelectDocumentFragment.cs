/*
 * Lists the documents that match the filter passed in as arguments, sorted by Id or by expected
 * date, and opens the one the user confirms. OnCreateView reads the filter and the saved sort
 * order and builds the list. OnResume runs one of two queries, either by the plain filter or by
 * item, and hands the result to LoadDocuments. SetItems sorts the documents field and fills the
 * adapter, so both a fresh load and a sort-menu choice go through it. A tapped document opens a
 * dialog whose callback starts DocumentActivity.
 */
using Android.Views;
using Android.Widget;
using LSOmni.Common.Util;
using Presentation.Activities.Base;
using Presentation.Activities.Document;
using Presentation.Adapters;
using Presentation.Dialogs;
using Presentation.Models;
using Presentation.Utils;
using Presentation.Utils.Utils;
using System.Collections.Generic;
using System.Linq;

namespace Presentation.Activities.SelectDocument
{
    public class SelectDocumentFragment : InventoryFragment
    {
        /// <summary>
        /// The list currently shown, kept sorted by SetItems. It is reassigned on each load and
        /// each sort change, and may be null.
        /// </summary>
        private List<LSRetail.Omni.Domain.DataModel.Inventory.Documents.Document> documents;

        private DocumentAdapter adapter;
        private DocumentModel documentModel;
        private LSRetail.Omni.Domain.DataModel.Inventory.Documents.DocumentInputType inputType;
        private bool isReceivePO;

        private LSRetail.Omni.Domain.DataModel.Inventory.Documents.DocumentSortOrder sortOrder;
        private LSRetail.Omni.Domain.DataModel.Inventory.Documents.DocumentValueType valueType;
        private string value;
        private LSRetail.Omni.Domain.DataModel.Inventory.Documents.DocumentProcessType documentProcessType;
        private string locationCode;
        private LSRetail.Omni.Domain.DataModel.Inventory.Documents.DocumentType documentType;
        /// <summary>
        /// Non-null only when the arguments carried an ItemId; this decides which query OnResume
        /// runs.
        /// </summary>
        private LSRetail.Omni.Domain.DataModel.Inventory.Documents.ItemDocument itemDocument;

        private AndroidX.RecyclerView.Widget.RecyclerView documentRecyclerView;
        private View emptyView;
        private string itemNo;


        public static SelectDocumentFragment NewInstance()
        {
            return new SelectDocumentFragment();
        }

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Android.OS.Bundle savedInstanceState)
        {
            // Needed for the system to call OnCreateOptionsMenu and OnOptionsItemSelected on this
            // fragment.
            HasOptionsMenu = true;
            documentModel = new DocumentModel(Activity);

            // The sort choice is kept in preferences under DocumentSortOrder so it lasts between
            // visits. With nothing stored, it starts as Date.
            sortOrder = (LSRetail.Omni.Domain.DataModel.Inventory.Documents.DocumentSortOrder)PreferenceUtils.GetInt(Activity, "DocumentSortOrder", (int)LSRetail.Omni.Domain.DataModel.Inventory.Documents.DocumentSortOrder.Date);

            valueType = (LSRetail.Omni.Domain.DataModel.Inventory.Documents.DocumentValueType)Arguments.GetInt("ValueType", 0);
            value = Arguments.GetString("Value", "");
            documentProcessType = (LSRetail.Omni.Domain.DataModel.Inventory.Documents.DocumentProcessType)Arguments.GetInt("DocumentProcessType", 0);

            locationCode = Arguments.GetString("LocationCode", "");
            documentType = (LSRetail.Omni.Domain.DataModel.Inventory.Documents.DocumentType)Arguments.GetInt("DocumentType", 0);
            inputType = (LSRetail.Omni.Domain.DataModel.Inventory.Documents.DocumentInputType)Arguments.GetInt("InputType", 0);
            isReceivePO = Arguments.GetBoolean("IsReceivePO", false);
            itemNo = Arguments.GetString("ItemNo", string.Empty);

            var caption = Arguments.GetString("Caption", string.Empty);
            if (!AppData.UseDebugSettings(Activity))
            {
                Activity.Title = caption;
            }

            // An item filter is built only when ItemId is present. The second item number and both
            // variants default to empty strings if their keys are missing.
            if (Arguments.ContainsKey("ItemId"))
            {
                itemDocument = new LSRetail.Omni.Domain.DataModel.Inventory.Documents.ItemDocument
                {
                    ItemNo1 = Arguments.GetString("ItemId",string.Empty),
                    ItemNo2 = Arguments.GetString("ItemId2",string.Empty),
                    Variant1 = Arguments.GetString("VariantId",string.Empty),
                    Variant2 = Arguments.GetString("VariantId2",string.Empty)
                };
            }

            var view = ViewUtils.Inflate(inflater, Resource.Layout.selectdocument, null, true);
            documentRecyclerView = view.FindViewById<AndroidX.RecyclerView.Widget.RecyclerView>(Resource.Id.documentRecyclerView);
            emptyView = view.FindViewById(Resource.Id.emptyTextView);
            ImageUtils.TintImage(view.FindViewById<ImageView>(Resource.Id.imageView).Drawable, new Android.Graphics.Color(AndroidX.Core.Content.ContextCompat.GetColor(Activity, Resource.Color.activityColor)));
            documentRecyclerView.SetLayoutManager(new AndroidX.RecyclerView.Widget.LinearLayoutManager(Activity));
            documentRecyclerView.HasFixedSize = true;
            documentRecyclerView.AddItemDecoration(new DefaultItemDecoration(Activity));

            adapter = new DocumentAdapter(ItemClicked);
            documentRecyclerView.SetAdapter(adapter);
    
            return view;
        }

        /// <summary>
        /// The local list shadows the field until LoadDocuments stores it there. The query runs on
        /// every resume, so the list is fetched again after returning from an opened document.
        /// </summary>
        public override async void OnResume()
        {
            base.OnResume();
            List<LSRetail.Omni.Domain.DataModel.Inventory.Documents.Document> documents;

            // The plain query also passes itemNo, the ItemNo argument (empty when not given).
            if (itemDocument == null)
            {
                documents = await documentModel.GetDocuments(AppData.Terminal.Store.Id, AppData.Terminal.Id, valueType, value, documentProcessType, locationCode, documentType, inputType, isReceivePO, itemNo);
            }
            else
            {
                documents = await documentModel.GetItemDocuments(AppData.Terminal.Store.Id, AppData.Terminal.Id, valueType, value, documentProcessType, locationCode, itemDocument, inputType, isReceivePO);
            }
            LoadDocuments(documents);
        }

        private void LoadDocuments(List<LSRetail.Omni.Domain.DataModel.Inventory.Documents.Document> documents)
        {
            // Null and empty results both show the empty view. The list is still stored and passed
            // on, and SetItems handles null through its null-conditional operators.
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

            this.documents = documents;
            SetItems();
        }

        /// <summary>
        /// Id order is ascending. Any other sort value takes the date branch, newest expected date
        /// first: expected dates on days 1, 5 and 3 become 5, 3, 1. The LINQ sorts are stable, so
        /// equal keys keep their fetched order. The sorted copy replaces the field, so later sorts
        /// start from it.
        /// </summary>
        private void SetItems()
        {
            if (sortOrder == LSRetail.Omni.Domain.DataModel.Inventory.Documents.DocumentSortOrder.Id)
            {
                documents = documents?.OrderBy(x => x.Id).ToList();
            }
            else
            {
                documents = documents?.OrderByDescending(x => x.ExpectedDate).ToList();
            }
            adapter.SetItems(documents);
        }

        /// <summary>
        /// The document is opened only through the callback handed to the dialog. It passes the
        /// document's Id and number, the number again as the caption, and the input type, document
        /// type, location and receive flag.
        /// </summary>
        private void ItemClicked(LSRetail.Omni.Domain.DataModel.Inventory.Documents.Document document)
        {
            var dialog = new OpenDocumentDialog(document, () =>
            {
                var intent = new Android.Content.Intent();
                intent.SetClass(Activity, typeof(DocumentActivity));

                intent.PutExtra("DocumentId", document.Id);
                intent.PutExtra("DocumentNumber", document.DocumentNumber);
                intent.PutExtra("InputType", (int)inputType);
                intent.PutExtra("DocumentType", (int)documentType);
                intent.PutExtra("LocationCode", locationCode);
                intent.PutExtra("IsReceivePO", isReceivePO);

                intent.PutExtra("Caption", document.DocumentNumber);

                StartActivity(intent);
            });
            dialog.Show(Activity);
        }

        public override void OnCreateOptionsMenu(IMenu menu, MenuInflater inflater)
        {
            // Inflates the menu whose item ids OnOptionsItemSelected handles.
            inflater.Inflate(Resource.Menu.menu, menu);
            base.OnCreateOptionsMenu(menu, inflater);
        }

        public override bool OnOptionsItemSelected(IMenuItem item)
        {
            // A sort choice is first saved to preferences so it is restored next time. Then the
            // field is set and the current list is re-sorted without fetching again. Other items
            // fall through to the base handler.
            switch (item.ItemId)
            {
                case Resource.Id.sortById:
                    {
                        PreferenceUtils.SetInt(Activity, "DocumentSortOrder", (int)LSRetail.Omni.Domain.DataModel.Inventory.Documents.DocumentSortOrder.Id);
                        sortOrder = LSRetail.Omni.Domain.DataModel.Inventory.Documents.DocumentSortOrder.Id;
                        SetItems();
                        return true;
                    }
                case Resource.Id.sortByDate:
                    {
                        PreferenceUtils.SetInt(Activity, "DocumentSortOrder", (int)LSRetail.Omni.Domain.DataModel.Inventory.Documents.DocumentSortOrder.Date);
                        sortOrder = LSRetail.Omni.Domain.DataModel.Inventory.Documents.DocumentSortOrder.Date;
                        SetItems();
                        return true;
                    }
            }

            return base.OnOptionsItemSelected(item);
        }
    }
}
