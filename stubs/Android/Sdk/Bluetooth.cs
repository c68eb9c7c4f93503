// Stands in for Android.Bluetooth: the adapter's bonded devices (env BLUETOOTH_DEVICES), bonding, and insecure RFCOMM sockets that reach the simulated reader over TCP.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Sockets;
using System.Threading;
using System.Threading.Tasks;
using Android.App;
using Android.Content;

namespace Android.Bluetooth
{
	public enum Bond
	{
		None = 10,
		Bonding = 11,
		Bonded = 12,
	}

	/// <summary>
	/// Devices from env BLUETOOTH_DEVICES ("Name=AA:BB:CC:DD:EE:FF;...", default one simulated reader) start bonded;
	/// devices from env BLUETOOTH_NEARBY are in range but not bonded, so they can be paired.
	/// </summary>
	public sealed partial class BluetoothAdapter : Java.Lang.Object
	{
		public const string ActionRequestEnable = "android.bluetooth.adapter.action.REQUEST_ENABLE";

		static readonly Lazy<BluetoothAdapter> defaultAdapter = new Lazy<BluetoothAdapter>(() => new BluetoothAdapter());
		readonly Dictionary<string, BluetoothDevice> devices = new Dictionary<string, BluetoothDevice>(StringComparer.OrdinalIgnoreCase);

		BluetoothAdapter()
		{
			foreach (var device in Parse(Environment.GetEnvironmentVariable("BLUETOOTH_DEVICES") ?? "Simulated Reader=00:11:22:33:44:55", Bond.Bonded)
				.Concat(Parse(Environment.GetEnvironmentVariable("BLUETOOTH_NEARBY") ?? "", Bond.None)))
				devices[device.Address] = device;
		}

		static IEnumerable<BluetoothDevice> Parse(string list, Bond state) =>
			list.Split(';', StringSplitOptions.RemoveEmptyEntries).Select(e => e.Split('='))
				.Select(p => new BluetoothDevice(p[0], p[p.Length - 1].ToUpperInvariant(), state));

		public static BluetoothAdapter DefaultAdapter => defaultAdapter.Value;

		/// <summary>Without the connect permission (API 31+) Android throws SecurityException.</summary>
		public ICollection<BluetoothDevice> BondedDevices
		{
			get
			{
				if (Android.OS.Build.VERSION.SdkInt >= Android.OS.BuildVersionCodes.S && Context.IsDenied(Manifest.Permission.BluetoothConnect))
					throw new Java.Lang.SecurityException("Need android.permission.BLUETOOTH_CONNECT permission");
				lock (devices)
					return devices.Values.Where(d => d.BondState == Bond.Bonded).ToList();
			}
		}

		/// <summary>Like Android, any valid address gives a device; one never seen is unknown and cannot bond.</summary>
		public BluetoothDevice GetRemoteDevice(string address)
		{
			lock (devices)
			{
				if (!devices.TryGetValue(address, out var device))
					device = new BluetoothDevice(null, address.ToUpperInvariant(), Bond.None) { InRange = false };
				return device;
			}
		}
	}

	public sealed partial class BluetoothDevice : Java.Lang.Object
	{
		public const string ActionBondStateChanged = "android.bluetooth.device.action.BOND_STATE_CHANGED";
		public const string ExtraDevice = "android.bluetooth.device.extra.DEVICE";
		public const string ExtraBondState = "android.bluetooth.device.extra.BOND_STATE";
		public const string ExtraPreviousBondState = "android.bluetooth.device.extra.PREVIOUS_BOND_STATE";

		internal BluetoothDevice(string name, string address, Bond state)
		{
			Name = name;
			Address = address;
			BondState = state;
		}

		public string Name { get; }
		public string Address { get; }
		public Bond BondState { get; private set; }
		internal bool InRange { get; set; } = true;

		/// <summary>Starts bonding with a device in range; it completes shortly after, with the bond state broadcasts.</summary>
		public bool CreateBond()
		{
			if (!InRange || BondState != Bond.None)
				return false;
			SetBondState(Bond.Bonding);
			Task.Delay(200).ContinueWith(_ => SetBondState(Bond.Bonded));
			return true;
		}

		void SetBondState(Bond state)
		{
			var previous = BondState;
			BondState = state;
			var intent = new Intent(ActionBondStateChanged)
				.PutExtra(ExtraDevice, this)
				.PutExtra(ExtraBondState, (int)state)
				.PutExtra(ExtraPreviousBondState, (int)previous);
			Application.Context.SendBroadcast(intent);
		}

		public BluetoothSocket CreateInsecureRfcommSocketToServiceRecord(Java.Util.UUID uuid) => new BluetoothSocket(this);

		public override string ToString() => Address;
	}

	/// <summary>An RFCOMM socket whose streams are a TCP connection to the simulated reader (env READER_PORT, default 7878).</summary>
	public sealed partial class BluetoothSocket : Java.Lang.Object
	{
		readonly BluetoothDevice device;
		TcpClient client;
		Stream input;

		internal BluetoothSocket(BluetoothDevice device) { this.device = device; }

		public bool IsConnected => client?.Connected == true;
		public Stream InputStream => input;
		public Stream OutputStream => client.GetStream();

		public async Task ConnectAsync()
		{
			if (device.BondState != Bond.Bonded)
				throw new IOException("read failed, socket might closed or timeout: device not bonded " + device.Address);
			client = await ReaderLink.ConnectAsync();
			input = new RfcommInputStream(client.Client);
		}

		public void Close() => client?.Close();

		public override void Dispose()
		{
			client?.Dispose();
			base.Dispose();
		}
	}

	/// <summary>As on Android, a read once the reader has closed the link throws an IOException instead of returning end-of-stream.</summary>
	sealed class RfcommInputStream : NetworkStream
	{
		internal RfcommInputStream(Socket socket) : base(socket, false) { }

		public override int Read(byte[] buffer, int offset, int count) => Checked(base.Read(buffer, offset, count), count);
		public override int Read(Span<byte> buffer) => Checked(base.Read(buffer), buffer.Length);
		public override async Task<int> ReadAsync(byte[] buffer, int offset, int count, CancellationToken token) => Checked(await base.ReadAsync(buffer, offset, count, token), count);
		public override async ValueTask<int> ReadAsync(Memory<byte> buffer, CancellationToken token = default) => Checked(await base.ReadAsync(buffer, token), buffer.Length);

		static int Checked(int read, int asked) => read > 0 || asked == 0 ? read : throw new IOException("bt socket closed, read return: -1");
	}

	public static class ReaderLinkAccess
	{
		internal static TcpClient Connect()
		{
			var client = new TcpClient();
			client.Connect("127.0.0.1", ReaderLink.Port);
			client.NoDelay = true;
			return client;
		}
	}

	static class ReaderLink
	{
		public static int Port => int.TryParse(Environment.GetEnvironmentVariable("READER_PORT"), out var port) ? port : 7878;

		public static async Task<TcpClient> ConnectAsync()
		{
			var client = new TcpClient();
			try
			{
				await client.ConnectAsync("127.0.0.1", Port);
				client.NoDelay = true;
				return client;
			}
			catch (SocketException e)
			{
				client.Dispose();
				throw new IOException("Connection refused by reader at port " + Port, e);
			}
		}
	}
}
