/*
 * Checks a scan-and-go order: it loads the order for the barcode passed in, lists its lines and
 * lets staff mark lines as counted by scanning, typing or picking items. Each item found is
 * matched to the first uncounted line with the same item, unit, variant and quantity, and marking
 * that line rebuilds the list, totals and remaining-items bar through UpdateOrder. A search with
 * no barcode match swaps in a paged item lookup list that shares the searchInProgress flag with
 * paging. Confirming logs a positive result; reporting a mismatch refunds and logs a negative one,
 * and success closes the screen.
 */
using Android.App;
using Android.OS;
using Android.Views;
using Android.Widget;
using AndroidX.AppCompat.Widget;
using AndroidX.RecyclerView.Widget;
using LSRetail.Omni.Domain.DataModel.Base.Base;
using LSRetail.Omni.Domain.DataModel.Inventory.Barcode;
using LSRetail.Omni.Domain.DataModel.Inventory.Items;
using LSRetail.Omni.Domain.DataModel.Inventory.Items.SpecialCase;
using LSRetail.Omni.Domain.DataModel.ScanPayGo.Checkout;
using LSRetail.Omni.Domain.Services.Inventory.ScanPayGo;
using LSRetail.Omni.Infrastructure.Data.Omniservice.Inventory.ScanPayGo;
using Presentation.Activities.Base;
using Presentation.Adapters;
using Presentation.Dialogs;
using Presentation.Models;
using Presentation.Utils;
using Presentation.Utils.Utils;
using System;
using System.Collections.Generic;
using System.Linq;
using ZXing;
using Xamarin.Essentials;


namespace Presentation.Activities.SpgCheck
{
    public class SpgCheckDetailFragment : InventoryFragment, View.IOnClickListener, AndroidX.AppCompat.Widget.SearchView.IOnQueryTextListener
    {
        /// <summary>
        /// Service and repository are created once per view and passed together on every call.
        /// </summary>
        private ScanPayGoService service;
        private ScanPayGoRepository repository;
        private ItemModel itemModel;
        private string barcode;
        /// <summary>
        /// Loaded once in LoadCustomerOrder; lines are flagged counted in place and every redraw
        /// reads from it, so it must be set before any scan handler runs.
        /// </summary>
        OrderCheck orderCheck;

        private AndroidX.AppCompat.Widget.SearchView searchView;
        /// <summary>
        /// Null while the order list is shown; once a search falls back to item search, it holds
        /// the accumulated lookup results in pages of 50.
        /// </summary>
        private List<InventoryItem> searchItems;
        /// <summary>
        /// Guards ItemSearch and LoadMoreItems against overlapping requests; a call made while it
        /// is set is dropped, not queued.
        /// </summary>
        private bool searchInProgress;
        private ScrollListener listener;

        private RecyclerView itemRecyclerView;
        private SpgCheckDetailAdapter checkDetailAdapter;
        private ItemLookupAdapter itemLookupAdapter;
        private TextView itemsToScanLeft;

        private TextView total;
        private TextView qty;
        private TextView numberOfItems;

        public static SpgCheckDetailFragment NewInstance()
        {
            return new SpgCheckDetailFragment();
        }

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            if (!AppData.UseDebugSettings(Activity))
            {
                // In debug mode the title is left as it is; otherwise the Caption extra, which the
                // entry screen fills with the scanned code, becomes the title.
                Activity.Title = Arguments.GetString("Caption", string.Empty);
            }

            itemModel = new ItemModel(Activity);
            service = new ScanPayGoService();
            repository = new ScanPayGoRepository();
            // The order barcode, used both to load the check and later to request a refund.
            barcode = Arguments.GetString("Barcode", string.Empty);

            View view = Utils.Utils.ViewUtils.Inflate(inflater, Resource.Layout.fragment_spgcheck_detail, null, attachToRoot: true);
            searchView = view.FindViewById<AndroidX.AppCompat.Widget.SearchView>(Resource.Id.searchView);
            searchView.SetIconifiedByDefault(false);
            searchView.SetOnQueryTextListener(this);
            view.FindViewById<ImageView>(Resource.Id.scan_btn).SetOnClickListener(this); //scan button

            itemRecyclerView = view.FindViewById<RecyclerView>(Resource.Id.itemRecyclerView);
            itemRecyclerView.SetLayoutManager(new LinearLayoutManager(Activity));
            itemRecyclerView.HasFixedSize = true;
            itemRecyclerView.AddItemDecoration(new DefaultItemDecoration(Activity));

            // Two adapters take turns on the same RecyclerView: the lookup adapter for search
            // results, the check adapter for order lines.
            itemLookupAdapter = new ItemLookupAdapter(ItemLookupItemClicked);
            checkDetailAdapter = new SpgCheckDetailAdapter();
            
            itemsToScanLeft = view.FindViewById<TextView>(Resource.Id.itemsToScanLeft);
            numberOfItems = view.FindViewById<TextView>(Resource.Id.tv_no_items);
            qty = view.FindViewById<TextView>(Resource.Id.tv_qty);
            total = view.FindViewById<TextView>(Resource.Id.tv_total);
            
            Button reportMismatch = view.FindViewById<Button>(Resource.Id.btnReportMismatch);
            Button confirmMatch = view.FindViewById<Button>(Resource.Id.btnConfirmMatch);
            reportMismatch.SetOnClickListener(this);
            confirmMatch.SetOnClickListener(this);


            //Infinite scroll
            listener = new ScrollListener(LoadMoreItems);

            // Started without awaiting, so the view is returned while the order loads behind a
            // progress dialog.
            LoadCustomerOrder();

            return view;
        }

        public override void OnResume()
        {
            base.OnResume();
            // The scroll listener is attached only while the fragment is resumed, so paging cannot
            // start while it is paused.
            itemRecyclerView.AddOnScrollListener(listener);
        }

        public override void OnPause()
        {
            itemRecyclerView.RemoveOnScrollListener(listener);
            base.OnPause();
        }

        /// <summary>
        /// Exceptions from an async void method cannot reach a caller, so they are caught here: a
        /// failed lookup is shown and closes the screen, which has no order to check. The finally
        /// block dismisses the dialog on both success and failure.
        /// </summary>
        private async void LoadCustomerOrder()
        {
            InventoryProgressDialog progressDialog = new InventoryProgressDialog(Context);
            progressDialog.SetMessage(Context.GetString(Resource.String.LookingUp));
            progressDialog.Show();
            try
            {
                orderCheck = await service.ScanPayGoOrderCheckAsync(repository, barcode);

                UpdateOrder();

            }
            catch (Exception ex)
            {
                await new BaseModel(Activity).HandleUIExceptionAsync(ex);
                Activity.Finish();
            }
            finally
            {
                progressDialog.Dismiss();
            }
        }

        private void UpdateOrder()
        {
            // Setting the adapter and clearing searchItems returns from any lookup list to the
            // order view and stops further paging in LoadMoreItems.
            itemRecyclerView.SetAdapter(checkDetailAdapter);
            searchItems = null;
            
            // Combining equal lines and adding up their quantities
            var items = new List<OrderCheckLines>();
            foreach (var orderCheckLine in orderCheck.Lines)
            {
                var exists = items.FirstOrDefault(x => x == orderCheckLine);
                if (exists == null)
                {
                    items.Add(orderCheckLine.Clone());
                }
                else
                {
                    exists.Quantity += orderCheckLine.Quantity;
                }
            }
            // Uncounted lines sort first because false orders before true, then higher amounts,
            // then description. Example: an uncounted 5.00 line comes before an uncounted 2.00
            // line, and both come before any counted line.
            items = items.OrderBy(x => x.QuantityCounted).ThenByDescending(x => x.Amount).ThenBy(x => x.ItemDescription).ToList();

            // Items - int, Qty - decimal, Total - decimal
            var itemCount = 0;
            decimal totalQty = 0;
            decimal totalAmount = 0;
            // Totals are taken from orderCheck.Lines before combining, so itemCount is the number
            // of raw lines, not the number of rows shown.
            foreach (var item in orderCheck.Lines)
            {
                itemCount++;
                totalQty += item.Quantity;
                totalAmount += item.Amount;
            }

            checkDetailAdapter.SetItems(items);
            UpdateCheckBar();

            // Quantity shows at most two decimals: 2.50 becomes "2.5" and 3.00 becomes "3".
            numberOfItems.Text = string.Format(GetString(Resource.String.count), itemCount);
            qty.Text = string.Format(GetString(Resource.String.quantity), totalQty.ToString("0.##"));
            total.Text = totalAmount.ToString("0.##");
        }

        private void UpdateCheckBar()
        {
            // ITEMS TO CHECK
            const int InitialScanCount = 0;
            // The bar turns green only when the order reports zero items left to check; any other
            // count is shown in red.
            if (orderCheck.NumberOfItemsToCheck == InitialScanCount) // Set to green
            {
                itemsToScanLeft.SetBackgroundResource(Resource.Color.colorGreen);
                itemsToScanLeft.Text = GetString(Resource.String.galtatiaCheck_allitemsChecked);
            }
            else // Set to red
            {
                itemsToScanLeft.SetBackgroundResource(Resource.Color.colorInventory);
                itemsToScanLeft.Text = string.Format(GetString(Resource.String.galtatiaCheck_itemsToCheck),
                                                             orderCheck.NumberOfItemsToCheck);
            }
        }

        public async void OnClick(View v)
        {
            switch (v.Id)
            {
                case Resource.Id.scan_btn:
                    var options = new ZXing.Mobile.MobileBarcodeScanningOptions();
                    // The scanner is limited to the formats the helper returns, and a null result
                    // or empty text does nothing.
                    options.PossibleFormats = CameraBarcodeScannerUtils.GetSupportedBarcodeFormats();
                    ZXing.Mobile.MobileBarcodeScanner.Initialize(Activity.Application);
                    var scanner = new ZXing.Mobile.MobileBarcodeScanner();

                    var scanResult = await scanner.Scan(options);
                    if (scanResult != null && !string.IsNullOrEmpty(scanResult.Text))
                    {
                        HandleBarcodeScanned(scanResult.Text);
                    }
                    break;
                case Resource.Id.btnReportMismatch:
                    // The mismatch and confirm buttons each run an async method that closes the
                    // screen only after the service calls succeed.
                    RefundOrderAndPostNegativeResult();
                    break;
                case Resource.Id.btnConfirmMatch:
                    PostPositiveResult();
                    break;
                default:
                    Activity.Finish();
                    break;
            }
        }

        public bool OnQueryTextChange(string newText)
        {
            // On barcode scanned
            if (newText.EndsWith("\n"))
            {
                string barcodeId = newText.TrimEnd('\n');
                HandleBarcodeScanned(barcodeId);
                return true;
            }
            if (String.IsNullOrEmpty(newText))
            {
                // Clearing the search restores the order lines in place of any lookup results.
                itemRecyclerView.SetAdapter(checkDetailAdapter);
            }

            return false;
        }

        public bool OnQueryTextSubmit(string query)
        {
            searchView.ClearFocus();

            // ItemSearch is started without awaiting; returning false lets the SearchView do its
            // default submit handling.
            ItemSearch(query);

            return false;
        }

        private async void ItemSearch(string query)
        {
            if (!searchInProgress)
            {
                searchInProgress = true;

                // The query is tried as a barcode first, and a full item search runs only when
                // that yields no known item. Example: a typed description finds no barcode match,
                // so the search results replace the order lines.
                BarcodeLookupResult lookupResult = await itemModel.ItemGetByBarcode(query, forceLookup: false);

                if (lookupResult?.Item != null && !(lookupResult.Item is UnknownInventoryItem))
                {
                    HandleBarcodeScanned(lookupResult);
                }
                else
                {
                    searchItems = await itemModel.ItemSearch(query, forceList: true);
                    itemLookupAdapter.SetItems(searchItems);
                    itemRecyclerView.SetAdapter(itemLookupAdapter);
                }

                searchInProgress = false;
            }
        }

        private async void LoadMoreItems()
        {
            // Paging continues only while the list size is a whole number of 50-item pages.
            // Example: 100 results request offset 2; 120 results mean the last page was short, so
            // nothing more is fetched.
            if (searchItems == null || searchItems.Count % 50 != 0)
            {
                return;
            }

            if (!searchInProgress)
            {
                searchInProgress = true;

                List<InventoryItem> moreItems = await itemModel.ItemSearch(searchView.Query, offset: searchItems.Count / 50, forceList: false);
                // A short page marks the end and stops the adapter from asking for more.
                if (moreItems.Count == 0 || moreItems.Count != 50)
                {
                    itemLookupAdapter.CanLoadMoreItems = false;
                }

                searchItems.AddRange(moreItems);
                itemLookupAdapter.SetItems(searchItems);

                searchInProgress = false;
            }
        }

        private async void ItemLookupItemClicked(InventoryItem item)
        {
            // The list entry's barcode is kept and copied onto the item fetched by Id when both
            // exist.
            var barcode = item.Barcode;
            item = await itemModel.ItemGetByItemId(item.Id);
            if (item != null && barcode != null)
            {
                item.Barcode = barcode;
            }

            if (item is UnknownInventoryItem)
            {
                return;
            }

            // A pick from the list always counts as one unit, so only lines with quantity 1 can
            // match. As on the scan path, lines that are already counted are skipped.
            decimal qty = 1;
            var orderLineToCheck = orderCheck.Lines.FirstOrDefault(x => x.ItemId == item.Id &&
                                                                         (string.IsNullOrEmpty(x.UnitofMeasureCode) || x.UnitofMeasureCode == item.SalesUOM.Id) &&
                                                                         (string.IsNullOrEmpty(x.VariantCode) || x.VariantCode == item.Variant.Id) &&
                                                                         x.Quantity == qty &&
                                                                         !x.QuantityCounted);
            if (orderLineToCheck != null)
            {
                orderLineToCheck.QuantityCounted = true;
                UpdateOrder();
            }
        }

        private async void HandleBarcodeScanned(string barcode)
        {
            // Unknown or unresolved barcodes are ignored without feedback.
            BarcodeLookupResult result = await itemModel.ItemGetByBarcode(barcode, forceLookup: false);
            if (result?.Item != null && !(result.Item is UnknownInventoryItem))
            {
                HandleBarcodeScanned(result);
            }
        }

        private void HandleBarcodeScanned(BarcodeLookupResult barcodeLookupResult)
        {
            decimal qty;
            if (barcodeLookupResult.Item != null)
            {
                // A plain barcode counts one unit, while a mask barcode carries its own quantity.
                // Example: a mask result with Qty 2 can only mark a line whose Quantity is exactly
                // 2.
                qty = 1;
                if (barcodeLookupResult is BarcodeMaskLookupResult)
                {
                    qty = (barcodeLookupResult as BarcodeMaskLookupResult).Qty;
                }

                // An empty unit or variant on a line matches any value; only the first uncounted
                // match is marked, so two identical lines need two scans.
                var orderLineToCheck = orderCheck.Lines.FirstOrDefault(x => x.ItemId == barcodeLookupResult.Item.Id &&
                                                                             (string.IsNullOrEmpty(x.UnitofMeasureCode) || x.UnitofMeasureCode == barcodeLookupResult.Item.SalesUOM.Id) &&
                                                                             (string.IsNullOrEmpty(x.VariantCode) || x.VariantCode == barcodeLookupResult.Item.Variant.Id) &&
                                                                             x.Quantity == qty &&
                                                                             !x.QuantityCounted);

                if (orderLineToCheck != null)
                {
                    // The line object in orderCheck is changed in place, and UpdateOrder redraws
                    // the list, totals and bar from it.
                    orderLineToCheck.QuantityCounted = true;
                    UpdateOrder();
                }
            }
        }

        private async void RefundOrderAndPostNegativeResult()
        {
            InventoryProgressDialog progressDialog = new InventoryProgressDialog(Context);
            progressDialog.SetMessage(Context.GetString(Resource.String.MismatchReport));
            progressDialog.Show();
            try
            {
                // The refund runs first, and the negative result is logged only if the refund
                // reports success; the screen closes only when both succeed and otherwise stays
                // open.
                if (await service.ScanPayGoOrderRefund(repository, barcode))
                {
                    progressDialog.SetMessage(Context.GetString(Resource.String.SecurityCheckLog));
                    if (await service.ScanPayGoLogSecurityCheckResponceAsync(repository, orderCheck.Id, string.Empty, false))
                    {
                        Activity.Finish();
                    }
                }
            }
            catch (Exception ex)
            {
                // Errors are shown but, unlike a failed load, leave the screen open.
                await new BaseModel(Activity).HandleUIExceptionAsync(ex);
            }
            finally
            {
                progressDialog.Dismiss();
            }
        }

        private async void PostPositiveResult()
        {
            InventoryProgressDialog progressDialog = new InventoryProgressDialog(Context);
            progressDialog.SetMessage(Context.GetString(Resource.String.SecurityCheckLog));
            progressDialog.Show();
            try
            {
                // The true flag records the order as matching; the screen closes only when the log
                // call reports success.
                if (await service.ScanPayGoLogSecurityCheckResponceAsync(repository, orderCheck.Id, string.Empty, true))
                {
                    Activity.Finish();
                }
            }
            catch (Exception ex)
            {
                await new BaseModel(Activity).HandleUIExceptionAsync(ex);
            }
            finally
            {
                progressDialog.Dismiss();
            }
        }
    }
}
