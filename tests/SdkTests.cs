/*
 * Exercises the RFID SDK's AsciiReader against a simulated reader over local TCP. Before each test
 * the constructor starts a new simulator, attaches a TcpTransport to it and waits for
 * RefreshAsync, so every test begins with the reader identified and connected; Dispose shuts down
 * the reader and then the simulator. Operation tests enable an operation, press the simulated
 * trigger and wait up to 5 seconds on a TaskCompletionSource set from an event. Tag access tests
 * run commands directly and check the data that is read back or the error code. Other tests check
 * the line ring buffer, switch action validation, and the operation loop across restart and
 * reconnect.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using ObleMex.Rfid;
using ObleMex.Rfid.AsciiOperations;
using ObleMex.Rfid.AsciiProtocol;
using ObleMex.Rfid.AsciiProtocol.Commands;
using ObleMex.Rfid.AsciiProtocol.Extensions;
using ObleMex.Rfid.AsciiProtocol.Platforms;
using ObleMex.Rfid.AsciiProtocol.Transports;
using Xunit;

public class SdkTests : IDisposable
{
	// A TCP line transport to the simulated reader, reading lines through the SDK's LineRingBuffer.
	private class TcpTransport : IAsciiTransport, IAsciiConnection
	{
		private readonly TcpClient client;
		private readonly NetworkStream stream;
		/// <summary>
		/// The receive thread queues socket bytes here while SDK callers read lines, so every
		/// access is taken under lock(lines).
		/// </summary>
		private readonly ILineRingBuffer lines = LineRingBuffer.LineRingBufferResponse(4096);

		public TcpTransport(int port)
		{
			client = new TcpClient("127.0.0.1", port);
			stream = client.GetStream();
			// A background thread, so it does not keep the process alive; it reads until the
			// stream returns 0 or throws, as when Dispose closes the client, and an exception ends
			// the loop without being reported.
			new Thread(() =>
			{
				var buffer = new byte[1024];
				int n;
				try
				{
					while ((n = stream.Read(buffer, 0, buffer.Length)) > 0)
					{
						lock (lines) lines.Enqueue(buffer, 0, n);
						// Raised after each chunk is queued and the lock is released, so handlers
						// can read the new lines.
						Received?.Invoke(this, EventArgs.Empty);
					}
				}
				catch (Exception) { }
			}) { IsBackground = true }.Start();
		}

		public event EventHandler<TransportStateChangedEventArgs> StateChanged;
		public event EventHandler<ConnectionLostEventArgs> ConnectionLost;
		public event EventHandler Received;
		public IAsciiConnection Connection => this;
		public string Id => "tcp";
		public string DisplayName => "tcp";
		public string DisplayInfoLine => "tcp";
		/// <summary>
		/// The socket is opened in the constructor, so State reports Connected and ConnectAsync
		/// returns this at once; Disconnect does nothing, and only Dispose closes the client.
		/// </summary>
		public ConnectionState State => ConnectionState.Connected;
		public PhysicalTransport Physical => default(PhysicalTransport);
		public Task<IAsciiConnection> ConnectAsync() => Task.FromResult<IAsciiConnection>(this);
		public void Disconnect() { }
		/// <summary>
		/// Data counts as available only when the ring buffer holds a complete line.
		/// </summary>
		public bool IsDataAvailable => IsLineAvailable;
		public bool IsLineAvailable { get { lock (lines) return lines.NumberOfLines > 0; } }
		public bool IsConnected => client.Connected;
		public string ReadLine() { lock (lines) return lines.ReadLine(); }
		/// <summary>
		/// Writes the string's ASCII bytes as given; any line terminator must already be part of
		/// value.
		/// </summary>
		public void WriteLine(string value) { var b = Encoding.ASCII.GetBytes(value); stream.Write(b, 0, b.Length); }
		public void Dispose() => client.Dispose();
	}

	private readonly Reader.SimulatedReader sim;
	private readonly AsciiReader reader = new AsciiReader();
	private const string Epc2 = "300833B2DDD9014000000002";

	public SdkTests()
	{
		sim = new Reader.SimulatedReader(Path.Combine(AppContext.BaseDirectory, "reader.json"), 0);
		sim.Start();
		reader.AddTransport(new TcpTransport(sim.Port));
		// Blocks until refresh finishes, so serial number and configuration are read before any
		// test body runs.
		reader.RefreshAsync().Wait();
	}

	public void Dispose()
	{
		// The reader is disposed before the simulator it is talking to.
		reader.Dispose();
		sim.Dispose();
	}

	private static T Wait<T>(TaskCompletionSource<T> tcs)
	{
		// Fails with "timed out" if the source is not completed within 5 seconds; Result then
		// returns without blocking.
		Assert.True(tcs.Task.Wait(5000), "timed out");
		return tcs.Task.Result;
	}

	private async Task<List<TransponderData>> AccessAsync(TagAccessFilterFields fields)
	{
		var seen = new List<TransponderData>();
		// Collects every transponder that the access command reports; the second callback argument
		// is ignored.
		await reader.ExecuteAsync(fields, (t, more) => seen.Add(t));
		return seen;
	}

	[Fact]
	public void RefreshIdentifiesAndConnects()
	{
		Assert.Equal("SIM-000123", reader.SerialNumber);
		Assert.NotNull(reader.ActiveTransport);
		Assert.Equal(29, reader.Configuration.MaximumOutputPower);
	}

	[Fact]
	public async Task TriggerRunsInventory()
	{
		var op = reader.OperationOfType<IReaderOperationInventory>();
		var tcs = new TaskCompletionSource<List<string>>();
		var epcs = new List<string>();
		// EPCs add up across events until one marks the end of a pass; TrySetResult ignores later
		// passes instead of throwing.
		op.TranspondersReceived += (s, e) => { epcs.AddRange(e.Transponders.Select(t => t.Epc)); if (e.EndOfPass) tcs.TrySetResult(epcs); };
		await reader.EnableOperationAsync(op.Identifier);
		sim.PressTrigger(false);
		Assert.Equal(3, Wait(tcs).Count);
	}

	[Fact]
	public async Task FilteredInventoryFindsOneTag()
	{
		var cmd = TagFilter.ForEpc(Epc2).ReportDefaults().ToInventory(reader.Configuration);
		var seen = new List<TransponderData>();
		((AsciiTransponderResponder)cmd.Responder).TransponderReceived = (t, more) => seen.Add(t);
		await reader.ExecuteAsync(cmd);
		Assert.Equal(Epc2, Assert.Single(seen).Epc);
	}

	[Fact]
	public async Task WriteThenReadGivesWrittenData()
	{
		var tag = TagFilter.ForEpc(Epc2).ReportDefaults();
		// Writes one word, BEEF, at word offset 1 of user memory, then reads 4 words from offset
		// 0; only the second word is expected to change, giving 1111BEEF33334444.
		await AccessAsync(tag.Write(MemoryBank.User, 1, TagMemory.Parse("BEEF"), 0x12345678));
		var read = await AccessAsync(tag.Read(MemoryBank.User, 0, 4, 0x12345678));
		Assert.Equal("1111BEEF33334444", Assert.Single(read).ReadData);
	}

	[Fact]
	public async Task WrongAccessPasswordFails()
	{
		// This access password differs from the 0x12345678 the other tests use, and the command is
		// expected to fail with code 006.
		var cmd = new WriteTransponderCommand { AccessPassword = 0x11111111.ToPasswordHex(), Bank = ObleMex.Rfid.AsciiProtocol.Parameters.Databank.User, Offset = 0, Length = 1, Data = "0000" };
		cmd.ApplySelect(TagFilter.ForEpc(Epc2));
		await reader.ExecuteAsync(cmd);
		Assert.False(cmd.Response.IsSuccessful);
		Assert.Equal("006", cmd.Response.ErrorCode);
	}

	[Fact]
	public async Task KillRemovesTagAndLockRefusesWrites()
	{
		var tag = TagFilter.ForEpc(Epc2).ReportDefaults();
		// unchecked is needed because 0x87654321 is above int.MaxValue; after the kill, a full
		// inventory must no longer report Epc2.
		await AccessAsync(tag.Kill(unchecked((int)0x87654321), 0x12345678));
		var cmd = TagFilter.All().ReportDefaults().ToInventory(reader.Configuration);
		var seen = new List<TransponderData>();
		((AsciiTransponderResponder)cmd.Responder).TransponderReceived = (t, more) => seen.Add(t);
		await reader.ExecuteAsync(cmd);
		Assert.DoesNotContain(seen, t => t.Epc == Epc2);

		var first = TagFilter.ForEpc("300833B2DDD9014000000001").ReportDefaults();
		await AccessAsync(first.Lock(0xFFFFF));
		// This write carries no access password to the locked first tag, and it must be refused
		// with 007.
		var write = new WriteTransponderCommand { Bank = ObleMex.Rfid.AsciiProtocol.Parameters.Databank.User, Offset = 0, Length = 1, Data = "0001" };
		write.ApplySelect(TagFilter.ForEpc("300833B2DDD9014000000001"));
		await reader.ExecuteAsync(write);
		Assert.Equal("007", write.Response.ErrorCode);
	}

	[Fact]
	public async Task FindTagReportsSignal()
	{
		var op = reader.OperationOfType<IReaderOperationFindTag>();
		op.Filter = TagFilter.ForEpc(Epc2);
		var tcs = new TaskCompletionSource<TagFoundEventArgs>();
		// TagFindUpdate can fire repeatedly; TrySetResult keeps only the first update.
		op.TagFindUpdate += (s, e) => tcs.TrySetResult(e);
		await reader.EnableOperationAsync(op.Identifier);
		sim.PressTrigger(false);
		var found = Wait(tcs);
		Assert.Equal(39, found.RssiPercent);
		Assert.False(found.MultipleTagsSeen);
	}

	[Fact]
	public async Task PermalockedBlockRefusesWrites()
	{
		var tag = TagFilter.ForEpc(Epc2).ReportDefaults();
		// Permalocks one user block starting at block 0, after which a write at offset 0 must be
		// refused with the same 007 as a locked tag.
		await AccessAsync(new TagAccessFilterFields(TagAccess.BlockPermalockLock(TagMemory.Parse("8000"), 0, 1, 0x12345678), tag));
		var write = tag.Write(MemoryBank.User, 0, "BEEF", 0x12345678).ToTagAccessCommand();
		await reader.ExecuteAsync(write);
		Assert.Equal("007", write.Response.ErrorCode);
	}

	[Fact]
	public async Task TriggerScansReaderBarcode()
	{
		var op = reader.OperationOfType<IReaderOperationBarcode>();
		var tcs = new TaskCompletionSource<string>();
		op.BarcodeScanned += (s, e) => tcs.TrySetResult(e.Barcode);
		await reader.EnableOperationAsync(op.Identifier);
		sim.PressTrigger(false);
		Assert.Equal("5012345678900", Wait(tcs));
	}

	[Fact]
	public async Task BatteryStatusIsRead()
	{
		var op = (AsciiOperationBatteryStatus)reader.OperationOfType<IReaderOperationBatteryStatus>();
		var tcs = new TaskCompletionSource<int>();
		op.Updated += (s, e) => tcs.TrySetResult(op.BatteryLevel);
		await reader.EnableOperationAsync(op.Identifier);
		// Not awaited, so the test waits on the Updated event instead; the level is read from the
		// operation when the event fires.
		_ = reader.StartOperationAsync(op.Identifier);
		Assert.Equal(80, Wait(tcs));
		Assert.Equal(ChargeStatus.Discharging, op.Status);
	}

	[Fact]
	public void SwitchActionRejectsUnknownTrigger()
	{
		// Index 2 sets the double-press action, and index 3 is outside the accepted range and must
		// throw.
		Assert.Equal(SwitchAction.PostEventOnPress, new SwitchActionCommand().SetAction(2, SwitchAction.PostEventOnPress).DoublePressAction);
		Assert.Throws<ArgumentOutOfRangeException>(() => new SwitchActionCommand().SetAction(3, SwitchAction.None));
	}

	[Fact]
	public void LineRingBufferSplitsLinesAcrossWrap()
	{
		// Each copy of the message is 13 bytes, so the second copy, written after the first line
		// is read, runs past the end of the 16-byte buffer, and the lines that follow must still
		// be read back whole across the wrap.
		var buffer = LineRingBuffer.LineRingBufferResponse(16);
		var data = Encoding.UTF8.GetBytes("EP: 12\r\nOK:\r\n");
		buffer.Enqueue(data, 0, data.Length);
		Assert.Equal(2, buffer.NumberOfLines);
		Assert.Equal("EP: 12", buffer.ReadLine());
		buffer.Enqueue(data, 0, data.Length);
		Assert.Equal("OK:", buffer.ReadLine());
		Assert.Equal("EP: 12", buffer.ReadLine());
	}

	// A software-triggered repeating operation whose passes wait for Gate.
	private class GatedOperation : ReaderOperation
	{
		/// <summary>
		/// Gate holds every pass open until it is set; Ran is set once any pass has started.
		/// </summary>
		public readonly TaskCompletionSource<bool> Gate = new TaskCompletionSource<bool>(), Ran = new TaskCompletionSource<bool>();
		/// <summary>
		/// A 10 ms TriggerInterval makes the operation start passes again soon after each one ends.
		/// </summary>
		public GatedOperation() : base("Gated", false) { TriggerInterval = TimeSpan.FromMilliseconds(10); }
		protected override Task PerformOperationAsync(CancellationToken cancelToken) { Ran.TrySetResult(true); return Gate.Task; }
	}

	[Fact]
	public async Task RestartedOperationEndsTheStoppedLoop()
	{
		var op = new GatedOperation();
		reader.AddOperation(op);
		await op.EnableAsync();
		// The second start comes while the first loop's pass is still waiting on Gate; releasing
		// Gate must let the first loop finish, with the operation left Active from the second
		// start.
		var first = op.StartAsync();
		await op.StopAsync();
		var second = op.StartAsync();
		op.Gate.SetResult(true);
		// Task.Delay serves as a 5-second timeout, and Assert.Same fails if the delay finishes
		// first.
		Assert.Same(first, await Task.WhenAny(first, Task.Delay(5000)));
		Assert.Equal(ReaderOperationState.Active, op.State);
		await op.StopAsync();
		await second;
	}

	[Fact]
	public async Task ReconnectToResetReaderReportsTrigger()
	{
		var op = new GatedOperation();
		reader.AddOperation(op);
		await op.EnableAsync();
		var old = reader.ActiveTransport;
		// The old transport is disconnected and removed before a new simulator is attached, and
		// the operation that was already enabled must still run on that reader's trigger.
		await reader.DisconnectAsync();
		reader.RemoveTransport(old);
		using var reset = new Reader.SimulatedReader(Path.Combine(AppContext.BaseDirectory, "reader.json"), 0);
		reset.Start();
		reader.AddTransport(new TcpTransport(reset.Port));
		await reader.RefreshAsync();
		reset.PressTrigger(false);
		Assert.True(Wait(op.Ran));
	}

	[Fact]
	public void BarcodeAvailabilityAndIdentityAreRead()
	{
		Assert.True(((AsciiOperationBarcode)reader.OperationOfType<IReaderOperationBarcode>()).IsBarcodeAvailable());
		((AsciiReaderConfiguration)reader.Configuration).Update(null, null);
		Assert.Equal("SIM-000123", reader.SerialNumber);
	}
}
