// Stands in for the LS Retail back office SQLite repositories: a local database file (omni.db) in the data dir.
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Json;
using Microsoft.Data.Sqlite;
using LSRetail.Omni.Domain.DataModel.Inventory.Items;
using LSRetail.Omni.Domain.DataModel.Inventory.Masks;
using LSRetail.Omni.Infrastructure.Data;

namespace LSRetail.Omni.Infrastructure.Data
{
	/// <summary>The local database: one table of JSON rows per kind, keyed by id, with an owner column for child rows.</summary>
	internal static class LocalDb
	{
		private static readonly object dbLock = new object();

		private static SqliteConnection Open()
		{
			var c = new SqliteConnection("Data Source=" + Path.Combine(OmniData.Dir, "omni.db"));
			c.Open();
			using var cmd = c.CreateCommand();
			cmd.CommandText = "CREATE TABLE IF NOT EXISTS rows (kind TEXT NOT NULL, id TEXT NOT NULL, owner TEXT, json TEXT NOT NULL, PRIMARY KEY (kind, id))";
			cmd.ExecuteNonQuery();
			return c;
		}

		private static void Exec(string sql, params (string, object)[] values)
		{
			lock (dbLock)
			{
				using var c = Open();
				using var cmd = c.CreateCommand();
				cmd.CommandText = sql;
				foreach (var (name, value) in values)
					cmd.Parameters.AddWithValue(name, value ?? System.DBNull.Value);
				cmd.ExecuteNonQuery();
			}
		}

		public static void Put<T>(string kind, string id, string owner, T value)
		{
			Exec("INSERT OR REPLACE INTO rows (kind, id, owner, json) VALUES ($kind, $id, $owner, $json)",
				("$kind", kind), ("$id", id), ("$owner", owner), ("$json", JsonSerializer.Serialize(value, OmniData.Json)));
		}

		public static void Delete(string kind, string id) => Exec("DELETE FROM rows WHERE kind = $kind AND id = $id", ("$kind", kind), ("$id", id));

		public static void DeleteOwned(string kind, string owner) => Exec("DELETE FROM rows WHERE kind = $kind AND owner = $owner", ("$kind", kind), ("$owner", owner));

		public static List<T> Query<T>(string kind, string id = null, string owner = null)
		{
			lock (dbLock)
			{
				using var c = Open();
				using var cmd = c.CreateCommand();
				cmd.CommandText = "SELECT json FROM rows WHERE kind = $kind AND ($id IS NULL OR id = $id) AND ($owner IS NULL OR owner = $owner) ORDER BY rowid";
				cmd.Parameters.AddWithValue("$kind", kind);
				cmd.Parameters.AddWithValue("$id", (object)id ?? System.DBNull.Value);
				cmd.Parameters.AddWithValue("$owner", (object)owner ?? System.DBNull.Value);
				var list = new List<T>();
				using var r = cmd.ExecuteReader();
				while (r.Read())
					list.Add(JsonSerializer.Deserialize<T>(r.GetString(0), OmniData.Json));
				return list;
			}
		}
	}
}

namespace LSRetail.Omni.Infrastructure.Data.SQLite.Inventory.Terminals
{
	public partial class TerminalRepository
	{
	}
}

namespace LSRetail.Omni.Inventory.Infrastructure.Data.Sqlite.Menus
{
	public partial class MenuRepository
	{
	}
}

namespace LSRetail.Omni.Inventory.Infrastructure.Data.Sqlite.Items
{
	public partial class ItemRepository : LSRetail.Omni.Domain.Services.Inventory.Items.IItemRepository
	{
		public void ItemSave(InventoryItem item) => LocalDb.Put("item", item.Id, null, item);
		public InventoryItem ItemGetById(string id) => LocalDb.Query<InventoryItem>("item", id).FirstOrDefault();
		public void BarcodeSave(string barcode, string itemId) => LocalDb.Put("barcode", barcode, itemId, itemId);
		public InventoryItem ItemGetByBarcode(string barcode)
		{
			var itemId = LocalDb.Query<string>("barcode", barcode).FirstOrDefault();
			var item = itemId == null ? null : ItemGetById(itemId);
			if (item != null)
				item.Barcode = new ItemBarcode { Id = barcode };
			return item;
		}
	}
}

namespace LSRetail.Omni.Infrastructure.Data.SQLite.Inventory.Masks
{
	public partial class MaskRepository
	{
		public void MaskSave(Mask mask) => LocalDb.Put("mask", mask.Id, mask.StoreId, new Mask { Id = mask.Id, Description = mask.Description, StoreId = mask.StoreId, MaskGroupId = mask.MaskGroupId, UseArea = mask.UseArea, Type = mask.Type, TemplateItemIds = mask.TemplateItemIds });
		public Mask MaskGetById(string id) => LocalDb.Query<Mask>("mask", id).FirstOrDefault();
		public List<Mask> MaskGetList() => LocalDb.Query<Mask>("mask");
	}

	public partial class JournalRepository
	{
		public Journal JournalGet(string maskId, JournalLineRepository lines) => new Journal { JournalLines = lines.JournalLinesGet(maskId) };
	}

	public partial class JournalLineRepository
	{
		public List<JournalLine> JournalLinesGet(string maskId) => LocalDb.Query<JournalLine>("journalline", owner: maskId);
		public void JournalLineSave(string maskId, JournalLine line) => LocalDb.Put("journalline", line.Id, maskId, line);
		public void JournalLineDelete(string lineId) => LocalDb.Delete("journalline", lineId);
		public void JournalLinesDelete(string maskId) => LocalDb.DeleteOwned("journalline", maskId);
	}
}
