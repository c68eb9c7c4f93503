/*
 * Exposes document queries and line saves over one DocumentService built on a mask repository.
 * Every call goes through the Call helper. A thrown exception is shown to the user through
 * HandleUIExceptionAsync, and once that message is closed the task completes with null. Callers
 * must therefore treat null as failure, not as an empty result. The two save methods return no
 * value, so a failed save reaches the caller only as the error dialog the user already saw.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Android.Content;
using LSRetail.Omni.Domain.DataModel.Inventory.AsnDocuments;
using LSRetail.Omni.Domain.DataModel.Inventory.Documents;
using LSRetail.Omni.Domain.Services.Inventory.Documents;

namespace Presentation.Models
{
    /// <summary>
    /// Document queries for the UI; errors are shown and turn into null.
    /// </summary>
    public class DocumentModel : BaseModel
    {
        /// <summary>
        /// One service instance serves every call made through this model.
        /// </summary>
        private readonly DocumentService documentService = new DocumentService(new LSRetail.Omni.Infrastructure.Data.Omniservice.Inventory.Masks.MaskRepository());

        public DocumentModel(Context context) : base(context)
        {
        }

        /// <summary>
        /// The class constraint is what allows null as the failure result; any exception type is
        /// caught.
        /// </summary>
        private async Task<T> Call<T>(Func<Task<T>> call) where T : class
        {
            try
            {
                return await call();
            }
            catch (Exception x)
            {
                // Awaited, so the caller resumes only after the user has closed the error dialog.
                await HandleUIExceptionAsync(x);
                // Lists come back as null here, not empty, so a failed list query differs from one
                // with no hits.
                return null;
            }
        }

        public Task<List<ActiveDocumentValue>> GetActiveDocuments(string storeId, string terminalId, DocumentValueType valueType, string value, DocumentProcessType processType, string locationCode, DocumentType documentType)
        {
            // The arguments are captured by the lambda and passed to the service unchanged.
            return Call(() => documentService.ActiveDocumentsGetAsync(storeId, terminalId, valueType, value, processType, locationCode, documentType));
        }

        public Task<List<Document>> GetDocuments(string storeId, string terminalId, DocumentValueType valueType, string value, DocumentProcessType processType, string locationCode, DocumentType documentType, DocumentInputType inputType, bool isReceivePO, string itemNo)
        {
            return Call(() => documentService.DocumentsGetAsync(storeId, terminalId, valueType, value, processType, locationCode, documentType, inputType, isReceivePO, itemNo));
        }

        public Task<List<Document>> GetItemDocuments(string storeId, string terminalId, DocumentValueType valueType, string value, DocumentProcessType processType, string locationCode, ItemDocument itemDocument, DocumentInputType inputType, bool isReceivePO)
        {
            return Call(() => documentService.ItemDocumentsGetAsync(storeId, terminalId, valueType, value, processType, locationCode, itemDocument, inputType, isReceivePO));
        }

        public Task<Document> GetDocument(string documentId) => Call(() => documentService.DocumentGetAsync(documentId));

        public Task<Document> GetDocumentByNumber(string documentNumber) => Call(() => documentService.DocumentGetByNumberAsync(documentNumber));

        public Task<AsnDocument> GetAsnDocument(string documentId) => Call(() => documentService.AsnDocumentGetAsync(documentId));

        /// <summary>
        /// The lambda returns line only to give Call a reference-type result. That value is
        /// discarded, so the awaiting caller cannot tell a saved line from a failed save.
        /// </summary>
        public async Task SaveLine(Document document, DocumentLine line) => await Call(async () => { await documentService.DocumentLineSaveAsync(document, line); return line; });

        public async Task SaveAsnLine(AsnDocument document, AsnDocumentLine line) => await Call(async () => { await documentService.AsnDocumentLineSaveAsync(document, line); return line; });
    }
}
