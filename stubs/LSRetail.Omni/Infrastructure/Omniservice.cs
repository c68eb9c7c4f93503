// Stands in for the LS Central web service repositories (Omniservice): server calls answered from central.json, sends recorded.
using System;
using System.Collections.Generic;
using System.Linq;
using LSRetail.Omni.Domain.DataModel.Base.Setup;
using LSRetail.Omni.Domain.DataModel.Inventory;
using LSRetail.Omni.Domain.DataModel.Inventory.AsnDocuments;
using LSRetail.Omni.Domain.DataModel.Inventory.Barcode;
using LSRetail.Omni.Domain.DataModel.Inventory.Documents;
using LSRetail.Omni.Domain.DataModel.Inventory.Items;
using LSRetail.Omni.Domain.DataModel.Inventory.Masks;
using LSRetail.Omni.Domain.DataModel.Inventory.Menus;
using LSRetail.Omni.Domain.DataModel.ScanPayGo.Checkout;
using LSRetail.Omni.Domain.Services.Inventory.Masks;

namespace LSRetail.Omni.Infrastructure.Data.Omniservice.Inventory.Masks
{
	/// <summary>The server repository for worksheets, items and documents.</summary>
	public partial class MaskRepository : IInventoryTransactionServerRepository
	{
		public Mask MaskGetById(string maskId)
		{
			return Central.Load().Masks.FirstOrDefault(m => m.Id == maskId);
		}

		public List<Mask> MaskGetList(string storeId, string maskGroupId, MaskType maskType)
		{
			return Central.Load().Masks.Where(m => m.StoreId == storeId && (string.IsNullOrEmpty(maskGroupId) || m.MaskGroupId == maskGroupId) && m.Type == maskType).ToList();
		}

		public void WorksheetSend(Mask mask, string storeId, string terminalId, string staffId)
		{
			Central.Record("Worksheet", new
			{
				MaskId = mask.Id, StoreId = storeId, TerminalId = terminalId, StaffId = staffId,
				Lines = mask.Journal.JournalLines.Select(l => new { ItemId = l.Item?.Id, VariantId = l.Item?.Variant?.Id, Uom = l.UnitOfMeasure?.Id, l.Quantity, l.AreaId, l.SerialNumber, l.LotNumber, l.ExpirationDate }).ToList(),
			});
		}

		public InventoryItem ItemGetById(string itemId)
		{
			return Central.Load().Item(itemId);
		}

		public InventoryItem ItemGetByBarcode(string barcode)
		{
			return Central.Load().Items.FirstOrDefault(i => i.Barcodes.Contains(barcode))?.ToItem(barcode);
		}

		public List<BarcodeMask> BarcodeMasksGet()
		{
			return Central.Load().BarcodeMasks;
		}

		/// <summary>Items whose number, description or barcode holds the text, by number, one page at a time.</summary>
		public List<InventoryItem> ItemSearch(string query, int offset, int pageSize)
		{
			query = query ?? string.Empty;
			return Central.Load().Items
				.Where(i => i.Id.Contains(query, StringComparison.OrdinalIgnoreCase) || (i.Description ?? "").Contains(query, StringComparison.OrdinalIgnoreCase) || i.Barcodes.Any(b => b.Contains(query)))
				.OrderBy(i => i.Id, StringComparer.Ordinal).Skip(offset * pageSize).Take(pageSize).Select(i => i.ToItem()).ToList();
		}

		public List<ItemInfo> ItemSalesInfo(string itemId, string storeId)
		{
			var item = Central.Load().Items.FirstOrDefault(i => i.Id == itemId) ?? throw new InventoryException(InventoryErrorCode.ItemNotFound, itemId);
			if (!item.SalesInfo.TryGetValue(storeId ?? "", out var info))
				return new List<ItemInfo>();
			return info.Select(x => new ItemInfo { Name = x.Key, Value = x.Value }).ToList();
		}

		private static IEnumerable<DocumentRecord> Open(CentralData data, string storeId, DocumentValueType valueType, DocumentProcessType processType, string locationCode, DocumentType documentType)
		{
			return data.Documents.Where(d => d.StoreId == storeId && d.ValueType == valueType && d.ProcessType == processType && d.DocumentType == documentType
				&& (string.IsNullOrEmpty(locationCode) || d.LocationCode == locationCode));
		}

		/// <summary>The values (vendors, customers…) that have open documents; a value given narrows to the ones starting with it.</summary>
		public List<ActiveDocumentValue> ActiveDocumentsGet(string storeId, DocumentValueType valueType, string value, DocumentProcessType processType, string locationCode, DocumentType documentType)
		{
			return Open(Central.Load(), storeId, valueType, processType, locationCode, documentType)
				.Where(d => string.IsNullOrEmpty(value) || d.Value.StartsWith(value, StringComparison.OrdinalIgnoreCase))
				.GroupBy(d => d.Value).Select(g => new ActiveDocumentValue { Id = g.Key, Name = g.First().ValueName }).OrderBy(v => v.Id).ToList();
		}

		public List<Document> DocumentsGet(string storeId, DocumentValueType valueType, string value, DocumentProcessType processType, string locationCode, DocumentType documentType, bool isReceivePO, string itemNo)
		{
			var data = Central.Load();
			return Open(data, storeId, valueType, processType, locationCode, documentType)
				.Where(d => (string.IsNullOrEmpty(value) || d.Value == value) && d.IsReceivePO == isReceivePO && (string.IsNullOrEmpty(itemNo) || d.Lines.Any(l => l.ItemId == itemNo)))
				.Select(d => d.ToDocument(data)).ToList();
		}

		/// <summary>Open documents with a line of either item (and its variant, when one is given).</summary>
		public List<Document> ItemDocumentsGet(string storeId, DocumentValueType valueType, string value, DocumentProcessType processType, string locationCode, ItemDocument itemDocument, bool isReceivePO)
		{
			var data = Central.Load();
			bool Has(Document d, string itemNo, string variant) => !string.IsNullOrEmpty(itemNo) && d.Lines.Any(l => l.Item?.Id == itemNo && (string.IsNullOrEmpty(variant) || l.Item.Variant?.Id == variant));
			return data.Documents.Where(d => d.StoreId == storeId && d.ProcessType == processType && d.IsReceivePO == isReceivePO && (string.IsNullOrEmpty(locationCode) || d.LocationCode == locationCode))
				.Select(d => d.ToDocument(data))
				.Where(d => Has(d, itemDocument.ItemNo1, itemDocument.Variant1) || Has(d, itemDocument.ItemNo2, itemDocument.Variant2)).ToList();
		}

		public Document DocumentGet(string documentId)
		{
			var data = Central.Load();
			return data.Documents.FirstOrDefault(d => d.Id == documentId)?.ToDocument(data);
		}

		public Document DocumentGetByNumber(string documentNumber)
		{
			var data = Central.Load();
			return data.Documents.FirstOrDefault(d => string.Equals(d.DocumentNumber, documentNumber?.Trim(), StringComparison.OrdinalIgnoreCase))?.ToDocument(data);
		}

		public AsnDocument AsnDocumentGet(string documentId)
		{
			var data = Central.Load();
			return data.AsnDocuments.FirstOrDefault(d => d.Id == documentId)?.ToAsn(data);
		}

		public void DocumentLineSave(Document document, DocumentLine line)
		{
			Central.Record("DocumentLine", new { DocumentId = document.Id, LineId = line.Id, ItemId = line.Item?.Id, line.Quantity, line.SerialNumber, line.LotNumber, line.ExpirationDate });
		}

		public void AsnDocumentLineSave(AsnDocument document, AsnDocumentLine line)
		{
			Central.Record("AsnDocumentLine", new { DocumentId = document.Id, LineId = line.Id, ItemId = line.Item?.Id, line.Quantity, line.BoxNo, line.BatchLot, line.ExpirationDate });
		}
	}
}

namespace LSRetail.Omni.Infrastructure.Data.Omniservice.Inventory.Terminals
{
	/// <summary>The server repository for terminals, stores, staff logon and menus.</summary>
	public partial class TerminalRepository
	{
		public Terminal TerminalGetById(string terminalId)
		{
			var data = Central.Load();
			var record = data.Terminals.FirstOrDefault(t => t.Id == terminalId);
			if (record == null)
				return null;
			return new Terminal
			{
				Id = record.Id,
				Store = data.Stores.FirstOrDefault(s => s.Id == record.StoreId),
				Features = new FeatureFlags { Flags = record.Features ?? new Dictionary<string, string>() },
			};
		}

		public List<Store> StoreGetList()
		{
			return Central.Load().Stores;
		}

		/// <summary>The staff member when the password is theirs, else null.</summary>
		public Staff StaffLogOn(string staffId, string password)
		{
			var staff = Central.Load().Staff.FirstOrDefault(s => string.Equals(s.Id, staffId?.Trim(), StringComparison.OrdinalIgnoreCase));
			if (staff == null || staff.Password != password)
				return null;
			return new Staff { Id = staff.Id, Name = staff.Name, StoreId = staff.StoreId };
		}

		/// <summary>The menu entries the staff member may use: all, unless their record names some.</summary>
		public MenuTree MenuTreeGet(string staffId)
		{
			var data = Central.Load();
			var allowed = data.Staff.FirstOrDefault(s => s.Id == staffId)?.Menu;
			return new MenuTree { Items = data.Menu.Where(m => allowed == null || allowed.Contains(m.Id)).ToList() };
		}
	}
}

namespace LSRetail.Omni.Infrastructure.Data.Omniservice.Inventory.ScanPayGo
{
	/// <summary>The server repository for self-checkout order checks; remembers the order last loaded.</summary>
	public partial class ScanPayGoRepository
	{
		public OrderCheck LastOrderCheck { get; private set; }

		public OrderCheck OrderCheckGet(string barcode)
		{
			var order = Central.Load().OrderChecks.FirstOrDefault(o => o.Barcode == barcode || o.Id == barcode);
			LastOrderCheck = order ?? throw new InventoryException(InventoryErrorCode.OrderCheckNotFound, barcode);
			return order;
		}

		/// <summary>Refunds the order with the id or barcode; false when the server doesn't know it.</summary>
		public bool OrderRefund(string id)
		{
			var order = Central.Load().OrderChecks.FirstOrDefault(o => o.Barcode == id || o.Id == id);
			if (order == null)
			{
				return false;
			}
			Central.Record("OrderRefund", new { RefundId = id, OrderId = order.Id });
			return true;
		}

		/// <summary>Logs the check's result for the order with the id (none names no order); false when the server doesn't know the order.</summary>
		public bool LogSecurityCheck(string orderId, string comment, bool match)
		{
			if (string.IsNullOrEmpty(orderId))
				throw new InventoryException(InventoryErrorCode.OrderCheckNotFound);
			if (!Central.Load().OrderChecks.Any(o => o.Id == orderId))
			{
				return false;
			}
			Central.Record(match ? "OrderCheckConfirmed" : "OrderCheckMismatch", new
			{
				OrderId = orderId, Comment = comment,
				Lines = LastOrderCheck?.Id == orderId ? LastOrderCheck.Lines.Select(l => new { l.LineNo, l.ItemId, l.Quantity, l.QuantityCounted }).ToList() : null,
			});
			return true;
		}
	}
}
