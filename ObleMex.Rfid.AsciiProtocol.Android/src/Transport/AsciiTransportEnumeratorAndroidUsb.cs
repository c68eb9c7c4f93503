/*
 * Tracks attached USB readers that pass IsCyneniaFtdiDevice and publishes each as an
 * AsciiTransportAndroidUsb keyed by the serial number read from the device. A full enumeration
 * reads the UsbManager's device list and compares the serials with the known ids. Between
 * enumerations, a broadcast receiver handles attach, detach and the answer to the app's own
 * permission request. A device without permission is not published at once; RequestUSBPermission
 * asks after a short delay, and the device is added when access is granted. devicePermissionMap,
 * guarded by one shared lock, links these paths.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Android.App;
using Android.Content;
using Android.Content.Res;
using Android.Hardware;
using Android.Hardware.Usb;
using Android.OS;
using Com.Ftdi.J2xx;
using ObleMex.Rfid.AsciiProtocol.Extensions;
using ObleMex.Rfid.AsciiProtocol.Platform;
using ObleMex.Rfid.AsciiProtocol.Platforms;
using ObleMex.Rfid.AsciiProtocol.Transports;
using Application = Android.App.Application;

namespace ObleMex.Rfid.AsciiProtocol.Transport
{
    public class AsciiTransportEnumeratorAndroidUsb : AsciiTransportEnumerator<AsciiTransportAndroidUsb>, IAndroidLifecycle
    {
        /// <summary>
        /// This custom broadcast action is carried back by the permission PendingIntent, and the
        /// receiver filters on it.
        /// </summary>
        const string ACTION_USB_PERMISSION = "com.android.example.USB_PERMISSION";
        readonly BroadcastReceiverRegisteredAction usbChangeReceiver;
        UsbManager usbManager;
        /// <summary>
        /// Held as a field so the one delegate object handed to every transport stays strongly
        /// referenced. Each AsciiTransportAndroidUsb keeps only a WeakReference to it and returns a
        /// null connection once it is collected.
        /// </summary>
        Func<UsbDevice, Task<IAsciiConnection>> asyncDeviceConnector;

        /// <summary>
        /// Guards devicePermissionMap and transport adds. Monitor locks are re-entrant, so
        /// AddDevice can lock again when called from OnReceive or the delayed permission callback.
        /// </summary>
        private object synchronizedThis = new object();

        protected UsbManager UsbManager
        {
            get
            {
                // Resolved lazily from the receiver's Context. Until OnResume provides one, this
                // returns null and nothing is cached, so a later call tries again.
                if (usbManager == null)
                {
                    usbManager = (UsbManager)usbChangeReceiver.Context?.ApplicationContext.GetSystemService(Context.UsbService);
                }
                return usbManager;
            }
        }

        #region Constructors
        public AsciiTransportEnumeratorAndroidUsb() : base(PhysicalTransport.Usb)
        {
            asyncDeviceConnector = ConnectAsync;

            usbChangeReceiver = new BroadcastReceiverRegisteredAction(OnReceive, true);
        }
        #endregion

        #region IAndroidLifecycle support
        private const String PERMISSION_DENIED_BY_USER = "Denied by User";
        /// <summary>
        /// Keyed by UsbDevice.DeviceName. The value is an empty string while a request is pending,
        /// PERMISSION_DENIED_BY_USER after a refusal, or the serial number once the device is
        /// added. Any entry stops RequestUSBPermission from asking again, and only RemoveDevice, on
        /// detach, deletes it.
        /// </summary>
        private IDictionary<String, String> devicePermissionMap = new Dictionary<string, string>();
        private static D2xxManager ftdiManager = null;

        public void OnPause()
        {
            SuspendWatching();
        }

        public void OnResume(Context activityContext)
        {
            ResumeWatching();
            usbChangeReceiver.ProvideContext(activityContext);
        }
        #endregion

        #region USB Receiver methods
        protected override void StartWatching(bool resumed)
        {
            // Registration depends on IsRegistered rather than the resumed flag, so it happens on
            // any start or resume with no active registration. StopWatching keeps it registered
            // across a suspend.
            if (!usbChangeReceiver.IsRegistered)
            {
                IntentFilter usbIntentFilter = new IntentFilter();
                usbIntentFilter.AddAction(ACTION_USB_PERMISSION);
                usbIntentFilter.AddAction(UsbManager.ActionUsbDeviceAttached);
                usbIntentFilter.AddAction(UsbManager.ActionUsbDeviceDetached);
                usbIntentFilter.Priority = 500;
                usbChangeReceiver.Register(usbIntentFilter);
            }
        }

        protected override bool StopWatching(bool suspended)
        {
            if (!suspended)
            {
                usbChangeReceiver.Unregister();
            }
            return true;
        }

        /// <summary>
        /// Set by the first attach broadcast and never cleared in this class.
        /// </summary>
        protected bool DeviceDidAttach { get; private set; }

        private string GetSerialNumber(UsbDevice device)
        {
            // Opens the device only long enough to read its serial, then closes it. Returns null
            // when the device cannot be opened.
            var connection = UsbManager.OpenDevice(device);
            var serialNumber = connection?.Serial;
            connection?.Close();
            return serialNumber;
        }

        protected override async Task EnumerateExisting()
        {
            await Task.Run(() =>
            {
                // Get all current devices present
                Dictionary<string, UsbDevice> currentDevices = new Dictionary<string, UsbDevice>();
                foreach (var cyneniaDevice in UsbManager.DeviceList.Values)
                {
                    if (IsCyneniaFtdiDevice(cyneniaDevice))
                    {
                        // A device without permission is left out of this pass and is added later,
                        // after RequestUSBPermission gets access.
                        if (!UsbManager.HasPermission(cyneniaDevice))
                        {
                            RequestUSBPermission(cyneniaDevice, usbChangeReceiver.Context);
                        }
                        else
                        {
                            var serialNumber = GetSerialNumber(cyneniaDevice);
                            if (serialNumber != null)
                            {
                                // Dictionary.Add throws if two devices report the same serial, and
                                // the exception ends the enumeration task.
                                currentDevices.Add(serialNumber, cyneniaDevice);
                            }
                        }
                    }

                    if (State == EnumerationState.Canceled)
                    {
                        // Don't continue on if cancelled!
                        break;
                    }
                }

                // Example: with serials S1 and S2 readable (S3's device still awaiting permission)
                // and S2 and S3 known, added is {S1} and removed is {S3}. A known device that has
                // lost permission is therefore removed until a grant adds it back.
                if (State != EnumerationState.Canceled)
                {
                    // Compare with existing Added list
                    var existingDevices = currentDevices.Keys;
                    var knownAvailableIds = KnownAvailableIds();
                    var added = existingDevices.Except(knownAvailableIds);
                    var removed = knownAvailableIds.Except(existingDevices);

                    foreach (var id in removed)
                    {
                        Removed(id, false);

                        if (State == EnumerationState.Canceled)
                        {
                            // Don't continue on if cancelled!
                            break;
                        }
                    }

                    foreach (var device in currentDevices.Where(x => added.Contains(x.Key)))
                    {
                        // AddDevice also stores the serial under the device name, so a later
                        // detach can find the transport id.
                        AddDevice(device.Value, device.Key);

                        if (State == EnumerationState.Canceled)
                        {
                            // Don't continue on if cancelled!
                            break;
                        }
                    }
                }
            });
        }

        protected override void Dispose(bool disposing)
        {
            usbChangeReceiver.Dispose();
            base.Dispose(disposing);
        }

        /// <summary>
        /// Get Singleton Read/Write handle
        /// </summary>
        /// <param name="context"></param>
        /// <returns></returns>
        public static D2xxManager FtdiManager(Context context)
        {
            if (ftdiManager == null)
            {
                ftdiManager = D2xxManager.GetInstance(context.ApplicationContext);
                // The library's own permission requests and USB broadcast registration are
                // switched off, because this class requests permission and watches attach and
                // detach itself.
                ftdiManager.SetRequestPermission(false);
                ftdiManager.SetUsbRegisterBroadcast(false);
                Log.d(TAG, "FTDI Manager created.");
            }
            return ftdiManager;
        }

        private static int FTDI_USB_VENDOR_ID = 0x0403;
        private static int FTDI_USB_FT232RL_ID = 0x6001;
        private static int FTDI_USB_FT230X_ID = 0x6015;
        private const string TAG = "CYNENIAUsbTransportManager";


        /// <summary>
        /// USB Device Attachment Receiver
        /// </summary>
        /// <param name="context"></param>
        /// <param name="intent"></param>
        private void OnReceive(Context context, Intent intent)
        {
            string action = intent.Action;

            Log.d(TAG, "USB Device Notification: " + action + " (" + this.ToString() + ")");

            // Serializes with RequestUSBPermission's delayed callback and ConnectAsync, which take
            // the same lock; RemoveDevice relies on this lock and has none of its own.
            lock (this.synchronizedThis)
            {
                UsbDevice usbDevice = (UsbDevice)intent.GetParcelableExtra(UsbManager.ExtraDevice);
                if (UsbManager.ActionUsbDeviceDetached == action)
                {
                    Log.d(TAG, "USB Device Detached...");
                    if (IsCyneniaFtdiDevice(usbDevice))
                    {
                        RemoveDevice(usbDevice);
                    }
                }
                else if (UsbManager.ActionUsbDeviceAttached == action)
                {
                    DeviceDidAttach = true;
                    Log.d(TAG, "USB Device attached...");
                    if (IsCyneniaFtdiDevice(usbDevice))
                    {
                        // Without permission the serial cannot be read, so the device is added
                        // only after the grant broadcast or the delayed recheck.
                        if (!UsbManager.HasPermission(usbDevice))
                        {
                            Log.d(TAG, $"No permission to use device (attached): {usbDevice.DeviceName}");
                            RequestUSBPermission(usbDevice, context);
                        }
                        else
                        {
                            Log.d(TAG, "Attached device is FTDI");
                            string serialNumber = GetSerialNumber(usbDevice);
                            if (serialNumber != null)
                            {
                                AddDevice(usbDevice, serialNumber);
                            }
                            else
                            {
                                Log.d(TAG, $"Unable to get device serial number for: {usbDevice.ToString()}");
                            }
                        }
                    }
                }
                else if (ACTION_USB_PERMISSION == action)
                {
                    if (intent.GetBooleanExtra(UsbManager.ExtraPermissionGranted, false))
                    {
                        Log.d(TAG, $"Permission GRANTED for device: {usbDevice.DeviceName}");
                        if (IsCyneniaFtdiDevice(usbDevice))
                        {
                            // An entry means this class asked for permission, because
                            // RequestUSBPermission writes an empty-string marker first; a grant
                            // for a device never asked about is ignored. GetSerialNumber may
                            // return null here, and then AddDevice returns without adding.
                            if (devicePermissionMap.ContainsKey(usbDevice.DeviceName))
                            {
                                Log.d(TAG, "APP REQUESTED");
                                AddDevice(usbDevice, GetSerialNumber(usbDevice));
                            }
                            else
                            {
                                Log.d(TAG, "(OS) requested? Or device went away before response");
                            }
                        }
                    }
                    else
                    {
                        Log.d(TAG, $"Permission denied for device: {usbDevice.DeviceName}");
                        // The marker keeps RequestUSBPermission from asking again while the device
                        // stays attached; a detach clears it.
                        devicePermissionMap[usbDevice.DeviceName] = PERMISSION_DENIED_BY_USER;
                    }
                }
            }
        }

        private void RequestUSBPermission(UsbDevice device, Context context)
        {
            // Runs 200 ms later on the main looper, and checks permission again at that point. A
            // device granted in the meantime is added directly; otherwise at most one request is
            // made per device name.
            new Handler(Looper.MainLooper).PostDelayed(new Action(() =>
            {
                lock (this.synchronizedThis)
                {
                    if (UsbManager.HasPermission(device))
                    {
                        Log.d(TAG, $"Permission now granted - NO request needed");
                        if (IsCyneniaFtdiDevice(device))
                        {
                            Log.d(TAG, $"Device: {device.DeviceName}");
                            AddDevice(device, GetSerialNumber(device));
                        }
                    }
                    else if (!devicePermissionMap.ContainsKey(device.DeviceName))
                    {
                        // The marker is written before asking, so repeated attach broadcasts or
                        // enumeration passes queue no duplicate requests, and OnReceive accepts
                        // the grant.
                        devicePermissionMap.Add(device.DeviceName, string.Empty);
                        Log.d(TAG, $"No permission to use device - Requesting...");
                        // The intent carries no device extra, so the receiver reads one that the
                        // USB service adds; it must be mutable for the service to add it.
                        PendingIntent permissionIntent = PendingIntent.GetBroadcast(context, 0, new Intent(ACTION_USB_PERMISSION), PendingIntentFlags.Mutable);
                        UsbManager.RequestPermission(device, permissionIntent);
                    }
                }

            }), 200);
        }

        private void AddDevice(UsbDevice device, string serialNumber)
        {
            // A null or empty serial cannot serve as the transport id, so the device is skipped;
            // this check runs before the lock.
            if (String.IsNullOrEmpty(serialNumber))
            {
                Log.d(TAG, $"Unable to add device: {device.DeviceName} Serial number missing!");
                return;
            }

            lock (this.synchronizedThis)
            {
                Log.d(TAG, $"Checking device: {device.DeviceName}");
                if (devicePermissionMap.ContainsKey(device.DeviceName))
                {
                    // Replaces a pending or denied marker with the serial, which RemoveDevice
                    // later passes to Removed.
                    devicePermissionMap[device.DeviceName] = serialNumber;
                }
                else
                {
                    devicePermissionMap.Add(device.DeviceName, serialNumber);
                }

                var newTransport = new AsciiTransportAndroidUsb(device, serialNumber, asyncDeviceConnector);
                Added(newTransport);
            }
        }

        private void RemoveDevice(UsbDevice device)
        {
            // The transport id comes from the serial that AddDevice stored, not from the device
            // itself. If Removed throws, the exception is swallowed and the entry is kept.
            if (devicePermissionMap.ContainsKey(device.DeviceName))
            {
                try
                {
                    var serialNumber = devicePermissionMap[device.DeviceName];
                    Removed(serialNumber, false);
                    devicePermissionMap.Remove(device.DeviceName);
                }
                catch (Exception)
                {
                    return;
                }
            }
        }

        private async Task<IAsciiConnection> ConnectAsync(UsbDevice usbDevice)
        {
            // Task.Delay(0) returns an already completed task, so awaiting it does not yield. The
            // rest runs on the caller's thread before the returned task completes.
            await Task.Delay(0);
            lock (this.synchronizedThis)
            {
                Context context = this.usbChangeReceiver.Context.ApplicationContext;

                D2xxManager manager = FtdiManager(context);
                manager.CreateDeviceInfoList(context);

                var parameters = new D2xxManager.DriverParameters();

                // Open for read and write
                var d2xx = manager.OpenByUsbDevice(context, usbDevice, parameters);

                // The opened D2xx handle is wrapped as the IAsciiConnection that
                // AsciiTransportAndroidUsb.CreateConnectionAsync returns.
                return new BinarySerialTransportAndroidUsb(d2xx);
            }
        }
        #endregion

        public static bool IsCyneniaFtdiDevice(UsbDevice device)
        {
            // Returns false for null, so a broadcast without a device extra is ignored on attach
            // and detach.
            return device != null &&
                   device.VendorId == FTDI_USB_VENDOR_ID &&
                   (device.ProductId == FTDI_USB_FT232RL_ID || device.ProductId == FTDI_USB_FT230X_ID);
        }

        private static class Log
        {
            public static void d(string tag, string message)
            {
            }
        }
    }
}
