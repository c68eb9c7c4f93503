// Stands in for the LS Retail back office domain data model (LSRetail.Omni.Domain.DataModel.*), not served here.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using LSRetail.Omni.Domain.DataModel.Inventory.Documents;
using LSRetail.Omni.Domain.DataModel.Inventory.Items;
using LSRetail.Omni.Domain.DataModel.Inventory.Masks;

namespace LSOmni.Common.Util { internal static class Marker { } }
namespace LSOmni.DataAccess.Interface { internal static class Marker { } }
namespace LSOmni.DataAccess.SQLite { internal static class Marker { } }
namespace LSRetail.Omni.Domain.DataModel.Base { internal static class Marker { } }
namespace LSRetail.Omni.Domain.DataModel.Base.Base { internal static class Marker { } }
namespace LSRetail.Omni.Domain.DataModel.Base.Enums { internal static class Marker { } }
namespace LSRetail.Omni.Domain.DataModel.Base.Filters { internal static class Marker { } }
namespace LSRetail.Omni.Domain.DataModel.Base.Replication { internal static class Marker { } }
namespace LSRetail.Omni.Domain.DataModel.Base.RPCResult { internal static class Marker { } }
namespace LSRetail.Omni.Domain.DataModel.Base.Retail { internal static class Marker { } }
namespace LSRetail.Omni.Domain.DataModel.Base.User { internal static class Marker { } }
namespace LSRetail.Omni.Domain.DataModel.Base.User.Permissions { internal static class Marker { } }
namespace LSRetail.Omni.Domain.DataModel.Inventory.Queries { internal static class Marker { } }
namespace LSRetail.Omni.Domain.DataModel.ReplenishmentWorksheets { internal static class Marker { } }
namespace LSRetail.Omni.Domain.Services.Base { internal static class Marker { } }
namespace LSRetail.Omni.Infrastructure.Data.Omniservice { internal static class Marker { } }
namespace LSRetail.Omni.Infrastructure.Data.SQLite { internal static class Marker { } }

namespace LSRetail.Omni.Domain.DataModel.Base.Setup
{
	public partial class Store
	{
		public string Id { get; set; }
		public string Name { get; set; }
	}

	public partial class Staff
	{
		public string Id { get; set; }
		public string Name { get; set; }
		public string StoreId { get; set; }
	}

	public enum FeatureFlagName { EnableModernInv, UseCamera, ShowSalesInfo }

	public partial class FeatureFlags
	{
		public Dictionary<string, string> Flags { get; set; } = new Dictionary<string, string>();

		public bool GetFlagBool(FeatureFlagName name, bool defaultValue)
		{
			if (Flags == null || !Flags.TryGetValue(name.ToString(), out var value) || !bool.TryParse(value, out var result))
				return defaultValue;
			return result;
		}
	}

	public partial class Terminal
	{
		public string Id { get; set; }
		public Store Store { get; set; }
		public Staff Staff { get; set; }
		public FeatureFlags Features { get; set; } = new FeatureFlags();
	}
}

namespace LSRetail.Omni.Domain.DataModel.Base.Setup.SpecialCase
{
	public partial class UnknownTerminal : Terminal
	{
		public UnknownTerminal(string id) { Id = id; }
	}

	public partial class UnknownStaff : Staff
	{
		public UnknownStaff(string id) { Id = id; }
	}
}

namespace LSRetail.Omni.Domain.DataModel.Base.Auth
{
	using LSRetail.Omni.Domain.DataModel.Base.Setup;

	public partial class LogonRequest
	{
		public string StaffId { get; set; }
		public string Password { get; set; }
		public bool LoginFromPos { get; set; }
	}

	public partial class LogonResponse
	{
		public bool LogonResult { get; set; }
		public Staff Staff { get; set; }
	}
}

namespace LSRetail.Omni.Domain.DataModel.Base.Utils
{
	public static class DecimalUtils
	{
		/// <summary>Reads a number written with '.' or ',' as decimal mark; 0 when it is none.</summary>
		public static decimal ParseDecimal(string text)
		{
			return TryParse(text, out var value) ? value : 0M;
		}

		public static bool IsNumeric(string text)
		{
			return TryParse(text, out _);
		}

		private static bool TryParse(string text, out decimal value)
		{
			value = 0M;
			if (string.IsNullOrWhiteSpace(text))
				return false;
			return decimal.TryParse(text.Trim().Replace(',', '.'), NumberStyles.Number & ~NumberStyles.AllowThousands, CultureInfo.InvariantCulture, out value);
		}
	}
}

namespace LSRetail.Omni.Domain.DataModel.Inventory
{
	public enum InventoryErrorCode { Unknown, WrongUserIdOrPassword, TerminalNotFound, ItemNotFound, MaskNotFound, OrderCheckNotFound, DocumentNotFound, CentralDataMissing }

	public partial class InventoryException : Exception
	{
		public InventoryErrorCode ErrorCode { get; }

		public InventoryException(InventoryErrorCode errorCode, string detail = null)
			: base(Describe(errorCode) + (string.IsNullOrEmpty(detail) ? "" : ": " + detail))
		{
			ErrorCode = errorCode;
		}

		private static string Describe(InventoryErrorCode code)
		{
			switch (code)
			{
				case InventoryErrorCode.WrongUserIdOrPassword: return "Wrong user id or password";
				case InventoryErrorCode.TerminalNotFound: return "Terminal not found";
				case InventoryErrorCode.ItemNotFound: return "Item not found";
				case InventoryErrorCode.MaskNotFound: return "Worksheet not found";
				case InventoryErrorCode.OrderCheckNotFound: return "Order not found";
				case InventoryErrorCode.DocumentNotFound: return "Document not found";
				case InventoryErrorCode.CentralDataMissing: return "LS Central cannot be reached";
				default: return "Unknown error";
			}
		}
	}
}

namespace LSRetail.Omni.Domain.DataModel.Inventory.Menus
{
	public partial class MenuItem
	{
		public string Id { get; set; }
		public string Description { get; set; }
	}

	public partial class MenuTree
	{
		public List<MenuItem> Items { get; set; } = new List<MenuItem>();
	}
}

namespace LSRetail.Omni.Domain.DataModel.Inventory.Items
{
	public partial class UnitOfMeasure
	{
		public string Id { get; set; }
		public string Description { get; set; }
		public decimal QtyPerUnit { get; set; } = 1;
		public string DisplayString => string.IsNullOrEmpty(Description) ? Id : Description;
	}

	public partial class ItemVariant
	{
		public string Id { get; set; }
		public string Description { get; set; }
		public override string ToString() => string.IsNullOrEmpty(Description) ? Id : Id + " " + Description;
	}

	public partial class ItemBarcode
	{
		public string Id { get; set; }
	}

	public partial class ItemTrackingCode
	{
		public string Id { get; set; }
		public bool SerialNumberSpecificTracking { get; set; }
		public bool LotSpecificTracking { get; set; }
	}

	public partial class UnknownItemTrackingCode : ItemTrackingCode { }

	public partial class ItemInfo
	{
		public string Name { get; set; }
		public string Value { get; set; }
	}

	public partial class InventoryItem
	{
		public string Id { get; set; }
		public string Description { get; set; }
		public ItemVariant Variant { get; set; }
		public ItemBarcode Barcode { get; set; }
		public ItemTrackingCode ItemTrackingCode { get; set; }
		public List<UnitOfMeasure> ItemUOMs { get; set; } = new List<UnitOfMeasure>();
		public UnitOfMeasure SalesUOM { get; set; }
		public UnitOfMeasure PurchaseUOM { get; set; }

		/// <summary>
		/// The unit in which the item is counted for a document or worksheet: purchase documents and
		/// purchasing or transfer worksheets use the purchase unit, anything else the sales unit.
		/// </summary>
		public UnitOfMeasure GetCurrentUom(object context)
		{
			bool purchase = false;
			if (context is Document document)
				purchase = document.TransactionType == ((int)TransactionType.Purchase).ToString() || document.IsReceivePO;
			else if (context is Mask mask)
				purchase = mask.Type == MaskType.Purchasing || mask.Type == MaskType.Transfer;
			return (purchase ? PurchaseUOM : null) ?? SalesUOM ?? ItemUOMs?.FirstOrDefault();
		}
	}
}

namespace LSRetail.Omni.Domain.DataModel.Inventory.Items.SpecialCase
{
	public partial class UnknownInventoryItem : InventoryItem
	{
		public UnknownInventoryItem(string id) { Id = id; Variant = new ItemVariant(); SalesUOM = new UnitOfMeasure(); }
	}
}

namespace LSRetail.Omni.Domain.DataModel.Inventory.Barcode
{
	public partial class BarcodeLookupResult
	{
		public string Barcode { get; set; }
		public InventoryItem Item { get; set; }
	}

	/// <summary>A barcode layout with the item number (I) and quantity (Q) inside it; other digits are literal, C a check digit.</summary>
	public partial class BarcodeMask
	{
		public string Mask { get; set; }
		public int QtyDecimals { get; set; }
	}

	public partial class BarcodeMaskLookupResult : BarcodeLookupResult
	{
		public decimal Qty { get; set; }
	}

	public partial class Gs1BarcodeResult : BarcodeLookupResult
	{
		public string Gtin { get; set; }
		public string SerialNumber { get; set; }
		public string LotNumber { get; set; }
		public DateTime? ExpirationDate { get; set; }
	}
}

namespace LSRetail.Omni.Domain.DataModel.Inventory.Masks
{
	public enum MaskType { Counting, Purchasing, Transfer, Adjustment }

	public partial class PictureInfo
	{
		public string Id { get; set; }
		public string JournalLineId { get; set; }
		public string Path { get; set; }
	}

	public partial class JournalLine
	{
		public string Id { get; set; }
		public InventoryItem Item { get; set; }
		public UnitOfMeasure UnitOfMeasure { get; set; }
		public decimal Quantity { get; set; }
		public bool Counted { get; set; }
		public string AreaId { get; set; }
		public string SerialNumber { get; set; }
		public string LotNumber { get; set; }
		public DateTime? ExpirationDate { get; set; }
		public List<PictureInfo> Pictures { get; set; } = new List<PictureInfo>();
	}

	public partial class Journal
	{
		public List<JournalLine> JournalLines { get; set; } = new List<JournalLine>();
		public int NumberOfJournalLines => JournalLines?.Count ?? 0;
	}

	public partial class Mask
	{
		public string Id { get; set; }
		public string Description { get; set; }
		public string StoreId { get; set; }
		public string MaskGroupId { get; set; }
		public bool UseArea { get; set; }
		public MaskType Type { get; set; }
		public List<string> TemplateItemIds { get; set; } = new List<string>();
		public Journal Journal { get; set; } = new Journal();
	}
}

namespace LSRetail.Omni.Domain.DataModel.Inventory.Masks.SpecialCase
{
	public partial class UnknownMask : Mask
	{
		public UnknownMask(string id) { Id = id; }
	}
}

namespace LSRetail.Omni.Domain.DataModel.Inventory.Documents
{
	public enum TransactionType { Sales, Transfer, Purchase }
	public enum DocumentValueType { Vendor, Customer, Store }
	public enum DocumentProcessType { Receive, Ship, Count }
	public enum DocumentType { Order, ReturnOrder, TransferOrder }
	public enum DocumentInputType { Scan, Manual }
	public enum DocumentLineInputMethod { Scan, Manual }
	public enum DocumentSortOrder { Id, Date }

	public partial class ActiveDocumentValue
	{
		public string Id { get; set; }
		public string Name { get; set; }
	}

	public partial class ItemDocument
	{
		public string ItemNo1 { get; set; }
		public string ItemNo2 { get; set; }
		public string Variant1 { get; set; }
		public string Variant2 { get; set; }
	}

	public partial class DocumentLine
	{
		public string Id { get; set; }
		public InventoryItem Item { get; set; }
		public decimal Quantity { get; set; }
		public string SerialNumber { get; set; }
		public string LotNumber { get; set; }
		public DateTime? ExpirationDate { get; set; }
	}

	public partial class Document
	{
		public string Id { get; set; }
		public string DocumentNumber { get; set; }
		public string Description { get; set; }
		public decimal TotalQty { get; set; }
		public decimal QtyLeft { get; set; }
		public string DocumentMember { get; set; } = string.Empty;
		public string DocumentMemberName { get; set; } = string.Empty;
		public string TransactionType { get; set; }
		public DateTime? ExpectedDate { get; set; }
		public bool IsReceivePO { get; set; }
		public List<DocumentLine> Lines { get; set; } = new List<DocumentLine>();
	}
}

namespace LSRetail.Omni.Domain.DataModel.Inventory.AsnDocuments
{
	public partial class AsnDocumentLine
	{
		public string Id { get; set; }
		public InventoryItem Item { get; set; }
		public string BoxNo { get; set; }
		public string BatchLot { get; set; }
		public DateTime? ExpirationDate { get; set; }
		public decimal Quantity { get; set; }
	}

	public partial class AsnDocument
	{
		public string Id { get; set; }
		public string VendorName { get; set; }
		public DateTime EstimatedArrivalDate { get; set; }
		public List<AsnDocumentLine> Lines { get; set; } = new List<AsnDocumentLine>();
	}
}

namespace LSRetail.Omni.Domain.DataModel.Inventory.CustomerOrders
{
	public partial class CustomerPickingBoxLine
	{
		public string BoxNo { get; set; }
		public decimal Qty { get; set; }
	}

	public partial class COPickingLabel
	{
		public string DocumentId { get; set; }
		public int NoOfLablesToPrint { get; set; }
	}
}

namespace LSRetail.Omni.Domain.DataModel.ScanPayGo.Checkout
{
	public partial class OrderCheckLines
	{
		public int LineNo { get; set; }
		public string ItemId { get; set; }
		public string ItemDescription { get; set; }
		public string VariantCode { get; set; }
		public string VariantDescription { get; set; }
		public string UnitofMeasureCode { get; set; }
		public string UOMDescription { get; set; }
		public decimal Quantity { get; set; }
		public decimal Amount { get; set; }
		public bool QuantityCounted { get; set; }

		public OrderCheckLines Clone() => (OrderCheckLines)MemberwiseClone();

		/// <summary>Lines are the same row when item, variant, unit and counted state agree.</summary>
		public override bool Equals(object obj)
		{
			return obj is OrderCheckLines other && ItemId == other.ItemId && (VariantCode ?? "") == (other.VariantCode ?? "")
				&& (UnitofMeasureCode ?? "") == (other.UnitofMeasureCode ?? "") && QuantityCounted == other.QuantityCounted;
		}

		public override int GetHashCode() => HashCode.Combine(ItemId, VariantCode ?? "", UnitofMeasureCode ?? "", QuantityCounted);

		public static bool operator ==(OrderCheckLines a, OrderCheckLines b) => a is null ? b is null : a.Equals(b);
		public static bool operator !=(OrderCheckLines a, OrderCheckLines b) => !(a == b);
	}

	public partial class OrderCheck
	{
		public string Id { get; set; }
		public string Barcode { get; set; }
		public List<OrderCheckLines> Lines { get; set; } = new List<OrderCheckLines>();
		public int NumberOfItemsToCheck => Lines?.Count(x => !x.QuantityCounted) ?? 0;
	}
}
