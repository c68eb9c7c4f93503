/*
 * Two item models over ItemService, which is built on the Sqlite item repository and is given a
 * mask repository as the server on each call. ItemModel shows any failure through
 * HandleUIExceptionAsync and then returns null. Its search is the exception: it returns an empty
 * list instead. LookupModel shows nothing: it discards the exception and returns null. It also
 * builds new service and repository objects on every call.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Android.Content;
using LSRetail.Omni.Domain.DataModel.Inventory.Barcode;
using LSRetail.Omni.Domain.DataModel.Inventory.Items;
using LSRetail.Omni.Domain.Services.Inventory.Items;

namespace Presentation.Models
{
    /// <summary>
    /// Item look-ups for the UI; errors are shown and turn into null or an empty list.
    /// </summary>
    public class ItemModel : BaseModel
    {
        /// <summary>
        /// These two instances are shared by all calls of one ItemModel.
        /// </summary>
        private readonly ItemService itemService = new ItemService(new LSRetail.Omni.Inventory.Infrastructure.Data.Sqlite.Items.ItemRepository());
        private readonly LSRetail.Omni.Infrastructure.Data.Omniservice.Inventory.Masks.MaskRepository server = new LSRetail.Omni.Infrastructure.Data.Omniservice.Inventory.Masks.MaskRepository();

        public ItemModel(Context context) : base(context)
        {
        }

        public async Task<BarcodeLookupResult> ItemGetByBarcode(string barcode, bool forceLookup)
        {
            try
            {
                // forceLookup is passed through unchanged to the service.
                return await itemService.ItemGetByBarcodeAsync(server, barcode, forceLookup);
            }
            catch (Exception x)
            {
                await HandleUIExceptionAsync(x);
                return null;
            }
        }

        /// <summary>
        /// Without arguments the search starts at offset 0 and does not force a list; both values
        /// go to the service as given.
        /// </summary>
        public async Task<List<InventoryItem>> ItemSearch(string query, int offset = 0, bool forceList = false)
        {
            try
            {
                return await itemService.ItemSearchAsync(server, query, offset, forceList);
            }
            catch (Exception x)
            {
                await HandleUIExceptionAsync(x);
                // After the error dialog closes, a failed search looks to the caller like a search
                // with no hits.
                return new List<InventoryItem>();
            }
        }

        public async Task<InventoryItem> ItemGetByItemId(string itemId)
        {
            try
            {
                return await itemService.ItemGetByIdAsync(server, itemId);
            }
            catch (Exception x)
            {
                await HandleUIExceptionAsync(x);
                // An item that fails to load gives null, the same as a barcode look-up that fails.
                return null;
            }
        }
    }

    /// <summary>
    /// Sales information of an item; null when it cannot be looked up (the caller says so itself).
    /// </summary>
    public class LookupModel : BaseModel
    {
        public LookupModel(Context context) : base(context)
        {
        }

        public async Task<List<ItemInfo>> ItemSalesInfo(string itemId, string storeId)
        {
            try
            {
                // A new service, Sqlite repository and mask repository are made on every call;
                // none are kept between calls.
                return await new ItemService(new LSRetail.Omni.Inventory.Infrastructure.Data.Sqlite.Items.ItemRepository())
                    .ItemSalesInfoAsync(new LSRetail.Omni.Infrastructure.Data.Omniservice.Inventory.Masks.MaskRepository(), itemId, storeId);
            }
            catch (Exception)
            {
                // No dialog is shown here; the exception is dropped and only the null result
                // remains.
                return null;
            }
        }
    }
}
