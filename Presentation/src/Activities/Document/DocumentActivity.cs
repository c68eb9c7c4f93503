/*
 * Loads one document each time the screen resumes. It tries the shipment notice (ASN) form first
 * and uses the plain form only when that returns null, then keeps whichever it found in
 * asnDocument or document. Those two fields steer both the tapped-line path built in OnResume and
 * the scan path in Scanned, so a scan that arrives before either load finishes is ignored. Line
 * changes update the line object in place, save it through DocumentModel, and then refresh the
 * matching adapter from the document's own line list.
 */
using System;
using System.Linq;
using Android.App;
using Android.OS;
using AndroidX.AppCompat.App;
using AndroidX.RecyclerView.Widget;
using LSRetail.Omni.Domain.DataModel.Inventory.AsnDocuments;
using LSRetail.Omni.Domain.DataModel.Inventory.Barcode;
using LSRetail.Omni.Domain.DataModel.Inventory.Documents;
using LSRetail.Omni.Domain.DataModel.Inventory.Items.SpecialCase;
using Presentation.Adapters;
using Presentation.Dialogs;
using Presentation.Models;
using Presentation.Utils;

namespace Presentation.Activities.Document
{
    /// <summary>
    /// Shows the lines of the document in the extras (DocumentId, Caption); a tapped line opens the line
    /// dialog (the shipment notice one for an ASN document), and the confirmed line is saved. A scanned
    /// item opens the same dialog to add a quantity to its line, or as a new line.
    /// </summary>
    [Activity(Label = "Document")]
    public class DocumentActivity : AppCompatActivity
    {
        private DocumentModel documentModel;
        private ItemModel itemModel;
        private RecyclerView list;
        /// <summary>
        /// Filled by OnResume only when no ASN document exists for the id; Scanned checks
        /// asnDocument first, so the ASN form wins whenever asnDocument is set.
        /// </summary>
        private LSRetail.Omni.Domain.DataModel.Inventory.Documents.Document document;
        /// <summary>
        /// A non-null value marks the screen as showing an ASN document; OnResume assigns it again
        /// on each resume.
        /// </summary>
        private AsnDocument asnDocument;
        /// <summary>
        /// Each of the two adapters is created only for its own form, so just one of them is
        /// attached to the list at a time.
        /// </summary>
        private TextRowAdapter<DocumentLine> adapter;
        private TextRowAdapter<AsnDocumentLine> asnAdapter;

        protected override void OnCreate(Bundle bundle)
        {
            base.OnCreate(bundle);
            SetContentView(Resource.Layout.layout_list);
            Title = Intent.GetStringExtra("Caption");
            documentModel = new DocumentModel(this);
            itemModel = new ItemModel(this);
            list = FindViewById<RecyclerView>(Resource.Id.listRecyclerView);
            list.SetLayoutManager(new LinearLayoutManager(this));
            // The BarcodeInput instance is not kept in a field; scans reach Scanned through the
            // callback passed here.
            new BarcodeInput(this, Scanned);
        }

        /// <summary>
        /// This is async void, so Android does not wait for the loads: the list stays empty until
        /// they complete, and Scanned ignores scans in the meantime.
        /// </summary>
        protected override async void OnResume()
        {
            base.OnResume();
            // The id is read from the extras on every resume, so returning to this screen reloads
            // the document from the model.
            string documentId = Intent.GetStringExtra("DocumentId");
            // A non-null result here chooses the ASN form; the plain lookup below runs only when
            // this returns null.
            asnDocument = await documentModel.GetAsnDocument(documentId);
            if (asnDocument != null)
            {
                // The row detail joins quantity, box number and batch/lot; each tap builds a new
                // Edit-mode dialog for that line.
                asnAdapter = new TextRowAdapter<AsnDocumentLine>(line => line.Item.Id + " " + line.Item.Description,
                    line => string.Format(GetString(Resource.String.app_line_qty), line.Quantity) + " " + line.BoxNo + " " + line.BatchLot,
                    line => new AsnDocumentLineDialog(line, asnDocument, AsnDocumentLineDialog.DocumentLineMode.Edit, async (id, item, boxNumber, addToList, qty, lotNumber, expirationDate) =>
                    {
                        // The confirmed quantity replaces the line's quantity instead of adding to
                        // it, unlike the scan path below.
                        line.Quantity = qty;
                        line.BatchLot = lotNumber;
                        await documentModel.SaveAsnLine(asnDocument, line);
                        asnAdapter.SetItems(asnDocument.Lines);
                    }).Show(this));
                list.SetAdapter(asnAdapter);
                asnAdapter.SetItems(asnDocument.Lines);
                // Returning here keeps the plain document path from also running for an ASN
                // document.
                return;
            }

            document = await documentModel.GetDocument(documentId);
            // An unknown id leaves the list as it was; on a first load no adapter is set at all.
            if (document == null)
            {
                return;
            }
            adapter = new TextRowAdapter<DocumentLine>(line => line.Item.Id + " " + line.Item.Description,
                line => string.Format(GetString(Resource.String.app_line_qty), line.Quantity) + " " + line.SerialNumber + " " + line.LotNumber,
                line => new DocumentLineDialog(line, document, default(DocumentLineInputMethod), DocumentLineDialog.DocumentLineMode.Edit, async (id, item, inputMethod, addToList, qty, serialNumber, lotNumber, expirationDate) =>
                {
                    // Edit mode overwrites quantity, serial number and lot with whatever the
                    // dialog returned, empty values included.
                    line.Quantity = qty;
                    line.SerialNumber = serialNumber;
                    line.LotNumber = lotNumber;
                    await documentModel.SaveLine(document, line);
                    adapter.SetItems(document.Lines);
                }).Show(this));
            list.SetAdapter(adapter);
            adapter.SetItems(document.Lines);
        }

        /// <summary>
        /// A scanned barcode is looked up (an unknown one is left alone, as the order check does); a found
        /// item opens the line dialog in New mode with a mask barcode's quantity as its default, and the
        /// quantity confirmed is added to the item's line with the same serial number and lot (ASN: the same
        /// box and lot), or saved as a new line.
        /// </summary>
        private async void Scanned(string barcode)
        {
            var result = await itemModel.ItemGetByBarcode(barcode, forceLookup: false);
            // The null checks on both documents cover a scan that arrives before OnResume has
            // loaded anything.
            if (result?.Item == null || result.Item is UnknownInventoryItem || (document == null && asnDocument == null))
            {
                return;
            }
            // A mask barcode carries its own quantity, so a mask result with Qty 2.5 opens the
            // dialog at 2.5; any other result starts at 1.
            decimal defaultQty = result is BarcodeMaskLookupResult maskResult ? maskResult.Qty : 1;
            // This is null unless the barcode was GS1; its lot helps choose the box and is also
            // handed to the dialog.
            var gs1 = result as Gs1BarcodeResult;
            if (asnDocument != null)
            {
                // These are all lines of the scanned item; the box offered in the dialog is taken
                // from one of them.
                var itemLines = asnDocument.Lines.Where(l => l.Item.Id == result.Item.Id).ToList();
                // With a GS1 lot, the first line whose batch/lot equals it is preferred, so lot L7
                // picks the line holding L7 even when another box of the item comes first.
                var lotLine = string.IsNullOrEmpty(gs1?.LotNumber) ? null : itemLines.FirstOrDefault(l => l.BatchLot == gs1.LotNumber);
                // Falls back to the item's first line, then to an empty box number when the item
                // has no line yet.
                string box = (lotLine ?? itemLines.FirstOrDefault())?.BoxNo ?? "";
                new AsnDocumentLineDialog(result.Item, box, asnDocument, AsnDocumentLineDialog.DocumentLineMode.New, true, async (id, item, boxNumber, addToList, qty, lotNumber, expirationDate) =>
                {
                    // With addToList off, a new line is made even when a matching one exists; a
                    // match needs the same item, box and lot, with null and empty lots treated as
                    // equal.
                    var line = addToList ? asnDocument.Lines.FirstOrDefault(l => l.Item.Id == item.Id && l.BoxNo == boxNumber && SameText(l.BatchLot, lotNumber)) : null;
                    if (line == null)
                    {
                        // A new line gets a GUID id in N format, which is 32 hex digits with no
                        // hyphens.
                        line = new AsnDocumentLine { Id = Guid.NewGuid().ToString("N"), Item = item, BoxNo = boxNumber, BatchLot = lotNumber };
                        asnDocument.Lines.Add(line);
                    }
                    // The quantity is added, not replaced, so two scans of the same item, box and
                    // lot at quantity 1 each raise the line by 2.
                    line.Quantity += qty;
                    // A null expiry from the dialog keeps the line's existing date.
                    line.ExpirationDate = expirationDate ?? line.ExpirationDate;
                    await documentModel.SaveAsnLine(asnDocument, line);
                    asnAdapter.SetItems(asnDocument.Lines);
                }, defaultQty, gs1).Show(this);
                return;
            }
            new DocumentLineDialog(result.Item, document, DocumentLineInputMethod.Scan, DocumentLineDialog.DocumentLineMode.New, true, async (id, item, inputMethod, addToList, qty, serialNumber, lotNumber, expirationDate) =>
            {
                // Plain documents match on item, serial number and lot instead of box.
                var line = addToList ? document.Lines.FirstOrDefault(l => l.Item.Id == item.Id && SameText(l.SerialNumber, serialNumber) && SameText(l.LotNumber, lotNumber)) : null;
                if (line == null)
                {
                    line = new DocumentLine { Id = Guid.NewGuid().ToString("N"), Item = item, SerialNumber = serialNumber, LotNumber = lotNumber };
                    document.Lines.Add(line);
                }
                line.Quantity += qty;
                line.ExpirationDate = expirationDate ?? line.ExpirationDate;
                await documentModel.SaveLine(document, line);
                adapter.SetItems(document.Lines);
            }, defaultQty, gs1).Show(this);
        }

        /// <summary>A serial number or lot left empty is the same whether it reads null or "".</summary>
        private static bool SameText(string a, string b)
        {
            return (a ?? "") == (b ?? "");
        }
    }
}
