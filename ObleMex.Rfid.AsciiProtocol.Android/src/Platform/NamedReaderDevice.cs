using Android.Bluetooth;
using ObleMex.Rfid.AsciiProtocol.Platforms;

namespace ObleMex.Rfid.AsciiProtocol.Platform
{
    /// <summary>
    /// A reader that can be connected to, either a bonded Bluetooth device or the USB attached reader
    /// </summary>
    internal class NamedReaderDevice : NamedReader
    {
        /// <summary>
        /// A null Bluetooth device denotes the USB attached reader.
        /// </summary>
        public NamedReaderDevice(BluetoothDevice device)
        {
            this.Device = device;
            if (this.Device == null)
            {
                this.DisplayName = "CYNENIA Reader";
                this.DisplayInfoLine = "connected via USB";
            }
            else
            {
                this.DisplayName = this.Device.Name ?? "Not Available";
                this.DisplayInfoLine = this.Device.Address ?? string.Empty;
            }
        }

        /// <summary>
        /// Gets the Bluetooth device or null for the USB attached reader
        /// </summary>
        public BluetoothDevice Device { get; private set; }
    }
}
