/*
 * Carries an INamedReader and its ReaderConnectionState as event data; both are set once in the
 * constructor and exposed through private setters.
 */
using System;

namespace ObleMex.Rfid.AsciiProtocol.Extensions
{
    public class ConnectionStateChangedEventArgs : EventArgs
    {
        public ConnectionStateChangedEventArgs(INamedReader reader, ReaderConnectionState state)
        {
            this.Reader = reader;
            this.ConnectionState = state;
        }

        public INamedReader Reader { get; private set; }

        public ReaderConnectionState ConnectionState { get; private set; }
    }
}
