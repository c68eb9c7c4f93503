namespace ObleMex.Rfid.AsciiProtocol.Extensions
{
    public interface IHostBarcodeHandler : IBarcodeHandler
    {
        /// <summary>
        /// CyneniaBarcodeScanner sets this true once its responder is registered.
        /// </summary>
        bool IsAvailable { get; }
    }
}
