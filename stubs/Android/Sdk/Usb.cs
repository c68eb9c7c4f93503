// Stands in for Android.Hardware.Usb (UsbManager, UsbDevice) and the FTDI D2xx driver Com.Ftdi.J2xx (D2xxManager, FT_Device), whose bytes go to the simulated reader over TCP.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Sockets;
using Android.App;
using Android.Content;
using Android.Hardware.Usb;

namespace Android.Hardware.Usb
{
	public partial class UsbDevice : Java.Lang.Object
	{
		internal UsbDevice(string deviceName, int vendorId, int productId, string serial)
		{
			DeviceName = deviceName;
			VendorId = vendorId;
			ProductId = productId;
			Serial = serial;
		}

		public string DeviceName { get; }
		public int VendorId { get; }
		public int ProductId { get; }
		internal string Serial { get; }

		public override string ToString() => $"UsbDevice[{DeviceName}, vendor {VendorId:x4}, product {ProductId:x4}]";
	}

	public partial class UsbDeviceConnection : Java.Lang.Object
	{
		internal UsbDeviceConnection(string serial) { Serial = serial; }

		public string Serial { get; }

		public void Close() { }
	}

	/// <summary>
	/// Attached devices come from env FTDI_DEVICES ("SERIAL;SERIAL:vvvv:pppp;...", hex ids, default FTDI 0403:6015).
	/// A permission request is answered by env USB_PERMISSION: "deny" refuses, anything else grants.
	/// </summary>
	public partial class UsbManager : Java.Lang.Object
	{
		public const string ActionUsbDeviceAttached = "android.hardware.usb.action.USB_DEVICE_ATTACHED";
		public const string ActionUsbDeviceDetached = "android.hardware.usb.action.USB_DEVICE_DETACHED";
		public const string ExtraDevice = "device";
		public const string ExtraPermissionGranted = "permission";

		internal static UsbManager Instance { get; } = new UsbManager();

		readonly HashSet<string> permitted = new HashSet<string>();

		public IDictionary<string, UsbDevice> DeviceList =>
			(Environment.GetEnvironmentVariable("FTDI_DEVICES") ?? "").Split(';', StringSplitOptions.RemoveEmptyEntries)
				.Select((entry, i) =>
				{
					var p = entry.Split(':');
					return new UsbDevice($"/dev/bus/usb/001/{i + 2:000}", p.Length > 2 ? Convert.ToInt32(p[1], 16) : 0x0403,
						p.Length > 2 ? Convert.ToInt32(p[2], 16) : 0x6015, p[0]);
				})
				.ToDictionary(d => d.DeviceName);

		public bool HasPermission(UsbDevice device)
		{
			lock (permitted)
				return permitted.Contains(device.DeviceName);
		}

		/// <summary>Asks the user; the answer comes back through the pending intent with the device and permission extras.</summary>
		public void RequestPermission(UsbDevice device, PendingIntent pi)
		{
			bool granted = Environment.GetEnvironmentVariable("USB_PERMISSION") != "deny";
			if (granted)
				lock (permitted)
					permitted.Add(device.DeviceName);
			pi.Send(Application.Context, 0, new Intent().PutExtra(ExtraDevice, device).PutExtra(ExtraPermissionGranted, granted));
		}

		/// <summary>Opening needs permission, else null.</summary>
		public UsbDeviceConnection OpenDevice(UsbDevice device) => HasPermission(device) ? new UsbDeviceConnection(device.Serial) : null;
	}
}

namespace Com.Ftdi.J2xx
{
	public partial class D2xxManager : Java.Lang.Object
	{
		public class D2xxException : Exception
		{
		}

		public partial class DriverParameters : Java.Lang.Object
		{
		}

		static readonly D2xxManager instance = new D2xxManager();
		List<UsbDevice> deviceInfoList = new List<UsbDevice>();

		/// <summary>As on a device whose driver cannot start, env FTDI_DRIVER=fail makes this throw.</summary>
		public static D2xxManager GetInstance(Context context) =>
			Environment.GetEnvironmentVariable("FTDI_DRIVER") == "fail" ? throw new D2xxException() : instance;

		public bool SetRequestPermission(bool value) => true;
		public bool SetUsbRegisterBroadcast(bool value) => true;

		public bool IsFtDevice(UsbDevice device) => device != null && device.VendorId == 0x0403;

		/// <summary>Lists the attached FTDI devices that the app may use.</summary>
		public int CreateDeviceInfoList(Context context)
		{
			deviceInfoList = UsbManager.Instance.DeviceList.Values.Where(d => IsFtDevice(d) && UsbManager.Instance.HasPermission(d)).ToList();
			return deviceInfoList.Count;
		}

		public FT_Device OpenByIndex(Context context, int index, DriverParameters parameters) =>
			index < deviceInfoList.Count ? FT_Device.Open(deviceInfoList[index]) : null;

		public FT_Device OpenByUsbDevice(Context context, UsbDevice device, DriverParameters parameters) =>
			IsFtDevice(device) && UsbManager.Instance.HasPermission(device) ? FT_Device.Open(device) : null;
	}

	/// <summary>An opened FTDI serial device; its bytes travel over TCP to the simulated reader (env READER_PORT).</summary>
	public partial class FT_Device : Java.Lang.Object
	{
		TcpClient client;
		int modemStatus = 0x10 | 0x20 | 0x80;

		internal static FT_Device Open(UsbDevice device)
		{
			try
			{
				return new FT_Device { client = Android.Bluetooth.ReaderLinkAccess.Connect() };
			}
			catch (SocketException)
			{
				return null;
			}
		}

		public bool IsOpen => client?.Connected == true;

		public bool SetLatencyTimer(byte latency) => IsOpen;
		public bool SetBitMode(byte mask, byte mode) => IsOpen;
		public bool SetDataCharacteristics(byte dataBits, byte stopBits, byte parity) => IsOpen;
		public bool SetFlowControl(short flowControl, byte xon, byte xoff) => IsOpen;

		public bool SetBaudRate(int rate) => IsOpen && rate > 0 && rate <= 3000000;

		public bool SetDtr() => IsOpen;
		public bool ClrDtr() => IsOpen;
		public bool SetRts() => IsOpen;
		public bool ClrRts() => IsOpen;

		/// <summary>CTS, DSR and DCD are up while the link to the reader is open.</summary>
		public int ModemStatus => IsOpen ? modemStatus : 0;

		/// <summary>Bytes waiting to be read; a link closed by the reader throws, as an unplugged device does.</summary>
		public int QueueStatus
		{
			get
			{
				var socket = client?.Client ?? throw new InvalidOperationException("device closed");
				if (socket.Poll(0, SelectMode.SelectRead) && socket.Available == 0)
					throw new System.IO.IOException("device detached");
				return socket.Available;
			}
		}

		/// <summary>Reads up to length bytes that are already waiting.</summary>
		public int Read(byte[] data, int length)
		{
			if (length <= 0)
				return 0;
			return client.GetStream().Read(data, 0, Math.Min(length, client.Available));
		}

		public int Write(byte[] data)
		{
			client.GetStream().Write(data, 0, data.Length);
			return data.Length;
		}

		public void Close() => client?.Close();
	}
}
