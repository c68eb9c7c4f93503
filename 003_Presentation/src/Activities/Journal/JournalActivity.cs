using System.Collections.Generic;
using Android.App;
using Android.OS;
using AndroidX.AppCompat.App;
using AndroidX.RecyclerView.Widget;
using LSRetail.Omni.Domain.DataModel.Inventory.Masks;
using LSRetail.Omni.Domain.DataModel.Inventory.Masks.SpecialCase;
using Presentation.Adapters;
using Presentation.Dialogs;
using Presentation.Models;

namespace Presentation.Activities.Journal
{
    /// <summary>
    /// Shows a worksheet's journal lines (extras MaskId, Caption; an empty worksheet gets its template's
    /// items); a tapped line opens the journal line dialog, and its result is saved into the worksheet.
    /// </summary>
    [Activity(Label = "Journal")]
    public class JournalActivity : AppCompatActivity
    {
        private MaskModel maskModel;
        private Mask mask;
        private TextRowAdapter<JournalLine> adapter;

        protected override void OnCreate(Bundle bundle)
        {
            base.OnCreate(bundle);
            SetContentView(Resource.Layout.layout_list);
            Title = Intent.GetStringExtra("Caption");
            maskModel = new MaskModel(this);
            adapter = new TextRowAdapter<JournalLine>(line => line.Item.Id + " " + line.Item.Description,
                line => string.Format(GetString(Resource.String.app_line_qty), line.Quantity) + " " + line.SerialNumber + " " + line.LotNumber, LineClicked);
            var list = FindViewById<RecyclerView>(Resource.Id.listRecyclerView);
            list.SetLayoutManager(new LinearLayoutManager(this));
            list.SetAdapter(adapter);
        }

        protected override async void OnResume()
        {
            base.OnResume();
            mask = await maskModel.MaskGetById(Intent.GetStringExtra("MaskId"));
            if (!(mask is UnknownMask))
            {
                if (mask.Journal.NumberOfJournalLines == 0)
                {
                    await maskModel.WorksheetItemGetTemplateAsync(mask, AppData.Terminal.Store.Id, AppData.Terminal.Id, mask.Id, (int)mask.Type, "");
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
    }
}
