/*
 * Raises TransportChanged with arguments describing a transport whose state has changed.
 */
namespace ObleMex.Rfid.AsciiProtocol.Transports
{
    using System;

    public interface INotifyTransportChanged
    {
        event EventHandler<TransportStateChangedEventArgs> TransportChanged;
    }
}
