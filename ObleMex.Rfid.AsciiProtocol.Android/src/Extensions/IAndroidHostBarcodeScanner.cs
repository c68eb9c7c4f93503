using ObleMex.Rfid.AsciiProtocol.Platforms;

namespace ObleMex.Rfid.AsciiProtocol.Extensions
{
    /// <summary>
    /// A host barcode scanner that follows the activity's pause and resume.
    /// </summary>
    public interface IAndroidHostBarcodeScanner : IHostBarcodeHandler, IAndroidLifecycle
    {
    }
}
