using Android.App;
using Android.OS;
using AndroidX.AppCompat.App;
using AndroidX.RecyclerView.Widget;
using LSRetail.Omni.Domain.DataModel.Inventory.AsnDocuments;
using LSRetail.Omni.Domain.DataModel.Inventory.Documents;
using Presentation.Adapters;
using Presentation.Dialogs;
using Presentation.Models;

namespace Presentation.Activities.Document
{
    /// <summary>
    /// Shows the lines of the document in the extras (DocumentId, Caption); a tapped line opens the line
    /// dialog (the shipment notice one for an ASN document), and the confirmed line is saved.
    /// </summary>
    [Activity(Label = "Document")]
    public class DocumentActivity : AppCompatActivity
    {
        private DocumentModel documentModel;
        private RecyclerView list;

        protected override void OnCreate(Bundle bundle)
        {
            base.OnCreate(bundle);
            SetContentView(Resource.Layout.layout_list);
            Title = Intent.GetStringExtra("Caption");
            documentModel = new DocumentModel(this);
            list = FindViewById<RecyclerView>(Resource.Id.listRecyclerView);
            list.SetLayoutManager(new LinearLayoutManager(this));
        }

        protected override async void OnResume()
        {
            base.OnResume();
            string documentId = Intent.GetStringExtra("DocumentId");
            var asnDocument = await documentModel.GetAsnDocument(documentId);
            if (asnDocument != null)
            {
                TextRowAdapter<AsnDocumentLine> asnAdapter = null;
                asnAdapter = new TextRowAdapter<AsnDocumentLine>(line => line.Item.Id + " " + line.Item.Description,
                    line => string.Format(GetString(Resource.String.app_line_qty), line.Quantity) + " " + line.BoxNo + " " + line.BatchLot,
                    line => new AsnDocumentLineDialog(line, asnDocument, AsnDocumentLineDialog.DocumentLineMode.Edit, async (id, item, boxNumber, addToList, qty, lotNumber, expirationDate) =>
                    {
                        line.Quantity = qty;
                        line.BatchLot = lotNumber;
                        await documentModel.SaveAsnLine(asnDocument, line);
                        asnAdapter.SetItems(asnDocument.Lines);
                    }).Show(this));
                list.SetAdapter(asnAdapter);
                asnAdapter.SetItems(asnDocument.Lines);
                return;
            }

            var document = await documentModel.GetDocument(documentId);
            if (document == null)
            {
                return;
            }
            TextRowAdapter<DocumentLine> adapter = null;
            adapter = new TextRowAdapter<DocumentLine>(line => line.Item.Id + " " + line.Item.Description,
                line => string.Format(GetString(Resource.String.app_line_qty), line.Quantity) + " " + line.SerialNumber + " " + line.LotNumber,
                line => new DocumentLineDialog(line, document, default(DocumentLineInputMethod), DocumentLineDialog.DocumentLineMode.Edit, async (id, item, inputMethod, addToList, qty, serialNumber, lotNumber, expirationDate) =>
                {
                    line.Quantity = qty;
                    line.SerialNumber = serialNumber;
                    line.LotNumber = lotNumber;
                    await documentModel.SaveLine(document, line);
                    adapter.SetItems(document.Lines);
                }).Show(this));
            list.SetAdapter(adapter);
            adapter.SetItems(document.Lines);
        }
    }
}
