/*
 * Runs the reader SDK's Android transports, enumerators, connection managers and barcode scanners
 * against an in-process SimulatedReader, with environment variables deciding which Bluetooth and
 * USB devices and packages the Android layer reports. xUnit creates a new instance of the class
 * for each test, so every test gets its own reader, started in the constructor and stopped in
 * Dispose. Environment variables are shared by the whole process, so the constructor resets
 * FTDI_DEVICES to one device before each test, and tests that set FTDI_DRIVER or ANDROID_PACKAGES
 * clear them again. InventoryAsync is the shared path from a listed transport to a list of EPCs.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Android.App;
using Android.Content;
using Android.Hardware.Usb;
using ObleMex.Rfid;
using ObleMex.Rfid.AsciiOperations;
using ObleMex.Rfid.AsciiProtocol;
using ObleMex.Rfid.AsciiProtocol.Commands;
using ObleMex.Rfid.AsciiProtocol.Extensions;
using ObleMex.Rfid.AsciiProtocol.Platform;
using ObleMex.Rfid.AsciiProtocol.Transport;
using ObleMex.Rfid.AsciiProtocol.Transports;
using Xunit;

// The SDK on Android: its transports reach the simulated reader through the Bluetooth and FTDI stand-ins.
public class AndroidSdkTests : IDisposable
{
	/// <summary>
	/// Port 0 lets the listener bind any free loopback port; Start then exposes the bound port as
	/// Port.
	/// </summary>
	private readonly Reader.SimulatedReader sim = new Reader.SimulatedReader(Path.Combine(AppContext.BaseDirectory, "reader.json"), 0);

	public AndroidSdkTests()
	{
		sim.Start();
		// Set only after Start, because the port is not known until the listener is bound.
		Environment.SetEnvironmentVariable("READER_PORT", sim.Port.ToString());
		Environment.SetEnvironmentVariable("FTDI_DEVICES", "FT0001");
		// The Bluetooth adapter reads its devices once per process; the app's reader is nearby for the app's tests.
		Environment.SetEnvironmentVariable("BLUETOOTH_NEARBY", "RFID reader=88:6B:0F:F5:C1:3D");
	}

	public void Dispose() => sim.Dispose();

	/// <summary>
	/// Connects the transport, attaches it to a new AsciiReader, refreshes the reader and only then
	/// builds an unfiltered inventory from reader.Configuration. It collects the EPC of each
	/// transponder the responder reports and disconnects before returning, so callers pass a
	/// transport that is not yet connected.
	/// </summary>
	private static async Task<List<string>> InventoryAsync(IAsciiTransport transport)
	{
		await transport.ConnectAsync();
		var reader = new AsciiReader();
		reader.AddTransport(transport);
		await reader.RefreshAsync();
		var epcs = new List<string>();
		var inventory = TagFilter.All().ReportDefaults().ToInventory(reader.Configuration);
		((AsciiTransponderResponder)inventory.Responder).TransponderReceived = (tag, more) => epcs.Add(tag.Epc);
		await reader.ExecuteAsync(inventory);
		transport.Disconnect();
		return epcs;
	}

	[Fact]
	public async Task BondedBluetoothAndUsbReadersAreListedAndEachRunsAnInventory()
	{
		var manager = new AsciiTransportsManager();
		manager.OnResume(Android.App.Application.Context);
		// Holds the transport each enumerator listed on the latest pass, which is null when that
		// pass found none. The loop below re-lists at most 20 times, waiting 100 ms after each
		// pass, and stops as soon as the USB entry is not null.
		var byPhysical = new Dictionary<PhysicalTransport, IAsciiTransport>();
		// A USB reader is listed once the user has granted the permission that listing asks for.
		for (int pass = 0; pass < 20 && !(byPhysical.TryGetValue(PhysicalTransport.Usb, out var usb) && usb != null); pass++, await Task.Delay(100))
			foreach (var enumerator in manager.Enumerators)
				byPhysical[enumerator.Physical] = (await enumerator.ListAsciiTransportsAsync())
					.FirstOrDefault(t => enumerator.Physical != PhysicalTransport.Bluetooth || t.DisplayInfoLine.Contains("00:11:22:33:44:55"));
		// Each transport is connected, inventoried and disconnected in turn by InventoryAsync, and
		// each must yield three EPCs.
		Assert.Equal(3, (await InventoryAsync(byPhysical[PhysicalTransport.Bluetooth])).Count);
		Assert.Contains("FT0001", byPhysical[PhysicalTransport.Usb].DisplayName);
		Assert.Equal(3, (await InventoryAsync(byPhysical[PhysicalTransport.Usb])).Count);
	}

	[Fact]
	public async Task ReaderStoppedWhileConnectedOverBluetoothIsReportedLost()
	{
		var transport = new ObleMex.Rfid.AsciiProtocol.Transport.AsciiTransportAndroidBluetooth(Android.Bluetooth.BluetoothAdapter.DefaultAdapter.GetRemoteDevice("00:11:22:33:44:55"));
		var lost = new TaskCompletionSource<ConnectionState>();
		// Subscribed before connecting so no change is missed; TrySetResult ignores any later Lost
		// events.
		transport.StateChanged += (s, e) => { if (transport.State == ConnectionState.Lost) lost.TrySetResult(transport.State); };
		await transport.ConnectAsync();
		// Disposing the reader stops its listener and closes every client stream. The test then
		// allows 5 s for the transport to report Lost.
		sim.Dispose();
		Assert.True(await Task.WhenAny(lost.Task, Task.Delay(5000)) == lost.Task, "no lost connection reported");
	}

	[Fact]
	public async Task AReaderDisconnectedThroughTheConnectionManagerIsConnectedAndIdentifiedAgain()
	{
		var manager = new AsciiTransportsManager();
		manager.OnResume(Android.App.Application.Context);
		var connections = new ReaderConnectionManagerAdapter(manager);
		var target = (await connections.ListAvailableReadersAsync()).First(r => r.DisplayInfoLine.Contains("00:11:22:33:44:55"));
		// The same listed reader is connected and disconnected twice, each time with a fresh
		// AsciiReader, so the second pass checks that a disconnected transport can be connected
		// and refreshed again.
		for (int pass = 0; pass < 2; pass++)
		{
			await connections.ConnectAsync(target);
			var reader = new AsciiReader();
			// The listed reader object is passed straight to AddTransport, so the cast requires it
			// to be an IAsciiTransport.
			reader.AddTransport((IAsciiTransport)target);
			await reader.RefreshAsync();
			Assert.Equal("SIM-000123", reader.SerialNumber);
			connections.Disconnect();
			Assert.False(reader.IsConnected);
		}
	}

	// Aborts the listing once it has added a reader.
	private class AbortingUsbEnumerator : AsciiTransportEnumeratorAndroidUsb
	{
		/// <summary>
		/// Runs the base handling first and then aborts, so one transport has been added before the
		/// cancellation. With two permitted devices, the listing should then return just that one.
		/// </summary>
		protected override void Added(AsciiTransportAndroidUsb added)
		{
			base.Added(added);
			Abort(new OperationCanceledException());
		}
	}

	// Plugs in two USB readers, which the user has allowed.
	private static Context AllowTwoUsbReaders()
	{
		// FTDI_DEVICES is widened before DeviceList is read, so permission is requested for both
		// devices. The variable is left at two devices for the caller.
		Environment.SetEnvironmentVariable("FTDI_DEVICES", "FT0001;FT0002");
		var context = Android.App.Application.Context;
		var usb = (UsbManager)context.GetSystemService(Context.UsbService);
		foreach (var device in usb.DeviceList.Values)
			usb.RequestPermission(device, PendingIntent.GetBroadcast(context, 0, new Intent("allowed"), PendingIntentFlags.Immutable));
		return context;
	}

	[Fact]
	public async Task AnAbortedListingAddsNoFurtherReaders()
	{
		var context = AllowTwoUsbReaders();
		var enumerator = new AbortingUsbEnumerator { ChangeAnnouncer = t => { } };
		enumerator.OnResume(context);
		Assert.Single(await enumerator.ListAsciiTransportsAsync());
	}

	// Holds its enumeration until Gate is opened, and notes whether watching was stopped before that.
	private class GatedBluetoothEnumerator : AsciiTransportEnumeratorAndroidBluetooth
	{
		/// <summary>
		/// Completed by the test to release EnumerateExisting. Until then, any StopWatching call
		/// marks StoppedWhileEnumerating.
		/// </summary>
		public readonly TaskCompletionSource Gate = new TaskCompletionSource();
		public bool StoppedWhileEnumerating;
		/// <summary>
		/// Exposes the protected StopInternal, called with false, so the test can start a stop
		/// while the enumeration is held.
		/// </summary>
		public Task StopAsync() => StopInternal(false);

		protected override async Task EnumerateExisting()
		{
			await Gate.Task;
			await base.EnumerateExisting();
		}

		protected override bool StopWatching(bool suspended)
		{
			// The |= keeps the flag true once any early call has set it, even if later calls
			// happen after the gate opens.
			StoppedWhileEnumerating |= !Gate.Task.IsCompleted;
			return base.StopWatching(suspended);
		}
	}

	[Fact]
	public async Task AListingOrStopDuringAnEnumerationWaitsForItsEnd()
	{
		var enumerator = new GatedBluetoothEnumerator { ChangeAnnouncer = t => { } };
		enumerator.OnResume(Android.App.Application.Context);
		// Both listings and the stop start while the first enumeration waits on Gate. The second
		// listing must still be pending, must return transports once the gate opens, and no
		// StopWatching may have run before that.
		var first = enumerator.ListAsciiTransportsAsync();
		var second = enumerator.ListAsciiTransportsAsync();
		var stop = enumerator.StopAsync();
		Assert.False(second.IsCompleted);
		enumerator.Gate.SetResult();
		await Task.WhenAll(first, second, stop);
		Assert.NotEmpty(await second);
		Assert.False(enumerator.StoppedWhileEnumerating);
	}

	[Fact]
	public async Task AListedReaderListCanBeReadWhileAnotherReaderIsFound()
	{
		var context = AllowTwoUsbReaders();
		// Narrowed to one device after both devices were granted permission, so the first listing
		// holds a single reader.
		Environment.SetEnvironmentVariable("FTDI_DEVICES", "FT0001");
		var enumerator = new AsciiTransportEnumeratorAndroidUsb { ChangeAnnouncer = t => { } };
		enumerator.OnResume(context);
		var listed = await enumerator.ListAsciiTransportsAsync();
		// The second reader is plugged in while the first listing is read.
		Environment.SetEnvironmentVariable("FTDI_DEVICES", "FT0001;FT0002");
		// Every new listing inside the loop must see both readers, while the earlier result must
		// still hold one. So enumerating an earlier list is not disturbed by a later listing. If
		// the first listing were empty, the loop would not run and Assert.Single would fail.
		foreach (var transport in listed)
			Assert.Equal(2, (await enumerator.ListAsciiTransportsAsync()).Count());
		Assert.Single(listed);
	}

	[Fact]
	public void AReaderRemovedWhileSuspendedIsReportedOnResume()
	{
		var transport = new AsciiTransportAndroidBluetooth(Android.Bluetooth.BluetoothAdapter.DefaultAdapter.GetRemoteDevice("00:11:22:33:44:55"));
		// Added makes the transport available. Removed while suspended leaves the state Available,
		// and Resume then applies the removal.
		transport.Added();
		transport.Suspend(true);
		transport.Removed();
		Assert.Equal(ConnectionState.Available, transport.State);
		transport.Resume();
		Assert.Equal(ConnectionState.NotAvailable, transport.State);
	}

	[Fact]
	public void HoneywellScannerIsDetectedAndItsScanReachesTheHandler()
	{
		var context = Android.App.Application.Context;
		// The scanner service of the device: it takes claims and answers a scan request with a barcode.
		context.RegisterReceiver(new BroadcastReceiverAction((c, i) => { }), new IntentFilter("com.honeywell.aidc.action.ACTION_CLAIM_SCANNER"));
		context.RegisterReceiver(new BroadcastReceiverAction((c, i) =>
		{
			if (i.GetBooleanExtra("com.honeywell.aidc.extra.EXTRA_SCAN", false))
				c.SendBroadcast(new Intent("com.cynenia.action.BARCODE_DATA").PutExtra("data", "5012345678900"));
		}), new IntentFilter("com.honeywell.aidc.action.ACTION_CONTROL_SCANNER"));
		// EnableBarcodeScanning is called on a handler that has not yet resumed, and IsAvailable
		// is checked only after OnResume has seen the registered receivers.
		var handler = new HostBarcodeHandler();
		var scanned = new TaskCompletionSource<string>();
		handler.BarcodeScanned += (s, e) => scanned.TrySetResult(e.Barcode);
		// Scanning is enabled before the scanner is found, as an app does before its first resume.
		handler.EnableBarcodeScanning();
		handler.OnResume(context);

		Assert.True(handler.IsAvailable);
		Assert.True(handler.InitiateScan());
		// Wait blocks for up to 5 s. The barcode is sent only by the control receiver, so
		// completion shows that InitiateScan's request reached that receiver and its reply reached
		// BarcodeScanned.
		Assert.True(scanned.Task.Wait(5000), "no barcode");
		Assert.Equal("5012345678900", scanned.Task.Result);
	}

	[Fact]
	public async Task DatalogicScanResultIsDelivered()
	{
		// Set before OnResume, so the scanner resumes with this package listed.
		Environment.SetEnvironmentVariable("ANDROID_PACKAGES", "com.datalogic.scan");
		var context = Android.App.Application.Context;
		var scanner = new DatalogicBarcodeScanner();
		var scanned = new TaskCompletionSource<string>();
		scanner.BarcodeScanned += (s, e) => scanned.TrySetResult(e.Barcode);
		scanner.EnableBarcodeScanning();
		scanner.OnResume(context);
		// The decode service's result broadcast carries its own category.
		context.SendBroadcast(new Intent("com.datalogic.decodewedge.decode_action").AddCategory("com.datalogic.decodewedge.decode_category")
			.PutExtra("com.datalogic.decode.intentwedge.barcode_string", "5012345678900"));
		// The scanner is paused right after the broadcast, and the result is awaited only
		// afterwards, for up to 2 s. Delivery may complete asynchronously, but it must not be lost
		// by the pause.
		scanner.OnPause();
		// Cleared before the assertions, so a failed assertion still leaves it unset for the tests
		// that follow.
		Environment.SetEnvironmentVariable("ANDROID_PACKAGES", null);
		Assert.True(await Task.WhenAny(scanned.Task, Task.Delay(2000)) == scanned.Task, "no barcode");
		Assert.Equal("5012345678900", await scanned.Task);
	}

	[Fact]
	public async Task AUsbReaderIsAddedWhenTheUserAllowsIt()
	{
		// A reader no other test has asked for.
		Environment.SetEnvironmentVariable("FTDI_DEVICES", "FT0001;FT0002;FT0003;FT0004");
		var added = new TaskCompletionSource<IAsciiTransport>();
		// Only the announcement for the fourth device completes the task, and TrySetResult ignores
		// repeats. The test waits up to 3 s after Start.
		var enumerator = new AsciiTransportEnumeratorAndroidUsb { ChangeAnnouncer = t => { if (t.DisplayName.Contains("FT0004")) added.TrySetResult(t); } };
		enumerator.OnResume(Android.App.Application.Context);
		enumerator.Start();
		Assert.True(await Task.WhenAny(added.Task, Task.Delay(3000)) == added.Task, "the allowed reader was not added");
		enumerator.Dispose();
	}

	[Fact]
	public async Task WithoutTheUsbDriverTheConnectionManagerListsBluetoothReaders()
	{
		// Cleared in finally whatever the outcome. The manager must still list the Bluetooth
		// reader while the USB driver is set to fail.
		Environment.SetEnvironmentVariable("FTDI_DRIVER", "fail");
		try
		{
			var manager = new ReaderConnectionManager();
			Assert.Contains(await manager.ListAvailableReadersAsync(), r => r.DisplayInfoLine.Contains("00:11:22:33:44:55"));
		}
		finally
		{
			Environment.SetEnvironmentVariable("FTDI_DRIVER", null);
		}
	}
}
