// Stands in for the LS Central server: answers from the JSON data file central.json and records what is sent to it; saved document and ASN lines are read back over the file.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Json;
using System.Text.Json.Serialization;
using LSRetail.Omni.Domain.DataModel.Base.Setup;
using LSRetail.Omni.Domain.DataModel.Inventory;
using LSRetail.Omni.Domain.DataModel.Inventory.AsnDocuments;
using LSRetail.Omni.Domain.DataModel.Inventory.Documents;
using LSRetail.Omni.Domain.DataModel.Inventory.Items;
using LSRetail.Omni.Domain.DataModel.Inventory.Masks;
using LSRetail.Omni.Domain.DataModel.Inventory.Menus;
using LSRetail.Omni.Domain.DataModel.ScanPayGo.Checkout;

namespace LSRetail.Omni.Infrastructure.Data
{
	/// <summary>Where the local database and the record of what was sent live: $OMNI_DATA_DIR, else a data folder beside the assembly.</summary>
	public static class OmniData
	{
		public static string Dir
		{
			get
			{
				var dir = Environment.GetEnvironmentVariable("OMNI_DATA_DIR");
				if (string.IsNullOrEmpty(dir))
					dir = Path.Combine(AppContext.BaseDirectory, "data");
				Directory.CreateDirectory(dir);
				return dir;
			}
		}

		/// <summary>The server's data file: $OMNI_CENTRAL_FILE, else central.json beside the assembly.</summary>
		public static string CentralFile => Environment.GetEnvironmentVariable("OMNI_CENTRAL_FILE") is string f && f.Length > 0 ? f : Path.Combine(AppContext.BaseDirectory, "central.json");

		/// <summary>One JSON line per message the app sent to the server.</summary>
		public static string SentFile => Path.Combine(Dir, "central-sent.jsonl");

		internal static readonly JsonSerializerOptions Json = new JsonSerializerOptions
		{
			PropertyNameCaseInsensitive = true,
			Converters = { new JsonStringEnumConverter() },
		};
	}

	internal class StaffRecord : Staff
	{
		public string Password { get; set; }
		public List<string> Menu { get; set; }
	}

	internal class TerminalRecord
	{
		public string Id { get; set; }
		public string StoreId { get; set; }
		public Dictionary<string, string> Features { get; set; }
	}

	internal class ItemRecord
	{
		public string Id { get; set; }
		public string Description { get; set; }
		public List<string> Barcodes { get; set; } = new List<string>();
		public List<UnitOfMeasure> Units { get; set; } = new List<UnitOfMeasure>();
		public string SalesUom { get; set; }
		public string PurchaseUom { get; set; }
		public bool Serial { get; set; }
		public bool Lot { get; set; }
		public ItemVariant Variant { get; set; }
		public Dictionary<string, Dictionary<string, string>> SalesInfo { get; set; } = new Dictionary<string, Dictionary<string, string>>();
	}

	internal class LineRecord
	{
		public string Id { get; set; }
		public string ItemId { get; set; }
		public decimal Quantity { get; set; }
		public string BoxNo { get; set; }
		public string BatchLot { get; set; }
		public DateTime? ExpirationDate { get; set; }
		public string SerialNumber { get; set; }
		/// <summary>The quantity last saved on the line, if any.</summary>
		public decimal? Received { get; set; }
	}

	/// <summary>A line as DocumentLineSave or AsnDocumentLineSave records it.</summary>
	internal class SavedLine
	{
		public string DocumentId { get; set; }
		public string LineId { get; set; }
		public string ItemId { get; set; }
		public string BoxNo { get; set; }
		public decimal Quantity { get; set; }
		public string SerialNumber { get; set; }
		public string LotNumber { get; set; }
		public string BatchLot { get; set; }
		public DateTime? ExpirationDate { get; set; }
	}

	internal class DocumentRecord
	{
		public string Id { get; set; }
		public string DocumentNumber { get; set; }
		public string Description { get; set; }
		public string StoreId { get; set; }
		public string LocationCode { get; set; }
		public DocumentValueType ValueType { get; set; }
		public string Value { get; set; }
		public string ValueName { get; set; }
		public DocumentProcessType ProcessType { get; set; }
		public DocumentType DocumentType { get; set; }
		public string TransactionType { get; set; }
		public DateTime? ExpectedDate { get; set; }
		public bool IsReceivePO { get; set; }
		public string DocumentMember { get; set; } = string.Empty;
		public string DocumentMemberName { get; set; } = string.Empty;
		public List<LineRecord> Lines { get; set; } = new List<LineRecord>();
	}

	internal class AsnDocumentRecord
	{
		public string Id { get; set; }
		public string VendorName { get; set; }
		public DateTime EstimatedArrivalDate { get; set; }
		public List<LineRecord> Lines { get; set; } = new List<LineRecord>();
	}

	internal class CentralData
	{
		public List<Store> Stores { get; set; } = new List<Store>();
		public List<StaffRecord> Staff { get; set; } = new List<StaffRecord>();
		public List<TerminalRecord> Terminals { get; set; } = new List<TerminalRecord>();
		public List<MenuItem> Menu { get; set; } = new List<MenuItem>();
		public List<ItemRecord> Items { get; set; } = new List<ItemRecord>();
		public List<LSRetail.Omni.Domain.DataModel.Inventory.Barcode.BarcodeMask> BarcodeMasks { get; set; } = new List<LSRetail.Omni.Domain.DataModel.Inventory.Barcode.BarcodeMask>();
		public List<DocumentRecord> Documents { get; set; } = new List<DocumentRecord>();
		public List<AsnDocumentRecord> AsnDocuments { get; set; } = new List<AsnDocumentRecord>();
		public List<Mask> Masks { get; set; } = new List<Mask>();
		public List<OrderCheck> OrderChecks { get; set; } = new List<OrderCheck>();
	}

	/// <summary>The server side: every call reads the data file anew, so answers never outlive an edit of it, and the lines saved since are read back over it.</summary>
	internal static class Central
	{
		private static readonly object sentLock = new object();

		public static CentralData Load()
		{
			var file = OmniData.CentralFile;
			if (!File.Exists(file))
				throw new InventoryException(InventoryErrorCode.CentralDataMissing, file);
			var data = JsonSerializer.Deserialize<CentralData>(File.ReadAllText(file), OmniData.Json);
			string[] sent = new string[0];
			lock (sentLock)
			{
				if (File.Exists(OmniData.SentFile))
				{
					sent = File.ReadAllLines(OmniData.SentFile);
				}
			}
			foreach (var json in sent)
			{
				using var message = JsonDocument.Parse(json);
				var kind = message.RootElement.GetProperty("Kind").GetString();
				if (kind != "DocumentLine" && kind != "AsnDocumentLine")
				{
					continue;
				}
				var saved = message.RootElement.GetProperty("Payload").Deserialize<SavedLine>(OmniData.Json);
				var lines = kind == "DocumentLine" ? data.Documents.FirstOrDefault(d => d.Id == saved.DocumentId)?.Lines : data.AsnDocuments.FirstOrDefault(d => d.Id == saved.DocumentId)?.Lines;
				var line = lines?.FirstOrDefault(l => l.Id == saved.LineId);
				if (line == null && lines != null)
				{
					// a line the app added: nothing of it was ordered
					line = new LineRecord { Id = saved.LineId, ItemId = saved.ItemId, BoxNo = saved.BoxNo };
					lines.Add(line);
				}
				if (line != null)
				{
					line.Received = saved.Quantity;
					line.SerialNumber = saved.SerialNumber;
					line.BatchLot = saved.LotNumber ?? saved.BatchLot;
					line.ExpirationDate = saved.ExpirationDate;
				}
			}
			return data;
		}

		public static void Record(string kind, object payload)
		{
			var line = JsonSerializer.Serialize(new { Time = DateTime.UtcNow, Kind = kind, Payload = payload }, OmniData.Json);
			lock (sentLock)
				File.AppendAllText(OmniData.SentFile, line + Environment.NewLine);
		}

		public static InventoryItem ToItem(this ItemRecord record, string barcode = null)
		{
			UnitOfMeasure Unit(string id) => record.Units.FirstOrDefault(u => u.Id == id);
			return new InventoryItem
			{
				Id = record.Id,
				Description = record.Description,
				Variant = record.Variant,
				Barcode = new ItemBarcode { Id = barcode ?? record.Barcodes.FirstOrDefault() },
				ItemTrackingCode = record.Serial || record.Lot ? new ItemTrackingCode { Id = record.Id, SerialNumberSpecificTracking = record.Serial, LotSpecificTracking = record.Lot } : new UnknownItemTrackingCode(),
				ItemUOMs = record.Units.ToList(),
				SalesUOM = Unit(record.SalesUom) ?? record.Units.FirstOrDefault(),
				PurchaseUOM = Unit(record.PurchaseUom),
			};
		}

		public static InventoryItem Item(this CentralData data, string itemId)
		{
			return data.Items.FirstOrDefault(i => i.Id == itemId)?.ToItem();
		}

		public static Document ToDocument(this DocumentRecord r, CentralData data)
		{
			var lines = r.Lines.Select(l => new DocumentLine { Id = l.Id, Item = data.Item(l.ItemId), Quantity = l.Received ?? 0, SerialNumber = l.SerialNumber ?? "", LotNumber = l.BatchLot ?? "", ExpirationDate = l.ExpirationDate }).ToList();
			var total = r.Lines.Sum(l => l.Quantity);
			var left = r.Lines.GroupBy(l => l.ItemId).Sum(item => Math.Max(0, item.Sum(l => l.Quantity - (l.Received ?? 0))));
			return new Document
			{
				Id = r.Id, DocumentNumber = r.DocumentNumber, Description = r.Description, TransactionType = r.TransactionType,
				ExpectedDate = r.ExpectedDate, IsReceivePO = r.IsReceivePO, DocumentMember = r.DocumentMember, DocumentMemberName = r.DocumentMemberName,
				TotalQty = total, QtyLeft = left, Lines = lines,
			};
		}

		public static AsnDocument ToAsn(this AsnDocumentRecord r, CentralData data)
		{
			return new AsnDocument
			{
				Id = r.Id, VendorName = r.VendorName, EstimatedArrivalDate = r.EstimatedArrivalDate,
				Lines = r.Lines.Select(l => new AsnDocumentLine { Id = l.Id, Item = data.Item(l.ItemId), BoxNo = l.BoxNo, BatchLot = l.BatchLot, ExpirationDate = l.ExpirationDate, Quantity = l.Received ?? 0 }).ToList(),
			};
		}
	}
}
