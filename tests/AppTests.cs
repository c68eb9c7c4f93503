/*
 * Drives the Android app through a Phone host with text commands (type, tap, row, scan, menu,
 * back, screen) and checks the screen text each command returns, plus the JSON lines the app
 * appends to central-sent.jsonl. Each test gets its own temporary data directory, published
 * through OMNI_DATA_DIR before the Phone is built and started, and removed in Dispose. Most tests
 * log on first and then reach a job by its row index in the launcher list, so those row positions
 * are part of what the tests rely on. Two tests connect the app to a simulated RFID reader through
 * READER_PORT and BLUETOOTH_NEARBY.
 */
using System;
using System.IO;
using System.Threading;
using AndroidHost;
using Xunit;

// The app and the LS Central stand-in keep their data where the environment says, so tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

// The app's jobs, played on the phone from its launcher as a user would.
public class AppTests : IDisposable
{
	/// <summary>
	/// xUnit builds a new instance for each test, so each test starts with its own empty directory.
	/// </summary>
	private readonly string dataDir = Path.Combine(Path.GetTempPath(), "app-tests-" + Guid.NewGuid().ToString("N"));
	private readonly Phone phone;

	public AppTests()
	{
		// Set before the Phone is constructed so that it sees this test's directory; the variable
		// is process-wide, which is why tests do not run in parallel.
		Environment.SetEnvironmentVariable("OMNI_DATA_DIR", dataDir);
		phone = new Phone(dataDir);
		phone.Start();
	}

	public void Dispose()
	{
		// Directory.Delete throws on a missing directory, which happens when the app never created
		// it.
		if (Directory.Exists(dataDir))
			Directory.Delete(dataDir, true);
	}

	/// <summary>
	/// Commands run in the given order, and only the screen after the last one is returned; with no
	/// commands the result is null.
	/// </summary>
	private string Run(params string[] commands)
	{
		string screen = null;
		foreach (var command in commands)
			screen = phone.Execute(command);
		return screen;
	}

	/// <summary>
	/// The file is read again on every access, so it reflects each send up to that point; before
	/// the first send it is an empty string, and Contains checks then fail instead of throwing.
	/// </summary>
	private string Sent => File.Exists(Path.Combine(dataDir, "central-sent.jsonl")) ? File.ReadAllText(Path.Combine(dataDir, "central-sent.jsonl")) : "";

	/// <summary>
	/// Staff id 1001 uses the default password; passing another password exercises the refusal
	/// path.
	/// </summary>
	private string LogOn(string password = "anna1") => Run("type loginStaffId 1001", "type loginPassword " + password, "tap logOnButton");

	[Fact]
	public void LogOnOpensTheStaffMenuAndAWrongPasswordIsRefused()
	{
		Assert.Contains("Wrong user id or password", LogOn("anna2"));
		// The error dialog has to be dismissed before the second log-on attempt.
		Run("tap OK");
		var menu = LogOn();
		Assert.Contains("MenuActivity \"Anna Jonsdottir\"", menu);
		Assert.Contains("\"Unsent worksheets\"", menu);
	}

	[Fact]
	public void OrderCheckTicksScannedLinesAndSendsTheConfirmedMatch()
	{
		LogOn();
		// The first launcher row opens the order check; the order number is typed and the search
		// view is tapped to load it.
		Run("row listRecyclerView 0", "type searchView ORD5001", "tap searchView");
		// The same barcode is scanned twice, and the screen is expected to still list 2 items to
		// check.
		Assert.Contains("Items to check: 2", Run("scan 5690350012345", "scan 5690350012345"));
		// The weighed cheese is found through the barcode mask, with its quantity in the barcode.
		var checkedAll = Run("scan 5690350044447", "scan 2840040005007");
		Assert.Contains("All items checked", checkedAll);
		Assert.Contains("SpgCheckActivity", Run("tap btnConfirmMatch"));
		Assert.Contains("\"Kind\":\"OrderCheckConfirmed\"", Sent);
		Assert.Contains("\"OrderId\":\"SO-5001\"", Sent);
	}

	[Fact]
	public void OrderCheckMismatchIsRefundedAndReported()
	{
		LogOn();
		// Only one of the order's items is scanned before the mismatch is reported, and the sent
		// file must hold both a refund record and a mismatch record.
		Run("row listRecyclerView 0", "type searchView ORD5001", "tap searchView", "scan 5690350044447", "tap btnReportMismatch");
		Assert.Contains("\"Kind\":\"OrderRefund\"", Sent);
		Assert.Contains("\"Kind\":\"OrderCheckMismatch\"", Sent);
	}

	[Fact]
	public void PurchaseOrderLineIsEditedAndSaved()
	{
		LogOn();
		// The default order puts PO-1003 first, and the sortById menu item puts PO-1001 first.
		var documents = Run("row listRecyclerView 1", "row documentRecyclerView 0");
		Assert.Contains("row 0: \"PO-1003", documents);
		Assert.Contains("row 0: \"PO-1001", Run("menu sortById"));
		Assert.Contains("Total quantity: 72", Run("row documentRecyclerView 0"));
		// OK on the document summary opens its lines, which start at quantity 0.
		Assert.Contains("\"Qty 0", Run("tap OK"));
		var saved = Run("row listRecyclerView 0", "type etQtyEdit 5", "tap OK");
		Assert.Contains("\"Qty 5", saved);
		Assert.Contains("\"Kind\":\"DocumentLine\"", Sent);
		// Reopened, the document shows the saved quantity, and what is left of it.
		Assert.Contains("Quantity left: 67", Run("back", "row documentRecyclerView 0"));
		Assert.Contains("\"Qty 5", Run("tap OK"));
	}

	[Fact]
	public void ScannedItemIsAddedToAPurchaseOrderAndReadBack()
	{
		LogOn();
		// Opens the lines of the first purchase order, ready for scanning, by the same path as the
		// editing test.
		Run("row listRecyclerView 1", "row documentRecyclerView 0", "row documentRecyclerView 0", "tap OK");
		Assert.Contains("row 0: \"40020 Coffee beans 500 g\" | \"Qty 1 ", Run("scan 5690350012345", "tap OK"));
		var added = Run("scan 5690350022221", "type etQtyEdit 2", "type itemLotNumber L7", "tap OK");
		Assert.Contains("row 1: \"40030 Milk 1 l\" | \"Qty 2  L7\"", added);
		Assert.Contains("\"ItemId\":\"40030\"", Sent);
		// received, not ordered: 1 of the 12 coffee beans; the milk was not ordered
		Assert.Contains("\"12/30/2026 11/12\"", Run("back"));
		Assert.Contains("\"Qty 2  L7\"", Run("row documentRecyclerView 0", "tap OK"));
	}

	[Fact]
	public void TwoSerialsOfOneItemStayTwoLines()
	{
		LogOn();
		Run("row listRecyclerView 1", "row documentRecyclerView 0", "row documentRecyclerView 0", "tap OK");
		// Two entries with different serials of the same item must stay as separate lines of
		// quantity 1 each.
		Run("scan 5690350044447", "type itemSerialNumber KT-A1", "tap OK");
		var lines = Run("scan 5690350044447", "type itemSerialNumber KT-A2", "tap OK");
		Assert.Contains("\"Qty 1 KT-A1 \"", lines);
		Assert.Contains("\"Qty 1 KT-A2 \"", lines);
	}

	[Fact]
	public void ScannedItemIsCountedIntoAWorksheet()
	{
		LogOn();
		// The seventh launcher row opens a worksheet that already holds lines, so the scanned
		// items appear at rows 1 and 2.
		Run("row listRecyclerView 6");
		// the barcode mask carries the quantity of the weighed cheese; a second scan raises the line
		Assert.Contains("row 2: \"40040 Cheese (weighed)\" | \"Qty 0.5 ", Run("scan 2840040005007", "tap OK"));
		Assert.Contains("row 1: \"40060 Sparkling water 0.5 l\" | \"Qty 2 ", Run("scan 5690350055550", "tap OK", "scan 5690350055550", "tap OK"));
	}

	[Fact]
	public void AreaWorksheetCountsTheScannedArea()
	{
		LogOn();
		Assert.Contains("Scan or type the area", Run("row listRecyclerView 7"));
		Assert.Contains("row 0: \"40060 Sparkling water 0.5 l\" | \"Qty 1", Run("scan A1", "scan 5690350055550", "tap OK"));
		// Reopening the worksheet and scanning a different area shows no lines, so counts are held
		// per area.
		Assert.Contains("(0 rows)", Run("back", "row listRecyclerView 7", "scan A2"));
	}

	[Fact]
	public void FoundShipmentNoticeOpensAndItsLineKeepsTheLot()
	{
		LogOn();
		// An unknown number is reported by name, and the number of a known document typed in lower
		// case is still expected to open it.
		Assert.Contains("Document XX not found", Run("row listRecyclerView 2", "type etDocumentNumber XX", "tap OK"));
		Assert.Contains("Vendor: Valley Dairy", Run("row listRecyclerView 2", "type etDocumentNumber po-1002", "tap OK"));
		Assert.Contains("BOX-1 L2412", Run("tap OK"));
		// The edit changes the quantity and the lot, but the line keeps its BOX-1 value.
		Assert.Contains("\"Qty 7 BOX-1 L9\"", Run("row listRecyclerView 0", "type QtyEditText 7", "type ItemLotNumber L9", "tap OK"));
	}

	[Fact]
	public void OrderCheckOfAnUnknownOrderSaysSoAndCloses()
	{
		LogOn();
		// The not-found message appears as soon as the number is typed, without tapping search.
		Assert.Contains("Order not found: XX9", Run("row listRecyclerView 0", "type searchView XX9"));
		Assert.Contains("== SpgCheckActivity", Run("tap OK"));
	}

	[Fact]
	public void CountedWorksheetIsListedUnsentThenSentOrReset()
	{
		LogOn();
		Assert.Contains("\"Qty 3", Run("row listRecyclerView 6", "row listRecyclerView 0", "type jlQty 3", "tap OK"));
		Assert.Contains("row 0: \"Shelf count\" | \"2\"", Run("back", "row listRecyclerView 3"));
		// Reset from row 0's overflow menu, once confirmed, is expected to empty the unsent list.
		Assert.Contains("(0 rows)", Run("row maskRecyclerView 0 rowOverflow", "menu resetMenuItem", "tap OK"));
		// The worksheet is opened again before the list is reopened, and row 0's overflow menu is
		// then used to send it.
		Run("back", "row listRecyclerView 6", "back", "row listRecyclerView 3");
		Assert.Contains("(0 rows)", Run("row maskRecyclerView 0 rowOverflow", "menu sendMenuItem"));
		Assert.Contains("\"Kind\":\"Worksheet\"", Sent);
	}

	[Fact]
	public void CentralUserAndPasswordAreKept()
	{
		LogOn();
		// Leaving the Posting settings with back, then reopening them, must show both values that
		// were typed.
		Run("row listRecyclerView 5", "tap Posting", "type text_fastsync_username bob", "type password secret", "back");
		var posting = Run("row listRecyclerView 5", "tap Posting");
		Assert.Contains("#text_fastsync_username \"bob\"", posting);
		Assert.Contains("#password \"secret\"", posting);
	}

	[Fact]
	public void ReaderTestPairsConnectsAndShowsTheEpcsOfAnInventory()
	{
		// Port 0 is passed, and the port actually used is read back from sim.Port.
		using var sim = new Reader.SimulatedReader(Path.Combine(AppContext.BaseDirectory, "reader.json"), 0);
		sim.Start();
		Environment.SetEnvironmentVariable("READER_PORT", sim.Port.ToString());
		// Makes the app see one nearby Bluetooth device by name and address, the one selected by
		// tapping "RFID reader".
		Environment.SetEnvironmentVariable("BLUETOOTH_NEARBY", "RFID reader=88:6B:0F:F5:C1:3D");
		LogOn();
		Run("row listRecyclerView 5", "tap RFID reader", "tap testBtn");
		string screen = "";
		// Pulls the trigger and waits 200 ms per round, for at most 50 rounds (about 10 seconds),
		// until a toast with the expected EPC prefix appears.
		for (int i = 0; i < 50 && !screen.Contains("toast: EPC urn:epc:id:sgtin:0867360217.005."); i++)
		{
			sim.PressTrigger(false);
			Thread.Sleep(200);
			screen = Run("screen");
		}
		Assert.Contains("toast: EPC urn:epc:id:sgtin:0867360217.005.", screen);
	}

	[Fact]
	public void ReaderTestTellsWhenTheReaderCannotBeReached()
	{
		// No simulated reader is started here, and port 1 is expected to refuse the connection.
		Environment.SetEnvironmentVariable("READER_PORT", "1");
		Environment.SetEnvironmentVariable("BLUETOOTH_NEARBY", "RFID reader=88:6B:0F:F5:C1:3D");
		LogOn();
		var screen = Run("row listRecyclerView 5", "tap RFID reader", "tap testBtn");
		// Screens are appended so that a message shown only briefly is still caught; the loop
		// stops early on a refusal or a crash, after at most 20 polls 200 ms apart.
		for (int i = 0; i < 20 && !screen.Contains("Connection refused") && !screen.Contains("crash:"); i++, Thread.Sleep(200))
			screen += Run("screen");
		// A crash marker would mean the refused connection was not handled and shown.
		Assert.DoesNotContain("crash:", screen);
		Assert.Contains("Connection refused", screen);
	}
}
