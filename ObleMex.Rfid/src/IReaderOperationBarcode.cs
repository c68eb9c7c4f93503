/*
 * A reader operation that raises protocol barcode events as barcodes are scanned.
 */
namespace ObleMex.Rfid
{
    using System;

    public interface IReaderOperationBarcode : IReaderOperation
    {
        event EventHandler<AsciiProtocol.BarcodeEventArgs> BarcodeScanned;
    }
}
