namespace ObleMex.Rfid.AsciiProtocol.Transports
{
    /// <summary>
    /// A serial transport whose line settings can be changed.
    /// </summary>
    public interface IAsciiConfigurableSerialTransport
    {
    }
}
