/*
 * Transport enumerator that can also be disposed, with a settable callback that receives an
 * IAsciiTransport.
 */
namespace ObleMex.Rfid.AsciiProtocol.Platforms
{
    using System;
    using ObleMex.Rfid.AsciiProtocol.Transports;

    public interface IAsciiTransportEnumerator2 : IAsciiTransportEnumerator, IDisposable
    {
        Action<IAsciiTransport> ChangeAnnouncer { get; set; }
    }
}
