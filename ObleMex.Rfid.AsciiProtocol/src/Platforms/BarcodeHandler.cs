using System;
using System.Threading.Tasks;
using ObleMex.Rfid.AsciiProtocol.Extensions;

namespace ObleMex.Rfid.AsciiProtocol.Platforms
{
    /// <summary>
    /// Platform abstractions for barcode handling
    /// </summary>
    public class BarcodeHandler : IBarcodeHandler
    {
        /// <summary>
        /// Event raised when a barcode has been scanned 
        /// </summary>
        public event EventHandler<BarcodeEventArgs> BarcodeScanned;

        /// <summary>
        /// A property to define whether barcode scanning is enabled 
        /// </summary>
        public bool IsBarcodeScanningEnabled { get; protected set; }

        /// <summary>
        /// A property to indicate whether a barcode scan is in progress
        /// </summary>
        public bool IsScanPending { get; private set; }

        /// <summary>
        /// Stop barcode scanning and disables future barcode scanning
        /// </summary>
        public virtual void DisableBarcodeScanning()
        {
            // Cancelling first clears any pending scan; once disabled, InitiateScan returns false
            // and later scans are not reported.
            CancelScan();
            IsBarcodeScanningEnabled = false;
        }


        /// <summary>
        /// Enables barcode scanning 
        /// </summary>
        public virtual void EnableBarcodeScanning()
        {
            IsBarcodeScanningEnabled = true;
        }


        /// <summary>
        /// Start barcode scanning
        /// </summary>
        /// <returns>A value indicating whether barcode scanning was success full initiated</returns>
        public virtual bool InitiateScan()
        {
            // A scan only becomes pending while scanning is enabled; otherwise nothing changes and
            // false is returned.
            if (IsBarcodeScanningEnabled)
            {
                IsScanPending = true;
                return true;
            }
            return false;
        }


        /// <summary>
        /// Stop barcode scanning
        /// </summary>
        /// <returns>A value indicating whether barcode scanning was successfully cancelled</returns>
        public virtual bool CancelScan()
        {
            // Returns false when no scan was pending, so calling it twice is harmless and reports
            // that nothing was cancelled.
            if (IsScanPending)
            {
                IsScanPending = false;
                return true;
            }
            return false;
        }


        /// <summary>
        /// Raise the barcodeScanned event
        /// </summary>
        /// <param name="barcode">Scanned barcode</param>
        /// <param name="timestamp">Time of scan</param>
        protected virtual void FireBarcodeScanned(string barcode, DateTime timestamp)
        {
            FireBarcodeScanned(new BarcodeEventArgs(barcode, timestamp));
        }


        /// <summary>
        /// Raise the barcodeScanned event
        /// </summary>
        /// <param name="e"><see cref="BarcodeEventArgs"/> containing the scanned barcode</param>
        protected virtual void FireBarcodeScanned(BarcodeEventArgs e)
        {
            // The pending flag is cleared even when scanning is disabled, so a disabled handler
            // never stays stuck waiting for a scan.
            IsScanPending = false;
            if (IsBarcodeScanningEnabled)
            {
                // The event is raised on a thread-pool thread, so this method returns at once and
                // handlers must not assume the caller's thread.
                Task.Run(() => OnBarcodeScanned(e));
            }
        }


        /// <summary>
        /// Raise the barcodeScanned event
        /// </summary>
        /// <param name="e"><see cref="BarcodeEventArgs"/> containing the scanned barcode</param>
        protected virtual void OnBarcodeScanned(BarcodeEventArgs e)
        {
            IsScanPending = false;
            // The flag is cleared again here because an override can call this directly; the
            // null-conditional skips raising when nobody subscribed.
            BarcodeScanned?.Invoke(this, e);
        }
    }
}
