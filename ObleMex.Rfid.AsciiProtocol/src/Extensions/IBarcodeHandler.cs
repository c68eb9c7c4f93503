namespace ObleMex.Rfid.AsciiProtocol.Extensions
{
    using System;

    public interface IBarcodeHandler
    {
        event EventHandler<BarcodeEventArgs> BarcodeScanned;

        bool IsBarcodeScanningEnabled { get; }

        bool IsScanPending { get; }

        void EnableBarcodeScanning();

        void DisableBarcodeScanning();

        /// <summary>
        /// Returns whether the request was accepted. CyneniaBarcodeScanner sends a command only
        /// then.
        /// </summary>
        bool InitiateScan();

        bool CancelScan();
    }
}
