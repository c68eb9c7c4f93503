/*
 * Drives a Zebra DataWedge barcode scanner through broadcasts. Availability means the DataWedge
 * package is installed and enabled. InitiateScan and CancelScan send start or stop soft-trigger
 * broadcasts to that package, but only after the base class accepts the request. Scan results
 * arrive as broadcasts with the custom action in the intent filter given to the base class. Each
 * result is passed to FireBarcodeScanned with the time it was received.
 */
using Android.Content;
using System;
using ObleMex.Rfid.AsciiProtocol;

namespace ObleMex.Rfid.AsciiProtocol.Platform
{
    public class ZebraBarcodeScanner : AndroidHostBarcodeScanner
    {
        private static string DATAWEDGE_PACKAGE_NAME = "com.symbol.datawedge";
        private static string ACTION_SOFTSCANTRIGGER = "com.symbol.datawedge.api.ACTION_SOFTSCANTRIGGER";
        private static string ACTION_BARCODE_DATA = "com.cynenia.action.BARCODE_DATA";
        private static string EXTRA_DATA = "com.symbol.datawedge.api.EXTRA_PARAMETER";
        private static string EXTRA_DATA_START_SCANNING = "START_SCANNING";
        private static string EXTRA_DATA_STOP_SCANNING = "STOP_SCANNING";

        public ZebraBarcodeScanner()
            : base(BarcodeCaptureIntentFilter())
        {
        }

        private static IntentFilter BarcodeCaptureIntentFilter()
        {
            var filter = new IntentFilter();
            filter.AddCategory(Intent.CategoryDefault);
            filter.AddAction(ACTION_BARCODE_DATA);
            return filter;
        }

        /// <summary>
        /// Initiates a barcode scan
        /// </summary>
        /// <returns>true if a scan was successfully started</returns>
        public override bool InitiateScan()
        {
            // Nothing is sent unless the base class accepts the scan request.
            if ( base.InitiateScan() )
            {
                var intent = new Intent(ACTION_SOFTSCANTRIGGER).SetPackage(DATAWEDGE_PACKAGE_NAME).PutExtra(EXTRA_DATA, EXTRA_DATA_START_SCANNING);
                // The broadcast goes through the context held by the base class's receiver.
                receiver.Context.SendBroadcast(intent);
                return true;
            }
            else
            {
                return false;
            }
        }

        /// <summary>
        /// Cancels a barcode scan
        /// </summary>
        /// <returns>true if the scan was cancelled</returns>
        public override bool CancelScan()
        {
            // The stop trigger is sent only when the base class reports a scan it could cancel.
            if ( base.CancelScan() )
            {
                var intent = new Intent(ACTION_SOFTSCANTRIGGER).SetPackage(DATAWEDGE_PACKAGE_NAME).PutExtra(EXTRA_DATA, EXTRA_DATA_STOP_SCANNING);
                receiver.Context.SendBroadcast(intent);
                return true;
            }
            return false;
        }

        /// <summary>
        /// Test to determine if the Zebra barcode integration is available on this phone
        /// </summary>
        /// <param name="context">the Android context</param>
        /// <returns>true if the Zebra barcode integration is available</returns>
        public static bool IsZebraBarcodeScannerAvailable(Context context) => IsPackageAvailable(DATAWEDGE_PACKAGE_NAME, context.PackageManager);

        public static bool IsPackageAvailable(string packageName, Android.Content.PM.PackageManager packageManager)
        {
            try
            {
                // GetPackageInfo throws NameNotFoundException when the package is absent. An
                // installed but disabled package still returns false below.
                packageManager.GetPackageInfo(packageName, 0);
                return packageManager.GetApplicationInfo(packageName, 0).Enabled;
            }
            catch (Android.Content.PM.PackageManager.NameNotFoundException)
            {
                return false;
            }
        }

        protected override bool TestAvailable(Context context) => IsZebraBarcodeScannerAvailable(context);

        protected override void OnBroadcastReceived(Context context, Intent intent)
        {
            if ( ACTION_BARCODE_DATA.Equals(intent.Action) )
            {
                String barcode = intent.GetStringExtra("com.symbol.datawedge.data_string");
                String charSet = intent.GetStringExtra("com.symbol.datawedge.source");
                String labelType = intent.GetStringExtra("com.symbol.datawedge.label_type");
                // The timestamp is when the broadcast was handled, not when the scan happened.
                FireBarcodeScanned(barcode, DateTime.Now);
            }
        }
    }
}
