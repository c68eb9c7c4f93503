/*
 * Represents one paired Bluetooth reader as an AsciiTransport whose id is the device's hardware
 * address. The device name becomes the title and the address the info line. Opening a connection
 * passes the stored BluetoothDevice to BluetoothAsciiSerialTransport.ConnectAsync.
 */
using System;
using System.Threading.Tasks;

using Android.Content;
using Android.Bluetooth;
using Java.Util;

using ObleMex.Rfid.AsciiProtocol;
using ObleMex.Rfid.AsciiProtocol.Transports;
using ObleMex.Rfid.AsciiProtocol.Platforms;

namespace ObleMex.Rfid.AsciiProtocol.Transport
{
    public class AsciiTransportAndroidBluetooth : AsciiTransport
    {
        public AsciiTransportAndroidBluetooth(BluetoothDevice device) : base(PhysicalTransport.Bluetooth, device.Address)
        {
            Device = device;
            DisplayName = Device.Name;
            DisplayInfoLine = Device.Address;
        }

        /// <summary>
        /// The associated BluetoothDevice
        /// </summary>
        public BluetoothDevice Device { get; private set; }

        protected override async Task<IAsciiConnection> CreateConnectionAsync()
        {
            return await BluetoothAsciiSerialTransport.ConnectAsync(Device);
        }
    }
}
