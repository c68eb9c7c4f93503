namespace ObleMex.Rfid.AsciiProtocol.Transports
{
    public enum ConnectionState
    {
        /// <summary>
        /// No members use 4 or 5. ReaderConnectionManagerAdapter disconnects when the connected
        /// transport reports Disconnected, Lost or NotAvailable.
        /// </summary>
        Disconnected = 0,

        Connecting = 1,

        Connected = 2,

        Disconnecting = 3,

        /// <summary>
        /// A disconnection occurred that was not requested, the
        /// next call to connect will reestablish the connection.
        /// </summary>
        /// <remarks>
        /// Based on connection thrown exceptions.
        /// </remarks>
        Lost = 6,

        Available = 7,

        /// <summary>
        /// The reader can no longer be seen, so we can't transmit or receive,
        /// but we can still attempt to connect which happens when the next
        /// call to connect is made.
        /// </summary>
        /// <remarks>
        /// Based on a Bluetooth specific flag.
        /// </remarks>
        NotAvailable = 8,
        Interrupted = 9,
        Faulted = 10,
    }
}
