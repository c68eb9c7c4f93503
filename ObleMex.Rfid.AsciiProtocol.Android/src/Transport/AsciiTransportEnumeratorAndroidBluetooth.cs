/*
 * Keeps the Bluetooth reader transports in step with the phone's paired devices, keyed by hardware
 * address. A full enumeration compares the adapter's bonded devices with the ids already known.
 * Between enumerations, a bond-state broadcast receiver adds a device when pairing completes and
 * removes it when the bond is dropped. The host must forward activity pause and resume, because
 * OnResume supplies the Context that the receiver and ShowAddNew need. Pairing itself happens in
 * the system Bluetooth settings screen that ShowAddNew opens.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

using Android.Content;
using Android.Bluetooth;
using Java.Util;
using Android.App;
using Android.OS;

using ObleMex.Rfid.AsciiProtocol;
using ObleMex.Rfid.AsciiProtocol.Transports;
using ObleMex.Rfid.AsciiProtocol.Platforms;
using ObleMex.Rfid.AsciiProtocol.Extensions;
using ObleMex.Rfid.AsciiProtocol.Platform;

namespace ObleMex.Rfid.AsciiProtocol.Transport
{
    public class AsciiTransportEnumeratorAndroidBluetooth : AsciiTransportEnumerator<AsciiTransportAndroidBluetooth>, IAndroidLifecycle
    {
        private readonly BroadcastReceiverRegisteredAction bluetoothChangeReceiver;

        public AsciiTransportEnumeratorAndroidBluetooth() : base(PhysicalTransport.Bluetooth)
        {
            bluetoothChangeReceiver = new BroadcastReceiverRegisteredAction(BluetoothBondStateChanged, false);
            CanShowAddNew = true;
        }

        public override void ShowAddNew()
        {
            Intent bluetoothSettingsIntent = new Intent();
            bluetoothSettingsIntent.SetAction(Android.Provider.Settings.ActionBluetoothSettings);
            // Uses whatever Context OnResume last provided. NewTask is set because Android
            // requires it when an activity is started from a Context that is not an Activity.
            bluetoothSettingsIntent.SetFlags(ActivityFlags.NewTask);
            bluetoothChangeReceiver.Context.StartActivity(bluetoothSettingsIntent);
        }

        #region IAndroidLifecycle support
        public void OnPause()
        {
            SuspendWatching();
        }

        public void OnResume(Context context)
        {
            // The Context is provided before the permission check, so ShowAddNew still has one
            // even when watching is not resumed.
            bluetoothChangeReceiver.ProvideContext(context);

            // From API level S (31), both runtime permissions must be granted. If either is
            // missing, the method returns without resuming, and the enumerator stays suspended
            // until a later resume finds both granted.
            if(Android.OS.Build.VERSION.SdkInt >= Android.OS.BuildVersionCodes.S)
            {
                if (context.CheckSelfPermission(Android.Manifest.Permission.BluetoothConnect) != Android.Content.PM.Permission.Granted ||
                    context.CheckSelfPermission(Android.Manifest.Permission.BluetoothScan) != Android.Content.PM.Permission.Granted)
                {
                    return;
                }
            }
            ResumeWatching();
        }
        #endregion

        protected override void StartWatching(bool resumed)
        {
            // The receiver is registered only on a fresh start, not on a resume. StopWatching
            // leaves it registered across a suspend, so registering again would add a second
            // registration.
            if(!resumed)
            {
                var blueToothIntentFilter = new IntentFilter();

                // create filter for bluetooth
                blueToothIntentFilter.AddAction(BluetoothDevice.ActionBondStateChanged);
                blueToothIntentFilter.Priority = 500;
                bluetoothChangeReceiver.Register(blueToothIntentFilter);
            }
        }

        protected override bool StopWatching(bool suspended)
        {
            if(!suspended)
            {
                bluetoothChangeReceiver.Unregister();
            }
            return true;
        }

        protected override void Dispose(bool disposing)
        {
            bluetoothChangeReceiver.Dispose();
            base.Dispose(disposing);
        }

        #region Bluetooth Discovery

        /// <summary>
        /// Detects new bonded
        /// </summary>
        /// <param name="context"></param>
        /// <param name="intent"></param>
        private void BluetoothBondStateChanged(Context context, Intent intent)
        {
            string action = intent.Action;
            var device = (BluetoothDevice)intent.GetParcelableExtra(BluetoothDevice.ExtraDevice);
            // Missing extras read as int.MinValue, which matches none of the Bond values tested
            // below, so such a broadcast is ignored. Only Bonding to Bonded counts as a new
            // reader, and only Bonded to None counts as a removal; a failed pairing (Bonding to
            // None) changes nothing.
            var oldBondState = (Bond)intent.GetIntExtra(BluetoothDevice.ExtraPreviousBondState, int.MinValue);
            var newBondState = (Bond)intent.GetIntExtra(BluetoothDevice.ExtraBondState, int.MinValue);

            if (newBondState == Bond.Bonded && oldBondState == Bond.Bonding)
            {
                Added(new AsciiTransportAndroidBluetooth(device));
            }
            else if(newBondState == Bond.None && oldBondState == Bond.Bonded)
            {
                // The address is the transport id set in the AsciiTransportAndroidBluetooth
                // constructor, so it names the entry that was added.
                Removed(device.Address, false);
            }

        }

        protected override async Task EnumerateExisting()
        {
            try
            {
                // The bonded-device query and the comparison run on a thread-pool thread, so Added
                // and Removed are raised from that thread rather than the caller's.
                await Task.Run(() =>
                {
                    ICollection<BluetoothDevice> existingDevices = BluetoothAdapter.DefaultAdapter.BondedDevices;
                    List<string> deviceIds = existingDevices.Select(x => x.Address).ToList();

                    // Compare with existing Added list
                    var knownAvailableIds = base.KnownAvailableIds();
                    // Example: with A and B bonded and B and C known, added is {A} and removed is
                    // {C}; B is left as it is.
                    var added = deviceIds.Except(knownAvailableIds);
                    var removed = knownAvailableIds.Except(deviceIds);

                    foreach (var id in removed)
                    {
                        Removed(id, false);
                        // Cancellation is checked only after each change. The add loop still
                        // starts after a cancelled remove loop, so one more addition can happen
                        // after cancellation.
                        if (State == EnumerationState.Canceled)
                        {
                            // Don't continue on if cancelled!
                            break;
                        }
                    }

                    foreach (var device in existingDevices.Where(x => added.Contains(x.Address)))
                    {
                        Added(new AsciiTransportAndroidBluetooth(device));

                        if (State == EnumerationState.Canceled)
                        {
                            // Don't continue on if cancelled
                            break;
                        }
                    }
                });
            }
            catch (Java.Lang.SecurityException bluetoothPermissionException)
            {
                // A SecurityException from the adapter is wrapped with manifest and
                // runtime-permission guidance. Any other exception is rethrown unchanged.
                throw new InvalidOperationException("Permissions are required in the AndroidManifest.xml for Bluetooth\n" +
                                                    "Add the following:\n" +
                                                    "<uses-permission android:name=\"android.permission.BLUETOOTH\" />\n" +
                                                    "<uses-permission android:name=\"android.permission.BLUETOOTH_ADMIN\" />\n" +
                                                    "For API Level 31+ add:" +
                                                    "<uses-permission android:name=\"android.permission.BLUETOOTH_CONNECT\" />\n" +
                                                    "<uses-permission android:name=\"android.permission.BLUETOOTH_SCAN\" />\n" +
                                                    "Your App will also need to obtain the above permissions at runtime." , bluetoothPermissionException);
            }
            catch (Exception)
            {
                throw;
            }
        }
        #endregion
    }
}
