namespace ObleMex.Rfid.AsciiProtocol.Transports
{
    using System.Collections.Generic;
    using ObleMex.Rfid.AsciiProtocol.Extensions;

    public interface IAsciiTransportsManager : INotifyTransportChanged
    {
        /// <summary>
        /// The adapter's single-argument constructor uses this list together with the manager's own
        /// TransportChanged event.
        /// </summary>
        IEnumerable<IAsciiTransportEnumerator> Enumerators { get; }

        /// <summary>
        /// Gets the interface to pair with a Bluetooth reader.
        /// </summary>
        /// <value>Null unless a platform specific implementation has been provided.</value>
        IBluetoothSecurity BluetoothSecurity { get; }
    }
}
