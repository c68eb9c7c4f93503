/*
 * Connects the worksheet screens to MaskService: it loads, lists, edits, clears and sends masks
 * and their journal lines, and shows progress dialogs or messages on the screen's Context. The
 * constructor wires the service to local mask, journal and journal-line repositories; a
 * server-side mask repository and an SQLite item repository are passed to the service calls that
 * need them. Most methods catch exceptions, pass them to HandleUIExceptionAsync and return a
 * fallback, such as null, an UnknownMask or false. Each successful change sets
 * AppData.WorksheetNumberNeedsUpdate, and UpdateWorksheetCount recounts the worksheets and clears
 * that flag.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Android.Content;
using LSRetail.Omni.Domain.DataModel.Base.Base;
using LSRetail.Omni.Domain.DataModel.Base.Enums;
using LSRetail.Omni.Domain.DataModel.Base.Retail;
using LSRetail.Omni.Domain.DataModel.Inventory.Documents;
using LSRetail.Omni.Domain.DataModel.Inventory.Items;
using LSRetail.Omni.Domain.DataModel.Inventory.Masks;
using LSRetail.Omni.Domain.DataModel.Inventory.Masks.SpecialCase;
using LSRetail.Omni.Domain.DataModel.Inventory.Queries;
using LSRetail.Omni.Domain.Services.Inventory.Items;
using LSRetail.Omni.Domain.Services.Inventory.Masks;
using LSRetail.Omni.GUIExtensions.Android.Dialog;
using LSRetail.Omni.Infrastructure.Data.Omniservice;
using LSRetail.Omni.Infrastructure.Data.SQLite;
using LSRetail.Omni.Infrastructure.Data.SQLite.Inventory.Masks;
using Presentation.Dialogs;
using Presentation.Utils;

namespace Presentation.Models
{
    public class MaskModel : BaseModel
    {
        private MaskService maskService;
        private IInventoryTransactionServerRepository inventoryTransactionServerRepository;
        private IItemRepository itemRepository;
        public MaskModel(Context context) : base(context)
        {
            // This server repository is used for loading masks and templates; the send methods
            // build a fresh instance of the same type for each call.
            inventoryTransactionServerRepository = new LSRetail.Omni.Infrastructure.Data.Omniservice.Inventory.Masks.MaskRepository();
            itemRepository = new LSRetail.Omni.Inventory.Infrastructure.Data.Sqlite.Items.ItemRepository();
            maskService = new MaskService(new MaskRepository(), new JournalRepository(), new JournalLineRepository());
        }
        /// <summary>
        /// Synchronous. A failure is handed to HandleUIExceptionAsync on a Task.Run that is not
        /// awaited, so the method returns before the error is shown.
        /// </summary>
        public void EditJournalLinePictures(string maskId, JournalLine journalLine)
        {
            try
            {
                maskService.EditJournalLinePictures(maskId, journalLine);
            }
            catch (Exception ex)
            {
                Task.Run(async () =>
                {
                    return await HandleUIExceptionAsync(ex);
                });
            }
        }

        /// <summary>
        /// A progress dialog covers the load. On failure an UnknownMask with an empty id is
        /// returned, and callers such as SendWorksheets check for that type rather than for null.
        /// </summary>
        public async Task<Mask> MaskGetById(string maskId, string areaId = "", bool loadCycleCounting = false)
        {
            var progressDialog = new InventoryProgressDialog(Context);
            progressDialog.SetMessage(Context.GetString(Resource.String.LoadingWorksheetText));
            progressDialog.Show();

            Mask mask = new UnknownMask(string.Empty);
            try
            {
                mask = await maskService.MaskGetByIdAsync(inventoryTransactionServerRepository, itemRepository, maskId, areaId, loadCycleCounting);
            }
            catch (Exception x)
            {
                await HandleUIExceptionAsync(x);
            }

            progressDialog.Dismiss();

            return mask;
        }

        /// <summary>
        /// Failures are shown to the user and nothing is returned, so the caller cannot tell
        /// whether the template was fetched.
        /// </summary>
        public async Task WorksheetItemGetTemplateAsync(Mask mask, string storeId, string terminalId, string maskId, int maskType, string areaId)
        {
            try
            {
                await maskService.WorksheetItemGetTemplateAsync(inventoryTransactionServerRepository,mask, storeId, terminalId, maskId, maskType, areaId);
            }
            catch (Exception x)
            {
                await HandleUIExceptionAsync(x);
            }
        }

        /// <summary>
        /// Returns null, not an empty list, when loading fails; callers must check for null before
        /// using the result.
        /// </summary>
        public async Task<List<Mask>> GetMasks(string storeId, string maskGroupId, MaskType maskType)
        {
            List<Mask> masks = null;
            try
            {
                masks = await maskService.MaskGetListByStoreIdAsync(storeId, maskGroupId, maskType);
            }
            catch (Exception x)
            {
                await HandleUIExceptionAsync(x);
            }

            return masks;
        }
        public async Task<List<Mask>> GetMasks()
        {
            List<Mask> masks = null;
            try
            {
                masks = await maskService.MaskGetListAsync();
            }
            catch (Exception x)
            {
                await HandleUIExceptionAsync(x);
            }

            return masks;
        }

        /// <summary>
        /// Counts masks that have at least one journal line; for example, masks with 0, 2 and 5
        /// lines give 2. Errors are swallowed silently, and the update flag then stays set.
        /// </summary>
        public async Task UpdateWorksheetCount()
        {
            try
            {
                var masks = await maskService.MaskGetListAsync();
                AppData.WorksheetCount = masks.Count(mask => mask.Journal.NumberOfJournalLines > 0);
                AppData.WorksheetNumberNeedsUpdate = false;
            }
            catch (Exception) { }
        }
        /// <summary>
        /// The update flag is set only after the service call succeeds; on failure the error is
        /// shown and the flag is left unchanged.
        /// </summary>
        public async Task AddItemToWorksheet(Mask mask, InventoryItem item, decimal qty, string areaId, string lotNumber="", string serialNumber="", DateTime? expirationDate=null, UnitOfMeasure uom = null)
        {
            try
            {
                await maskService.WorkSheetAddItemAsync(mask, item, qty, areaId, lotNumber, serialNumber, expirationDate, uom);
                AppData.WorksheetNumberNeedsUpdate = true;
            }
            catch (Exception x)
            {
                await HandleUIExceptionAsync(x);
            }
        }

        public async Task EditItemInWorksheet(string maskId, JournalLine journalLine, Mask mask, bool markCounted = true)
        {
            try
            {
                await maskService.WorksheetEditItemAsync(journalLine, maskId, mask, markCounted);
                AppData.WorksheetNumberNeedsUpdate = true;
            }
            catch (Exception x)
            {
                await HandleUIExceptionAsync(x);
            }
        }

        /// <summary>
        /// Like the add and edit methods, a delete marks the worksheet count for update.
        /// </summary>
        public async Task<bool> DeleteItemInWorksheet(string maskId, JournalLine journalLine)
        {
            try
            {
                await maskService.WorksheetDeleteItemAsync(journalLine, maskId);
                AppData.WorksheetNumberNeedsUpdate = true;
                return true;
            }
            catch (Exception x)
            {
                await HandleUIExceptionAsync(x);
            }
            return false;
        }

        /// <summary>
        /// Returns true on success; on failure the error is shown and false is returned.
        /// </summary>
        public async Task<bool> DeletePictureInWorksheet(PictureInfo pictureInfo)
        {
            try
            {
                await maskService.WorksheetDeletePictureAsync(pictureInfo);
                AppData.WorksheetNumberNeedsUpdate = true;
                return true;
            }
            catch (Exception x)
            {
                await HandleUIExceptionAsync(x);
            }
            return false;
        }

        /// <summary>
        /// Deletes the whole worksheet through the service; false means the error was already shown
        /// to the user.
        /// </summary>
        public async Task<bool> ClearWorksheet(Mask mask)
        {
            try
            {
                await maskService.WorksheetDeleteAsync(mask);
                AppData.WorksheetNumberNeedsUpdate = true;
                return true;
            }
            catch (Exception x)
            {
                await HandleUIExceptionAsync(x);
                return false;
            }
        }

        /// <summary>
        /// An empty journal stops the send with a message and false before any progress dialog or
        /// service call.
        /// </summary>
        public async Task<bool> SendWorksheet(Mask mask, string storeId, string terminalId, string staffId)
        {
            if (mask.Journal.NumberOfJournalLines == 0)
            {
                var builder = new AsyncDialog(Context);
                builder.SetMessage(Resource.String.WorksheetIsEmptyText);
                builder.SetPositiveButton(Resource.String.GenericMessageOkText);
                await builder.Show();
                return false;
            }

            bool success = false;
            var dialog = new InventoryProgressDialog(Context);
            dialog.SetMessage(Context.GetString(Resource.String.SendingWorksheetText));
            dialog.Show();
            try
            {
                await maskService.WorksheetSendAsync(mask, storeId, terminalId, staffId, new LSRetail.Omni.Infrastructure.Data.Omniservice.Inventory.Masks.MaskRepository());
                AppData.WorksheetNumberNeedsUpdate = true;
                success = true;
            }
            catch (Exception x)
            {
                await HandleUIExceptionAsync(x);
            }
            dialog.Dismiss();
            return success;
        }

        /// <summary>
        /// Sends masks one at a time by recursing on the rest of the list, and removes each sent
        /// mask from the caller's list. currentMask numbers the progress text; with three masks it
        /// reads 1, 2, then 3.
        /// </summary>
        public async Task SendWorksheets(List<Mask> masks, string storeId, string terminalId, string staffId, int currentMask = 1)
        {
            if (masks.Count == 0)
            {
                return;
            }
            var dialog = new InventoryProgressDialog(Context);
            dialog.SetMessage(string.Format(Context.GetString(Resource.String.SendingMultipleWorksheetsText),  currentMask));
            dialog.Show();
            var mask = masks[0];

            // A mask without loaded lines is reloaded first. That reload shows its own progress
            // dialog and yields an UnknownMask on failure, which ends the whole run.
            if (mask.Journal.JournalLines == null || mask.Journal.JournalLines.Count == 0)
            {
                mask = await MaskGetById(mask.Id);
            }

            if (mask is UnknownMask)
            {
                dialog.Dismiss();
                return;
            }
            try
            {
                await maskService.WorksheetSendAsync(mask, storeId, terminalId, staffId, new LSRetail.Omni.Infrastructure.Data.Omniservice.Inventory.Masks.MaskRepository());
                AppData.WorksheetNumberNeedsUpdate = true;
                dialog.Dismiss();
                // On a send failure the failing mask stays at index 0, and it and all later masks
                // remain in the list unsent.
                masks.RemoveAt(0);
                await SendWorksheets(masks, storeId, terminalId, staffId,++currentMask);
            }
            catch (Exception x)
            {
                dialog.Dismiss();
                await HandleUIExceptionAsync(x);
            }
        }
    }
}
