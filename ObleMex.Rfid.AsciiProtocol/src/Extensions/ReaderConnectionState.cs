/*
 * Lifecycle states of a reader connection; Disconnected is zero, so it is the default value.
 */
namespace ObleMex.Rfid.AsciiProtocol.Extensions
{
    public enum ReaderConnectionState
    {
        Disconnected = 0,
        Connecting = 1,
        Connected = 2,
        Disconnecting = 3,
    }
}
