using Android.Content;
using System;
using ObleMex.Rfid.AsciiProtocol.Platform;

namespace ObleMex.Rfid.AsciiProtocol.Extensions
{
    /// <summary>
    /// Wraps whatever host barcode scanner is detected at first resume, keeping the enabled flag
    /// until a scanner exists.
    /// </summary>
    public class HostBarcodeHandler : IAndroidHostBarcodeScanner, IHostBarcodeHandler, IBarcodeHandler, IAndroidLifecycle
    {
        private IAndroidHostBarcodeScanner scanner;
        private bool barcodeScanningEnabled;

        public bool IsAvailable => this.scanner?.IsAvailable == true;
        /// <summary>
        /// Before a scanner is found, the locally remembered enabled state is reported.
        /// </summary>
        public bool IsBarcodeScanningEnabled => this.scanner?.IsBarcodeScanningEnabled ?? this.barcodeScanningEnabled;
        public bool IsScanPending => this.scanner?.IsScanPending == true;

        /// <summary>
        /// Notifies when a barcode has been scanned
        /// </summary>
        public event EventHandler<BarcodeEventArgs> BarcodeScanned;

        /// <summary>
        /// Attempts to cancel a currently pending barcode scan
        /// </summary>
        /// <returns>true if the cancel was successful</returns>
        public bool CancelScan() => this.scanner?.CancelScan() ?? false;

        /// <summary>
        /// Disables the barcode subsystem from scanning barcodes
        /// </summary>
        public void DisableBarcodeScanning()
        {
            this.scanner?.DisableBarcodeScanning();
            this.barcodeScanningEnabled = false;
        }

        /// <summary>
        /// Enables the barcode subsystem to scanning barcodes
        /// </summary>
        public void EnableBarcodeScanning()
        {
            this.scanner?.EnableBarcodeScanning();
            this.barcodeScanningEnabled = true;
        }

        /// <summary>
        /// Attempts to start the barcode subsystem to scan a barcode
        /// </summary>
        /// <returns>true if a scan has been successfully started, will not start a new barcode scan if one is already pending</returns>
        public bool InitiateScan() => this.scanner?.InitiateScan() ?? false;

        /// <summary>
        /// Call when the activity is paused
        /// </summary>
        public void OnPause() => this.scanner?.OnPause();

        /// <summary>
        /// Call from the activity when it is resumed
        /// </summary>
        /// <param name="context">the Android context</param>
        public void OnResume(Context context)
        {
            // Detection is attempted on each resume until a scanner is found; after that the same
            // scanner is reused.
            if ( scanner == null )
            {
                scanner = AndroidHostBarcodeScanner.DetectAvailable(context);
                if ( scanner != null )
                {
                    // Events are re-raised with this handler as sender, so clients subscribe once
                    // regardless of which scanner was detected.
                    scanner.BarcodeScanned += (s, e) => this.BarcodeScanned?.Invoke(this, e);
                    scanner.OnResume(context);
                    // An enable requested before detection is applied to the newly found scanner.
                    if ( this.barcodeScanningEnabled == true )
                    {
                        scanner.EnableBarcodeScanning();
                    }
                }
            }
            else
            {
                scanner.OnResume(context);
            }
        }
    }
}
