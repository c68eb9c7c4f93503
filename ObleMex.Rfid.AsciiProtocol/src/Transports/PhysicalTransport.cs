/*
 * Kinds of physical link a transport or enumerator uses; Unknown is zero.
 */
namespace ObleMex.Rfid.AsciiProtocol.Transports
{
    public enum PhysicalTransport
    {
        Unknown = 0,
        Apple = 1,
        Bluetooth = 2,
        Usb = 3,
        Network = 4,
    }
}
