namespace ObleMex.Rfid.AsciiProtocol.Transports
{
    /// <summary>
    /// EventArgs used when a transport state changed event is fired
    /// </summary>
    public class TransportStateChangedEventArgs : System.EventArgs
    {
        /// <summary>
        /// Initialize a new instance of <see cref="TransportStateChangedEventArgs"/>
        /// </summary>
        /// <param name="changed">The transport that changed</param>
        public TransportStateChangedEventArgs(IAsciiTransport changed)
        {
            // The sender's transport is kept here, so a handler shared by several transports can
            // tell which one changed state.
            Transport = changed;
        }

        /// <summary>
        /// Gets the transport that state changed
        /// </summary>
        public IAsciiTransport Transport { get; private set; }
    }
}
