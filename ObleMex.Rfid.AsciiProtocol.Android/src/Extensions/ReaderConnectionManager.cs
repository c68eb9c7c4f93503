/*
 * Finds readers and opens a transport to them, either over a bonded Bluetooth device or through
 * the single FTDI USB device. The constructor obtains the FTDI D2xx manager and the UsbManager,
 * registers an application-wide receiver for USB attach and detach, and runs a first USB check.
 * ListAvailableReadersAsync returns the bonded Bluetooth devices (when runtime permissions allow)
 * and adds one USB entry, with a null Device, when a permitted FTDI device is present.
 * PerformConnectAsync opens the transport that matches the chosen entry and hooks its
 * ConnectionLost event. canAskForPermission is shared by the detach receiver and the USB check.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using ObleMex.Rfid.AsciiProtocol;

using Android.Content;
using Android.Bluetooth;
using Java.Lang;
using Android.Hardware.Usb;
using Android.App;
using Android.OS;
using ObleMex.Rfid.AsciiProtocol.Transport;
using Com.Ftdi.J2xx;
using ObleMex.Rfid.AsciiProtocol.Platform;

namespace ObleMex.Rfid.AsciiProtocol.Extensions
{
    /// <summary>
    /// Finds and connects to readers attached by USB or bluetooth from the Rfid READER
    /// </summary>
    /// <remarks>
    /// <para>The manager can find, attach to, bond, and connect to a reader facilitating communications</para>
    /// <para>The androidContext is the global application context see: https://developer.android.com/reference/android/app/Application.html#getApplicationContext%28%29</para>
    /// </remarks>
    public class ReaderConnectionManager : ReaderConnectionManagerBase
    {
        private Context androidContext;
        private PendingIntent mPermissionIntent;

        static private string ACTION_USB_PERMISSION = "com.android.example.USB_PERMISSION";

        /// <summary>
        /// Static, so it is shared by all instances and replaced by each successful construction.
        /// </summary>
        static D2xxManager ftdiManager = null;
        UsbManager usbManager;

        public ReaderConnectionManager() : this(Application.Context)
        { }

        public ReaderConnectionManager(Context context)
        {
            this.androidContext = context;
            try
            {
                // If the FTDI driver cannot be created ftdiManager stays null, and no USB reader is
                // found.
                ftdiManager = D2xxManager.GetInstance(this.androidContext);
            }
            catch (D2xxManager.D2xxException)
            {
            }
            usbManager = (UsbManager)this.androidContext.ApplicationContext.GetSystemService(Context.UsbService);
            this.mPermissionIntent = PendingIntent.GetBroadcast(androidContext, 0, new Intent(ACTION_USB_PERMISSION), PendingIntentFlags.Mutable);
            
            IntentFilter filter = new IntentFilter();
            filter.AddAction(global::Android.Hardware.Usb.UsbManager.ActionUsbDeviceAttached);
            filter.AddAction(global::Android.Hardware.Usb.UsbManager.ActionUsbDeviceDetached);
            filter.Priority = 500;
            // The receiver is registered on the application context, so it keeps receiving USB
            // attach and detach broadcasts independently of any activity.
            androidContext.ApplicationContext.RegisterReceiver(new BroadcastReceiverAction(UsbAttachDetachOnReceive), filter);

            CheckForPermittedFTDIUsbDevice();
        }

        // Broadcast receiver for USB device attach/detach
        private void UsbAttachDetachOnReceive(Context context, Intent intent)
        {
            string action = intent.Action;
            UsbDevice device = (UsbDevice)intent.GetParcelableExtra(UsbManager.ExtraDevice);

            if (UsbManager.ActionUsbDeviceAttached == action)
            {

            }
            else if (UsbManager.ActionUsbDeviceDetached == action)
            {
                // A detached FTDI device disconnects only when the current reader is the USB one
                // (Device is null), and it lets the one-time check below count an unpermitted
                // device again.
                if (ftdiManager?.IsFtDevice(device) == true)
                {
                    var controller = this.ConnectedReader as NamedReaderDevice;
                    if((controller != null) && (controller.Device == null))
                    {
                        Disconnect();
                    }
                    canAskForPermission = true;
                }
            }
        }

        private bool canAskForPermission = true;
 
        /// <summary>
        /// perform the operation to add a new HW reader to the device
        /// </summary>
        /// <remarks>
        /// this function MUST NOT block since it is likely called from UI thread
        /// </remarks>
        public override void AddNewReader()
        {
            var intent = new Intent();

            intent.SetAction(Android.Provider.Settings.ActionBluetoothSettings);
            // NewTask is required to start an activity from a context that may not be an Activity.
            intent.SetFlags(ActivityFlags.NewTask);

            androidContext.StartActivity(intent);
        }

        bool CheckForPermittedFTDIUsbDevice()
        {
            bool usbDevicePresent = false;

            // With no USB devices the result is false and the FTDI list is not rebuilt.
            if (this.usbManager.DeviceList.Count > 0)
            {
                foreach (var device in this.usbManager.DeviceList.Values)
                {
                    // The first device that already has permission decides the result and ends the
                    // loop, even if it is not an FTDI device.
                    if (this.usbManager.HasPermission(device))
                    {
                        usbDevicePresent = ftdiManager?.IsFtDevice(device) == true;
                        break; // only ever one usb FTDI device for this application. All detected Usb devices are checked by AttachedReceiver.
                    }

                    // A device without permission can count as present only while
                    // canAskForPermission is true. Once cleared, it stays false until an FTDI
                    // detach resets it.
                    if (canAskForPermission)
                    {
                        this.canAskForPermission = false; // once we can ask we stop testing is user presses cancel
                        usbDevicePresent = ftdiManager?.IsFtDevice(device) == true;
                    }
                }
                if (usbDevicePresent)
                {
                    // The FTDI device list is rebuilt so that PerformConnectAsync can open index
                    // 0.
                    ftdiManager.CreateDeviceInfoList(androidContext);
                }
            }
            return usbDevicePresent;
        }

        /// <summary>
        /// List the readers available to connect to
        /// </summary>
        public override async Task<IEnumerable<INamedReader>> ListAvailableReadersAsync()
        {
            bool ftdiUsbDevicePresent;

            try
            {
                // The USB check runs on the caller's thread; only the Bluetooth listing runs on
                // the thread pool.
                ftdiUsbDevicePresent = CheckForPermittedFTDIUsbDevice();

                return await Task.Run<IEnumerable<INamedReader>>(() =>
                {
                    List<NamedReaderDevice> namedReaders;

                    // On API 31 (S) and later, both BLUETOOTH_CONNECT and BLUETOOTH_SCAN must be
                    // granted. If either is missing, the Bluetooth part is empty instead of
                    // throwing.
                    if ((global::Android.OS.Build.VERSION.SdkInt >= global::Android.OS.BuildVersionCodes.S) &&
                        ((this.androidContext.CheckSelfPermission(Android.Manifest.Permission.BluetoothConnect) != global::Android.Content.PM.Permission.Granted) ||
                         (this.androidContext.CheckSelfPermission(Android.Manifest.Permission.BluetoothScan) != global::Android.Content.PM.Permission.Granted)))
                    {
                        namedReaders = new List<NamedReaderDevice>();
                    }
                    else
                    {
                        try
                        {
                            // Only bonded (paired) devices are listed, not nearby unpaired ones.
                            namedReaders = BluetoothAdapter.DefaultAdapter.BondedDevices.Select(x => new NamedReaderDevice(x)).ToList();
                        }
                        catch (SecurityException)
                        {
                            var error = $"Permissions are required in the AndroidManifest.xml for Bluetooth\n" +
                                         "Add the following:\n" +                            
                                         "<uses-permission android:name=\"android.permission.BLUETOOTH\" />\n" +
                                         "<uses-permission android:name=\"android.permission.BLUETOOTH_ADMIN\" />\n" +
                                         "For API Level 31+ add:" +
                                         "<uses-permission android:name=\"android.permission.BLUETOOTH_CONNECT\" />\n" +
                                         "<uses-permission android:name=\"android.permission.BLUETOOTH_SCAN\" />\n" +
                                         "Your App will also need to obtain the above permissions at runtime.";
                            namedReaders = new List<NamedReaderDevice>();
                        }
                    }
                    
                    if (ftdiUsbDevicePresent)
                    {
                        // The null-device entry marks the USB reader and is always placed after
                        // the Bluetooth readers.
                        namedReaders.Add(new NamedReaderDevice(null));
                    }
                    return namedReaders;
                });
            }
            catch (System.Exception e)
            {
                throw;
            }
        }

        /// <summary>
        /// Show the Bluetooth device manager settings UI
        /// </summary>
        public override void ShowSettings()
        {
            var intent = new Intent(BluetoothAdapter.ActionRequestEnable);
            // SetAction replaces the enable-request action, so the Bluetooth settings screen is
            // what opens.
            intent.SetAction(Android.Provider.Settings.ActionBluetoothSettings);
            intent.SetFlags(ActivityFlags.NewTask);

            androidContext.StartActivity(intent);
        }

        protected override async Task<IAsciiSerialTransport> PerformConnectAsync(INamedReader target)
        {
            var namedReader = target as NamedReaderDevice;
            // Null is checked before the type, so null gives ArgumentNullException and a foreign
            // INamedReader gives ArgumentException.
            if (target == null)
            {
                throw new System.ArgumentNullException("target");
            }
            if (namedReader == null)
            {
                throw new System.ArgumentException("target was not supplied from the list of available readers returned by this class");
            }
            IAsciiSerialTransport transport = null;
            if (namedReader.Device == null)
            {
                await Task.Run(() =>
                {
                    D2xxManager.DriverParameters driverParameter = new D2xxManager.DriverParameters();
                    // Index 0 is opened because at most one FTDI reader is expected.
                    FT_Device device = ftdiManager.OpenByIndex(androidContext, 0, driverParameter);
                    transport = new BinarySerialTransportAndroidUsb(device);
                });
                if (transport == null)
                {
                    throw new System.ArgumentNullException("transport","Unable to connect to USB device");
                }
            }
            else
            {
                transport = await ObleMex.Rfid.AsciiProtocol.Transport.BluetoothAsciiSerialTransport.ConnectAsync(namedReader.Device);
            }
            // The subscription lets a lost connection trigger Transport_ConnectionLost.
            transport.ConnectionLost += Transport_ConnectionLost;
            return transport;
        }

        private void Transport_ConnectionLost(object sender, System.EventArgs e)
        {
            // Only the current transport's loss disconnects, so a stale transport cannot tear down
            // a newer connection.
            if(sender == this.ConnectionTransport)
            {
                Disconnect();
            }
        }
    }
}
