/*
 * Pairs Android Bluetooth devices through the default adapter and reports bond changes. IsPaired
 * and PairAsync look up the device by address and read or create its bond. A broadcast receiver
 * listens for bond-state changes while the activity is resumed: it is registered in OnResume and
 * unregistered in OnPause. It raises PairingChanged on the thread pool when a device finishes
 * bonding or loses its bond. Unpairing is not supported: CanUnpair is false and UnpairAsync always
 * returns false.
 */
using System;
using System.Threading.Tasks;


using Android.Bluetooth;

using Android.Content;
using Android.App;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using Android.OS;
using ObleMex.Rfid.AsciiProtocol.Platform;

namespace ObleMex.Rfid.AsciiProtocol.Extensions
{
    public class BluetoothSecurity : IBluetoothSecurity, IAndroidLifecycle, IDisposable
    {
        private bool disposed;

        private BroadcastReceiverRegisteredAction receiver;
        private IntentFilter bondStateIntentFilter = new IntentFilter(BluetoothDevice.ActionBondStateChanged);

        public event EventHandler<BluetoothPairingEventArgs> PairingChanged;

        public BluetoothSecurity()
        {
            this.receiver = new BroadcastReceiverRegisteredAction(OnBroadcastReceived);
        }

        public bool CanPair => true;

        public bool CanUnpair => false;

        public async Task<bool> IsPaired(BluetoothAddress address)
        {
            var device = BluetoothAdapter.DefaultAdapter.GetRemoteDevice(address.ToString());
            // Task.Delay(0) is already complete, so the method runs synchronously and returns a
            // finished task.
            await Task.Delay(0);

            // An address with no device gives false instead of throwing.
            return (device != null)
                ? device.BondState == Bond.Bonded
                : false;
        }

        public void OnResume(Context context)
        {
            // Register unregisters first, so repeated OnResume calls never register the receiver
            // twice.
            receiver.Register(context, this.bondStateIntentFilter);
        }

        public void OnPause()
        {
            receiver.Unregister();
        }

        public void Dispose()
        {
            Dispose(true);

            // Take yourself off the Finalization queue
            GC.SuppressFinalize(this);
        }

        public async Task<bool> PairAsync(BluetoothAddress address)
        {
            bool result = false;

            var device = BluetoothAdapter.DefaultAdapter.GetRemoteDevice(address.ToString());
            var name = device.Name;

            if (device.BondState != Bond.Bonded)
            {
                // If CreateBond returns false, bonding did not start and the result stays false.
                if (device.CreateBond())
                {
                    // The loop polls 20 times, 500 ms apart, so it waits about 10 seconds. If
                    // bonding finishes after that, the method still returns false, although the
                    // broadcast receiver may still report the pairing.
                    for (var iterations = 0; iterations < 20; iterations++)
                    {
                        if (Bond.Bonded == device.BondState)
                        {
                            result = true;
                            break;
                        }
                        // Need to delay
                        // -  we can not be sure that CreateBond() has finished
                        // -  or what state the device is in !
                        await Task.Delay(500);
                    }
                }

            }
            else
            {
                // An already bonded device counts as success without a new bond attempt.
                result = true;
            }

            return result;
        }

        public async Task<bool> UnpairAsync(BluetoothAddress address)
        {
            await Task.Delay(0);
            return false;
        }

        protected virtual void Dispose(bool disposing)
        {
            // The disposed flag makes repeated Dispose calls harmless.
            if (!this.disposed)
            {
                if (disposing)
                {
                    // Dispose managed resources.
                    receiver.Dispose();
                }

                this.disposed = true;
            }
        }

        protected virtual void OnPairingChanged(string name, BluetoothAddress address, bool paired)
        {
            // use this call to forward events to the client of the class
            PairingChanged?.Invoke(this, new BluetoothPairingEventArgs(name, address, paired));
        }

        private void OnBroadcastReceived(Context context, Intent intent)
        {
            var device = (BluetoothDevice)intent.GetParcelableExtra(BluetoothDevice.ExtraDevice);

            // int.MinValue is the default for a missing extra; it matches no Bond value, so
            // neither branch below fires.
            Bond state = (Bond)intent.GetIntExtra(BluetoothDevice.ExtraBondState, int.MinValue);
            Bond previousState = (Bond)intent.GetIntExtra(BluetoothDevice.ExtraPreviousBondState, int.MinValue);

            BluetoothBroadcastReceived(device, state, previousState);
        }

        private void BluetoothBroadcastReceived(BluetoothDevice device, Bond state, Bond previousState)
        {
            var address = BluetoothAddress.Parse(device.Address);

            // Only Bonding→Bonded and Bonded→None transitions are reported. For example, a failed
            // attempt (Bonding→None) raises nothing.
            if (state == Bond.Bonded && previousState == Bond.Bonding)
            {
                // Task.Run moves event handlers off the thread that delivered the broadcast.
                Task.Run(() => OnPairingChanged(device.Name, address, true));
            }
            else if (state == Bond.None && previousState == Bond.Bonded)
            {
                Task.Run(() => OnPairingChanged(device.Name, address, false));
            }
        }
    }
}
