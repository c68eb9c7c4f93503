using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using LSRetail.Omni.Domain.DataModel.Base.Auth;
using LSRetail.Omni.Domain.DataModel.Inventory.Barcode;
using LSRetail.Omni.Domain.DataModel.Inventory.Documents;
using LSRetail.Omni.Domain.DataModel.Inventory.Items.SpecialCase;
using LSRetail.Omni.Domain.DataModel.Inventory.Masks;
using LSRetail.Omni.Domain.Services.Inventory.Documents;
using LSRetail.Omni.Domain.Services.Inventory.Items;
using LSRetail.Omni.Domain.Services.Inventory.Masks;
using LSRetail.Omni.Domain.Services.Inventory.Menus;
using LSRetail.Omni.Domain.Services.Inventory.ScanPayGo;
using LSRetail.Omni.Domain.Services.Inventory.Terminals;
using LSRetail.Omni.Infrastructure.Data;
using Xunit;
using Server = LSRetail.Omni.Infrastructure.Data.Omniservice.Inventory.Masks.MaskRepository;

// The jobs of the LS Central stand-in, called as the app's models call them.
public class OmniTests
{
	static OmniTests()
	{
		var dir = Path.Combine(Path.GetTempPath(), "omni-tests-" + Guid.NewGuid().ToString("N"));
		Environment.SetEnvironmentVariable("OMNI_DATA_DIR", dir);
	}

	private static TerminalService Terminals() => new TerminalService(new LSRetail.Omni.Infrastructure.Data.SQLite.Inventory.Terminals.TerminalRepository());
	private static ItemService Items() => new ItemService(new LSRetail.Omni.Inventory.Infrastructure.Data.Sqlite.Items.ItemRepository());

	[Fact]
	public async Task LogOnChecksThePassword()
	{
		var terminal = await Terminals().TerminalGetByIdAsync("T0001");
		Assert.Equal("S0001", terminal.Store.Id);
		Assert.True((await Terminals().StaffLogOnAsync(new LogonRequest { StaffId = "1001", Password = "anna1" })).LogonResult);
		var wrong = await Terminals().StaffLogOnAsync(new LogonRequest { StaffId = "1001", Password = "anna2" });
		Assert.False(wrong.LogonResult);
	}

	[Fact]
	public async Task MenuTreeFollowsTheStaffMember()
	{
		var staff = (await Terminals().StaffLogOnAsync(new LogonRequest { StaffId = "1002", Password = "bjorn2" })).Staff;
		var tree = await new MenuService(new LSRetail.Omni.Inventory.Infrastructure.Data.Sqlite.Menus.MenuRepository()).MenuTreeGetAsync(staff);
		Assert.Equal(new[] { "SpgCheck", "Settings" }, tree.Items.Select(i => i.Id));
	}

	[Fact]
	public async Task OrderCheckTicksLinesAndRecordsTheResult()
	{
		var repository = new LSRetail.Omni.Infrastructure.Data.Omniservice.Inventory.ScanPayGo.ScanPayGoRepository();
		var service = new ScanPayGoService();
		var order = await service.ScanPayGoOrderCheckAsync(repository, "ORD5001");
		Assert.Equal(4, order.NumberOfItemsToCheck);
		Assert.True(order.Lines[0] == order.Lines[1].Clone());
		order.Lines[0].QuantityCounted = true;
		Assert.Equal(3, order.NumberOfItemsToCheck);
		Assert.True(await service.ScanPayGoLogSecurityCheckResponceAsync(repository, string.Empty, string.Empty, false));
		Assert.Contains("\"OrderCheckMismatch\"", File.ReadAllText(OmniData.SentFile));
	}

	[Fact]
	public async Task DocumentsOfAnActiveVendor()
	{
		var documents = new DocumentService(new Server());
		var values = await documents.ActiveDocumentsGetAsync("S0001", "T0001", DocumentValueType.Vendor, "", DocumentProcessType.Receive, "", DocumentType.Order);
		Assert.Equal(new[] { "V100", "V200" }, values.Select(v => v.Id));
		var list = await documents.DocumentsGetAsync("S0001", "T0001", DocumentValueType.Vendor, "V100", DocumentProcessType.Receive, "", DocumentType.Order, DocumentInputType.Scan, true, "");
		Assert.Equal(new[] { "PO-1001", "PO-1003" }, list.Select(d => d.Id).OrderBy(x => x));
	}

	[Fact]
	public async Task WorksheetIsKeptThenSent()
	{
		var service = new MaskService(new LSRetail.Omni.Infrastructure.Data.SQLite.Inventory.Masks.MaskRepository(), new LSRetail.Omni.Infrastructure.Data.SQLite.Inventory.Masks.JournalRepository(), new LSRetail.Omni.Infrastructure.Data.SQLite.Inventory.Masks.JournalLineRepository());
		var mask = (await service.MaskGetListByStoreIdAsync("S0001", "PURCH", MaskType.Purchasing)).Single();
		var item = await Items().ItemGetByIdAsync(new Server(), "40020");
		await service.WorkSheetAddItemAsync(mask, item, 2, "", "", "", null, null);
		await service.WorkSheetAddItemAsync(mask, item, 3, "", "", "", null, null);
		var kept = (await service.MaskGetListAsync()).Single(m => m.Id == "WS-PURCH");
		Assert.Equal(5, kept.Journal.JournalLines.Single().Quantity);
		Assert.Equal("BOX", kept.Journal.JournalLines.Single().UnitOfMeasure.Id);
		await service.WorksheetSendAsync(kept, "S0001", "T0001", "1001", new Server());
		Assert.Equal(0, (await service.MaskGetByIdAsync(new Server(), null, "WS-PURCH", "", false)).Journal.NumberOfJournalLines);
		Assert.Contains("\"WS-PURCH\"", File.ReadAllText(OmniData.SentFile));
	}

	[Fact]
	public async Task BarcodesResolveByPlainGs1AndMask()
	{
		Assert.Equal("40030", (await Items().ItemGetByBarcodeAsync(new Server(), "5690350022221", false)).Item.Id);
		Assert.IsType<UnknownInventoryItem>((await Items().ItemGetByBarcodeAsync(new Server(), "1234567890128", false)).Item);
		var gs1 = Assert.IsType<Gs1BarcodeResult>(await Items().ItemGetByBarcodeAsync(new Server(), "01056903500222211727010010L2412\u001d21SN7", false));
		Assert.Equal(("40030", "L2412", "SN7", new DateTime(2027, 1, 31)), (gs1.Item.Id, gs1.LotNumber, gs1.SerialNumber, gs1.ExpirationDate.Value));
		var masked = Assert.IsType<BarcodeMaskLookupResult>(await Items().ItemGetByBarcodeAsync(new Server(), "2840040005007", false));
		Assert.Equal(("40040", 0.5M), (masked.Item.Id, masked.Qty));
	}

	[Fact]
	public void EpcDecodesSgtin96()
	{
		Assert.Equal("urn:epc:id:sgtin:0614141.812345.6789", Bytefeld.Epc.EpcTag.FromBinary("3074257BF7194E4000001A85").ToString());
		Assert.Equal("urn:epc:raw:96.xE20000000000000000000001", Bytefeld.Epc.EpcTag.FromBinary("E20000000000000000000001").ToString());
	}
}
