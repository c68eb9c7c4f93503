using System;

namespace ObleMex.Rfid.AsciiProtocol.Extensions
{
    /// <summary>
    /// Raised for a discovered device; a false IsPaired means it was seen but is not paired.
    /// </summary>
    public class BluetoothPairingEventArgs : EventArgs
    {
        /// <summary>
        /// Values are stored as given, so name and address may be null.
        /// </summary>
        public BluetoothPairingEventArgs(string name, BluetoothAddress address, bool isPaired)
        {
            this.Name = name;
            this.Address = address;
            this.IsPaired = isPaired;
        }

        public string Name { get; private set; }

        public BluetoothAddress Address { get; private set; }

        /// <summary>
        /// Gets a value indicating the status of the device.
        /// True implies paired, false implies encountered but unpaired.
        /// </summary>
        public bool IsPaired { get; private set; }
    }
}
