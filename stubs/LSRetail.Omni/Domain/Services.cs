// Stands in for the LS Retail back office domain services (LSRetail.Omni.Domain.Services.*), not served here.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Threading.Tasks;
using LSRetail.Omni.Domain.DataModel.Base.Auth;
using LSRetail.Omni.Domain.DataModel.Base.Setup;
using LSRetail.Omni.Domain.DataModel.Base.Setup.SpecialCase;
using LSRetail.Omni.Domain.DataModel.Inventory;
using LSRetail.Omni.Domain.DataModel.Inventory.AsnDocuments;
using LSRetail.Omni.Domain.DataModel.Inventory.Barcode;
using LSRetail.Omni.Domain.DataModel.Inventory.Documents;
using LSRetail.Omni.Domain.DataModel.Inventory.Items;
using LSRetail.Omni.Domain.DataModel.Inventory.Items.SpecialCase;
using LSRetail.Omni.Domain.DataModel.Inventory.Masks;
using LSRetail.Omni.Domain.DataModel.Inventory.Menus;
using LSRetail.Omni.Domain.DataModel.ScanPayGo.Checkout;
using LSRetail.Omni.Domain.Services.Inventory.Items;
using LSRetail.Omni.Domain.Services.Inventory.Masks;
using Server = LSRetail.Omni.Infrastructure.Data.Omniservice.Inventory.Masks.MaskRepository;

namespace LSRetail.Omni.Domain.Services.Inventory.Items
{
	public interface IItemRepository
	{
		InventoryItem ItemGetById(string id);
		InventoryItem ItemGetByBarcode(string barcode);
		void ItemSave(InventoryItem item);
		void BarcodeSave(string barcode, string itemId);
	}

	public partial class ItemService
	{
		public const int PageSize = 50;
		private const char GroupSeparator = '\u001d';
		private readonly IItemRepository repository;

		public ItemService(IItemRepository repository)
		{
			this.repository = repository;
		}

		/// <summary>
		/// A GS1 barcode gives its item, serial, lot and expiry; a barcode that fits a barcode mask gives
		/// its item and quantity; any other is looked up locally first (unless forced) and then on the server.
		/// An unknown barcode gives an UnknownInventoryItem.
		/// </summary>
		public Task<BarcodeLookupResult> ItemGetByBarcodeAsync(IInventoryTransactionServerRepository server, string barcode, bool forceLookup)
		{
			barcode = (barcode ?? string.Empty).Trim();
			var gs1 = ParseGs1(barcode);
			if (gs1 != null)
			{
				var gtin = gs1.Gtin;
				gs1.Item = Lookup(server, gtin, forceLookup) ?? (gtin.StartsWith("0") ? Lookup(server, gtin.Substring(1), forceLookup) : null) ?? new UnknownInventoryItem(gtin);
				return Task.FromResult<BarcodeLookupResult>(gs1);
			}
			foreach (var mask in server.BarcodeMasksGet())
			{
				var masked = MatchMask(server, mask, barcode);
				if (masked != null)
					return Task.FromResult<BarcodeLookupResult>(masked);
			}
			var item = Lookup(server, barcode, forceLookup) ?? new UnknownInventoryItem(barcode);
			return Task.FromResult(new BarcodeLookupResult { Barcode = barcode, Item = item });
		}

		private InventoryItem Lookup(IInventoryTransactionServerRepository server, string barcode, bool forceLookup)
		{
			var item = forceLookup ? null : repository.ItemGetByBarcode(barcode);
			if (item == null)
			{
				item = server.ItemGetByBarcode(barcode);
				if (item != null)
				{
					repository.ItemSave(item);
					repository.BarcodeSave(barcode, item.Id);
				}
			}
			return item;
		}

		private static BarcodeMaskLookupResult MatchMask(IInventoryTransactionServerRepository server, BarcodeMask mask, string barcode)
		{
			if (string.IsNullOrEmpty(mask.Mask) || barcode.Length != mask.Mask.Length || !barcode.All(char.IsDigit))
				return null;
			string itemPart = "", qtyPart = "";
			for (int i = 0; i < barcode.Length; i++)
			{
				char m = mask.Mask[i];
				if (m == 'I') itemPart += barcode[i];
				else if (m == 'Q') qtyPart += barcode[i];
				else if (char.IsDigit(m) && m != barcode[i]) return null;
			}
			var item = server.ItemGetById(itemPart.TrimStart('0')) ?? server.ItemGetById(itemPart);
			if (item == null)
				return null;
			decimal qty = qtyPart.Length == 0 ? 1 : decimal.Parse(qtyPart, CultureInfo.InvariantCulture) / (decimal)Math.Pow(10, mask.QtyDecimals);
			return new BarcodeMaskLookupResult { Barcode = barcode, Item = item, Qty = qty };
		}

		/// <summary>
		/// Reads GS1 application identifiers, written "(01)…(10)…" or run together with group separators
		/// (optionally after "]C1"/"]d2"): 01 GTIN, 10 lot, 17 expiry YYMMDD (day 00 = month's end), 21 serial.
		/// Null when the text is no GS1 barcode with a GTIN.
		/// </summary>
		public static Gs1BarcodeResult ParseGs1(string barcode)
		{
			if (string.IsNullOrEmpty(barcode))
				return null;
			var text = barcode;
			if (text.StartsWith("]C1") || text.StartsWith("]d2") || text.StartsWith("]Q3"))
				text = text.Substring(3);
			var fields = new Dictionary<string, string>();
			if (text.StartsWith("("))
			{
				foreach (var part in text.Split('(', StringSplitOptions.RemoveEmptyEntries))
				{
					int close = part.IndexOf(')');
					if (close < 2) return null;
					fields[part.Substring(0, close)] = part.Substring(close + 1).TrimEnd(GroupSeparator);
				}
			}
			else
			{
				if (!text.StartsWith("01") || text.Length < 18 || (text.Length == 18 && barcode == text))
					return null;
				int pos = 0;
				while (pos < text.Length)
				{
					if (pos + 2 > text.Length) return null;
					var ai = text.Substring(pos, 2);
					pos += 2;
					int fixedLength = ai == "01" || ai == "02" ? 14 : ai == "11" || ai == "13" || ai == "15" || ai == "17" ? 6 : -1;
					string value;
					if (fixedLength > 0)
					{
						if (pos + fixedLength > text.Length) return null;
						value = text.Substring(pos, fixedLength);
						pos += fixedLength;
						if (pos < text.Length && text[pos] == GroupSeparator) pos++;
					}
					else
					{
						int end = text.IndexOf(GroupSeparator, pos);
						if (end < 0) end = text.Length;
						value = text.Substring(pos, end - pos);
						pos = end + 1;
					}
					fields[ai] = value;
				}
			}
			if (!fields.TryGetValue("01", out var gtin) || gtin.Length != 14 || !gtin.All(char.IsDigit))
				return null;
			var result = new Gs1BarcodeResult { Barcode = barcode, Gtin = gtin };
			if (fields.TryGetValue("10", out var lot)) result.LotNumber = lot;
			if (fields.TryGetValue("21", out var serial)) result.SerialNumber = serial;
			if (fields.TryGetValue("17", out var expiry) && expiry.Length == 6 && expiry.All(char.IsDigit))
			{
				int year = 2000 + int.Parse(expiry.Substring(0, 2)), month = int.Parse(expiry.Substring(2, 2)), day = int.Parse(expiry.Substring(4, 2));
				if (month >= 1 && month <= 12)
					result.ExpirationDate = new DateTime(year, month, day == 0 ? DateTime.DaysInMonth(year, month) : Math.Min(day, DateTime.DaysInMonth(year, month)));
			}
			return result;
		}

		/// <summary>A page (offset counts pages of 50) of matching items; unless a list is forced, an exact item number gives that item alone.</summary>
		public Task<List<InventoryItem>> ItemSearchAsync(IInventoryTransactionServerRepository server, string query, int offset, bool forceList)
		{
			if (!forceList && offset == 0)
			{
				var exact = server.ItemGetById(query);
				if (exact != null)
					return Task.FromResult(new List<InventoryItem> { exact });
			}
			return Task.FromResult(server.ItemSearch(query, offset, PageSize));
		}

		public Task<InventoryItem> ItemGetByIdAsync(IInventoryTransactionServerRepository server, string itemId)
		{
			var item = server.ItemGetById(itemId);
			if (item == null)
				return Task.FromResult<InventoryItem>(new UnknownInventoryItem(itemId));
			repository.ItemSave(item);
			return Task.FromResult(item);
		}

		public Task<List<ItemInfo>> ItemSalesInfoAsync(IInventoryTransactionServerRepository server, string itemId, string storeId)
		{
			return Task.FromResult(server.ItemSalesInfo(itemId, storeId));
		}
	}
}

namespace LSRetail.Omni.Domain.Services.Inventory.Masks
{
	using LSRetail.Omni.Infrastructure.Data.SQLite.Inventory.Masks;

	/// <summary>What the services ask of the LS Central server.</summary>
	public interface IInventoryTransactionServerRepository
	{
		Mask MaskGetById(string maskId);
		List<Mask> MaskGetList(string storeId, string maskGroupId, MaskType maskType);
		void WorksheetSend(Mask mask, string storeId, string terminalId, string staffId);
		InventoryItem ItemGetById(string itemId);
		InventoryItem ItemGetByBarcode(string barcode);
		List<BarcodeMask> BarcodeMasksGet();
		List<InventoryItem> ItemSearch(string query, int offset, int pageSize);
		List<ItemInfo> ItemSalesInfo(string itemId, string storeId);
	}

	/// <summary>Worksheets (masks) kept in the local database and sent to the server.</summary>
	public partial class MaskService
	{
		private readonly MaskRepository masks;
		private readonly JournalRepository journals;
		private readonly JournalLineRepository lines;

		public MaskService(MaskRepository maskRepository, JournalRepository journalRepository, JournalLineRepository journalLineRepository)
		{
			masks = maskRepository;
			journals = journalRepository;
			lines = journalLineRepository;
		}

		private Mask WithJournal(Mask mask)
		{
			mask.Journal = journals.JournalGet(mask.Id, lines);
			return mask;
		}

		/// <summary>The local worksheet with its lines; one not kept yet is fetched from the server and kept.</summary>
		public Task<Mask> MaskGetByIdAsync(IInventoryTransactionServerRepository server, IItemRepository itemRepository, string maskId, string areaId, bool loadCycleCounting)
		{
			var mask = masks.MaskGetById(maskId);
			if (mask == null)
			{
				mask = server.MaskGetById(maskId) ?? throw new InventoryException(InventoryErrorCode.MaskNotFound, maskId);
				masks.MaskSave(mask);
			}
			WithJournal(mask);
			if (!string.IsNullOrEmpty(areaId))
				mask.Journal.JournalLines = mask.Journal.JournalLines.Where(l => l.AreaId == areaId).ToList();
			return Task.FromResult(mask);
		}

		public Task<List<Mask>> MaskGetListAsync()
		{
			return Task.FromResult(masks.MaskGetList().Select(WithJournal).ToList());
		}

		/// <summary>The store's worksheets of a group and type from the server, kept locally with any lines already entered.</summary>
		public Task<List<Mask>> MaskGetListByStoreIdAsync(string storeId, string maskGroupId, MaskType maskType)
		{
			var server = new LSRetail.Omni.Infrastructure.Data.Omniservice.Inventory.Masks.MaskRepository();
			var list = server.MaskGetList(storeId, maskGroupId, maskType);
			foreach (var mask in list)
			{
				masks.MaskSave(mask);
				WithJournal(mask);
			}
			return Task.FromResult(list);
		}

		/// <summary>Adds a zero line for each of the worksheet's template items that it has no line for yet.</summary>
		public Task WorksheetItemGetTemplateAsync(IInventoryTransactionServerRepository server, Mask mask, string storeId, string terminalId, string maskId, int maskType, string areaId)
		{
			var template = server.MaskGetById(maskId) ?? throw new InventoryException(InventoryErrorCode.MaskNotFound, maskId);
			foreach (var itemId in template.TemplateItemIds ?? new List<string>())
			{
				if (mask.Journal.JournalLines.Any(l => l.Item?.Id == itemId && l.AreaId == areaId))
					continue;
				var item = server.ItemGetById(itemId);
				if (item == null)
					continue;
				var line = new JournalLine { Id = Guid.NewGuid().ToString("N"), Item = item, UnitOfMeasure = item.GetCurrentUom(mask), AreaId = areaId, Quantity = 0 };
				lines.JournalLineSave(maskId, line);
				mask.Journal.JournalLines.Add(line);
			}
			return Task.CompletedTask;
		}

		/// <summary>Adds the quantity to the line of the same item, variant, unit, area, lot, serial and expiry, or to a new line.</summary>
		public Task WorkSheetAddItemAsync(Mask mask, InventoryItem item, decimal qty, string areaId, string lotNumber, string serialNumber, DateTime? expirationDate, UnitOfMeasure uom)
		{
			uom = uom ?? item.GetCurrentUom(mask);
			var line = mask.Journal.JournalLines.FirstOrDefault(l => l.Item?.Id == item.Id && l.Item?.Variant?.Id == item.Variant?.Id && l.UnitOfMeasure?.Id == uom?.Id
				&& (l.AreaId ?? "") == (areaId ?? "") && (l.LotNumber ?? "") == (lotNumber ?? "") && (l.SerialNumber ?? "") == (serialNumber ?? "") && l.ExpirationDate == expirationDate);
			if (line == null)
			{
				line = new JournalLine { Id = Guid.NewGuid().ToString("N"), Item = item, UnitOfMeasure = uom, AreaId = areaId, LotNumber = lotNumber, SerialNumber = serialNumber, ExpirationDate = expirationDate };
				mask.Journal.JournalLines.Add(line);
			}
			line.Quantity += qty;
			line.Counted = true;
			lines.JournalLineSave(mask.Id, line);
			return Task.CompletedTask;
		}

		public Task WorksheetEditItemAsync(JournalLine journalLine, string maskId, Mask mask, bool markCounted)
		{
			if (markCounted)
				journalLine.Counted = true;
			lines.JournalLineSave(maskId, journalLine);
			return Task.CompletedTask;
		}

		public Task WorksheetDeleteItemAsync(JournalLine journalLine, string maskId)
		{
			lines.JournalLineDelete(journalLine.Id);
			return Task.CompletedTask;
		}

		public void EditJournalLinePictures(string maskId, JournalLine journalLine)
		{
			foreach (var picture in journalLine.Pictures)
				picture.JournalLineId = journalLine.Id;
			lines.JournalLineSave(maskId, journalLine);
		}

		public Task WorksheetDeletePictureAsync(PictureInfo pictureInfo)
		{
			foreach (var mask in masks.MaskGetList())
				foreach (var line in lines.JournalLinesGet(mask.Id).Where(l => l.Id == pictureInfo.JournalLineId))
				{
					line.Pictures.RemoveAll(p => p.Id == pictureInfo.Id);
					lines.JournalLineSave(mask.Id, line);
				}
			return Task.CompletedTask;
		}

		/// <summary>Resets the worksheet: all its lines are dropped.</summary>
		public Task WorksheetDeleteAsync(Mask mask)
		{
			lines.JournalLinesDelete(mask.Id);
			mask.Journal.JournalLines.Clear();
			return Task.CompletedTask;
		}

		/// <summary>Sends the worksheet's lines to the server, then clears them locally.</summary>
		public Task WorksheetSendAsync(Mask mask, string storeId, string terminalId, string staffId, IInventoryTransactionServerRepository server)
		{
			server.WorksheetSend(mask, storeId, terminalId, staffId);
			return WorksheetDeleteAsync(mask);
		}
	}
}

namespace LSRetail.Omni.Domain.Services.Inventory.Documents
{
	public partial class DocumentService
	{
		private readonly Server server;

		public DocumentService(Server server)
		{
			this.server = server;
		}

		public Task<List<ActiveDocumentValue>> ActiveDocumentsGetAsync(string storeId, string terminalId, DocumentValueType valueType, string value, DocumentProcessType processType, string locationCode, DocumentType documentType)
			=> Task.FromResult(server.ActiveDocumentsGet(storeId, valueType, value, processType, locationCode, documentType));

		public Task<List<Document>> DocumentsGetAsync(string storeId, string terminalId, DocumentValueType valueType, string value, DocumentProcessType processType, string locationCode, DocumentType documentType, DocumentInputType inputType, bool isReceivePO, string itemNo)
			=> Task.FromResult(server.DocumentsGet(storeId, valueType, value, processType, locationCode, documentType, isReceivePO, itemNo));

		public Task<List<Document>> ItemDocumentsGetAsync(string storeId, string terminalId, DocumentValueType valueType, string value, DocumentProcessType processType, string locationCode, ItemDocument itemDocument, DocumentInputType inputType, bool isReceivePO)
			=> Task.FromResult(server.ItemDocumentsGet(storeId, valueType, value, processType, locationCode, itemDocument, isReceivePO));

		public Task<Document> DocumentGetAsync(string documentId) => Task.FromResult(server.DocumentGet(documentId));

		public Task<Document> DocumentGetByNumberAsync(string documentNumber) => Task.FromResult(server.DocumentGetByNumber(documentNumber));

		public Task<AsnDocument> AsnDocumentGetAsync(string documentId) => Task.FromResult(server.AsnDocumentGet(documentId));

		public Task DocumentLineSaveAsync(Document document, DocumentLine line) { server.DocumentLineSave(document, line); return Task.CompletedTask; }

		public Task AsnDocumentLineSaveAsync(AsnDocument document, AsnDocumentLine line) { server.AsnDocumentLineSave(document, line); return Task.CompletedTask; }
	}
}

namespace LSRetail.Omni.Domain.Services.Inventory.Terminals
{
	using Local = LSRetail.Omni.Infrastructure.Data.SQLite.Inventory.Terminals.TerminalRepository;
	using Remote = LSRetail.Omni.Infrastructure.Data.Omniservice.Inventory.Terminals.TerminalRepository;

	/// <summary>Terminal, stores and staff logon from the server.</summary>
	public partial class TerminalService
	{
		private readonly Remote remote = new Remote();

		public TerminalService(Local repository) { }

		public Task<Terminal> TerminalGetByIdAsync(string terminalId)
		{
			var terminal = remote.TerminalGetById(terminalId) ?? throw new InventoryException(InventoryErrorCode.TerminalNotFound, terminalId);
			return Task.FromResult(terminal);
		}

		public Task<List<Store>> StoreGetListAsync() => Task.FromResult(remote.StoreGetList());

		public Task<LogonResponse> StaffLogOnAsync(LogonRequest request)
		{
			var staff = remote.StaffLogOn(request.StaffId, request.Password);
			if (staff == null)
				return Task.FromResult(new LogonResponse { LogonResult = false, Staff = new UnknownStaff(request.StaffId) });
			return Task.FromResult(new LogonResponse { LogonResult = true, Staff = staff });
		}
	}
}

namespace LSRetail.Omni.Domain.Services.Inventory.Menus
{
	using LSRetail.Omni.Inventory.Infrastructure.Data.Sqlite.Menus;

	public partial class MenuService
	{
		public MenuService(MenuRepository repository) { }

		/// <summary>The staff member's menu from the server.</summary>
		public Task<MenuTree> MenuTreeGetAsync(Staff staff)
			=> Task.FromResult(new LSRetail.Omni.Infrastructure.Data.Omniservice.Inventory.Terminals.TerminalRepository().MenuTreeGet(staff?.Id));
	}
}

namespace LSRetail.Omni.Domain.Services.Inventory.ScanPayGo
{
	using LSRetail.Omni.Infrastructure.Data.Omniservice.Inventory.ScanPayGo;

	public partial class ScanPayGoService
	{
		public Task<OrderCheck> ScanPayGoOrderCheckAsync(ScanPayGoRepository repository, string barcode) => Task.FromResult(repository.OrderCheckGet(barcode));

		public Task<bool> ScanPayGoOrderRefund(ScanPayGoRepository repository, string id) => Task.FromResult(repository.OrderRefund(id));

		public Task<bool> ScanPayGoLogSecurityCheckResponceAsync(ScanPayGoRepository repository, string orderId, string comment, bool match)
			=> Task.FromResult(repository.LogSecurityCheck(orderId, comment, match));
	}
}
