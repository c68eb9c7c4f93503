using ObleMex.Rfid.AsciiProtocol.Platforms;
using ObleMex.Rfid.AsciiProtocol.Transports;

namespace ObleMex.Rfid.AsciiProtocol.Connections.Advanced
{
    public static class AsciiTransportExtensions
    {
        /// <summary>
        /// This command helps if Android does not handle a Bluetooth Disconnect event
        /// </summary>
        /// <remarks>
        /// This may be required to ensure a Bluetooth fast reconnect can be performed
        /// e.g. a Samsung S23 will abandon Bluetooth SPP connections perhaps does not
        /// send an event when this occurs
        /// - on a Samsung S23 Ultra we have confirmed this on Android 12 or 13
        /// </remarks>
        public static void Abandon(this IAsciiTransport transport)
        {
            // The type name check below runs after Disconnect so accessory transports also get
            // their removal handling.
            transport.Disconnect();

            // if the transport Dispose() is issued then Abandon will no longer, perform
            // the added closing functions
            var transportType = transport.GetType();
            var name = transportType.Name.ToLower();
            // Matched by type name, case-insensitive; any type whose name contains "accessory" is
            // cast to AsciiTransport.
            if (name.Contains("accessory"))
            {
                var platformTransport = transport as AsciiTransport;
                platformTransport.Removed();
            }
        }
    }
}
