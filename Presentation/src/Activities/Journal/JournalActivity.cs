using System.Collections.Generic;
using Android.App;
using Android.OS;
using AndroidX.AppCompat.App;
using AndroidX.RecyclerView.Widget;
using LSRetail.Omni.Domain.DataModel.Inventory.Barcode;
using LSRetail.Omni.Domain.DataModel.Inventory.Items.SpecialCase;
using LSRetail.Omni.Domain.DataModel.Inventory.Masks;
using LSRetail.Omni.Domain.DataModel.Inventory.Masks.SpecialCase;
using Presentation.Adapters;
using Presentation.Dialogs;
using Presentation.Models;
using Presentation.Utils;

namespace Presentation.Activities.Journal
{
    /// <summary>
    /// Shows a worksheet's journal lines (extras MaskId, Caption; an empty worksheet gets its template's
    /// items); a tapped line opens the journal line dialog, and its result is saved into the worksheet. A
    /// scanned item is counted into the worksheet.
    /// </summary>
    [Activity(Label = "Journal")]
    public class JournalActivity : AppCompatActivity
    {
        private MaskModel maskModel;
        private ItemModel itemModel;
        private Mask mask;
        private TextRowAdapter<JournalLine> adapter;

        /// <summary>
        /// The area counted ("" for none); null while a worksheet counted by area waits for its area.
        /// </summary>
        protected string areaId = "";

        protected override void OnCreate(Bundle bundle)
        {
            base.OnCreate(bundle);
            SetContentView(Resource.Layout.layout_list);
            Title = Intent.GetStringExtra("Caption");
            maskModel = new MaskModel(this);
            itemModel = new ItemModel(this);
            adapter = new TextRowAdapter<JournalLine>(line => line.Item.Id + " " + line.Item.Description,
                line => string.Format(GetString(Resource.String.app_line_qty), line.Quantity) + " " + line.SerialNumber + " " + line.LotNumber, LineClicked);
            var list = FindViewById<RecyclerView>(Resource.Id.listRecyclerView);
            list.SetLayoutManager(new LinearLayoutManager(this));
            list.SetAdapter(adapter);
            new BarcodeInput(this, Scanned);
        }

        protected override void OnResume()
        {
            base.OnResume();
            if (areaId != null)
            {
                LoadWorksheet();
            }
        }

        protected async void LoadWorksheet()
        {
            mask = await maskModel.MaskGetById(Intent.GetStringExtra("MaskId"), areaId);
            if (!(mask is UnknownMask))
            {
                if (mask.Journal.NumberOfJournalLines == 0)
                {
                    await maskModel.WorksheetItemGetTemplateAsync(mask, AppData.Terminal.Store.Id, AppData.Terminal.Id, mask.Id, (int)mask.Type, areaId);
                }
                adapter.SetItems(mask.Journal.JournalLines);
            }
        }

        private void LineClicked(JournalLine line)
        {
            new JournalLineDialog(line, mask, JournalLineDialog.JournalLineMode.Edit, true, async (id, item, qty, uom, serialNumber, lotNumber, expirationDate) =>
            {
                line.Quantity = qty;
                line.UnitOfMeasure = uom ?? line.UnitOfMeasure;
                line.SerialNumber = serialNumber;
                line.LotNumber = lotNumber;
                await maskModel.EditItemInWorksheet(mask.Id, line, mask);
                adapter.SetItems(mask.Journal.JournalLines);
            }).Show(this);
        }

        /// <summary>
        /// A scanned barcode is looked up (an unknown one is left alone, as the order check does); a found
        /// item opens the journal line dialog with a mask barcode's quantity as its default, and the quantity
        /// confirmed is added to the worksheet in the area counted.
        /// </summary>
        protected virtual async void Scanned(string barcode)
        {
            var result = await itemModel.ItemGetByBarcode(barcode, forceLookup: false);
            if (result?.Item == null || result.Item is UnknownInventoryItem)
            {
                return;
            }
            decimal defaultQty = result is BarcodeMaskLookupResult maskResult ? maskResult.Qty : 1;
            new JournalLineDialog(result.Item, mask, JournalLineDialog.JournalLineMode.New, true, async (id, item, qty, uom, serialNumber, lotNumber, expirationDate) =>
            {
                await maskModel.AddItemToWorksheet(mask, item, qty, areaId, lotNumber, serialNumber, expirationDate, uom);
                adapter.SetItems(mask.Journal.JournalLines);
            }, defaultQty, result as Gs1BarcodeResult).Show(this);
        }
    }
}
