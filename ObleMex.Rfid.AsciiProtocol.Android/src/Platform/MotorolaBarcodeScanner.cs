/*
 * Drives a scanner through a wedge package. The scanner is available when
 * ZebraBarcodeScanner.IsPackageAvailable accepts that package name. Scans start and stop through
 * the soft scan trigger action, which carries a START_SCANNING or STOP_SCANNING parameter and is
 * sent only when the base InitiateScan or CancelScan accepts the request. Result broadcasts are
 * matched by ACTION_BARCODE_DATA and the default category, and their data string extra goes to
 * FireBarcodeScanned with the local receive time.
 */
using Android.Content;
using System;

namespace ObleMex.Rfid.AsciiProtocol.Platform {
	public class MotorolaBarcodeScanner : AndroidHostBarcodeScanner {

		// Motorola specific
		static string DATAWEDGE_PACKAGE_NAME = "com.motorolasolutions.emdk.datawedge";
		static string ACTION_SOFTSCANTRIGGER = "com.motorolasolutions.emdk.datawedge.api.ACTION_SOFTSCANTRIGGER";

		static string ACTION_BARCODE_DATA = "com.cynenia.action.BARCODE_DATA";

		static string EXTRA_DATA = "com.motorolasolutions.emdk.datawedge.api.EXTRA_PARAMETER";
		static string EXTRA_DATA_START_SCANNING = "START_SCANNING";
		static string EXTRA_DATA_STOP_SCANNING = "STOP_SCANNING";


		/// <summary>
		/// The filter takes the result action together with the default category.
		/// </summary>
		public MotorolaBarcodeScanner() : base(BarcodeCaptureIntentFilter()) {}
		private static IntentFilter BarcodeCaptureIntentFilter() {
			IntentFilter intentFilter = new IntentFilter();
			intentFilter.AddCategory(Intent.CategoryDefault);
			intentFilter.AddAction(ACTION_BARCODE_DATA);
			return intentFilter;
		}
		#region Scan Actions
		/// <summary>
		/// Returns false and sends nothing when the base refuses to start a scan.
		/// </summary>
		public override bool InitiateScan() {
			if(base.InitiateScan()) {
				Intent intent = new Intent(ACTION_SOFTSCANTRIGGER)
					.SetPackage(DATAWEDGE_PACKAGE_NAME)
					.PutExtra(EXTRA_DATA, EXTRA_DATA_START_SCANNING);

				receiver.Context.SendBroadcast(intent);
				return true;
			}
			return false;
		}
		/// <summary>
		/// The same trigger action with the stop parameter. It returns false and sends nothing when
		/// the base refuses to cancel.
		/// </summary>
		public override bool CancelScan() {
			if(base.CancelScan()) {
				Intent intent = new Intent(ACTION_SOFTSCANTRIGGER)
					.SetPackage(DATAWEDGE_PACKAGE_NAME)
					.PutExtra(EXTRA_DATA, EXTRA_DATA_STOP_SCANNING);

				receiver.Context.SendBroadcast(intent);
				return true;
			}
			return false;
		}
		#endregion

		public static bool IsMotorolaBarcodeScannerAvailable(Context context) {
			return ZebraBarcodeScanner.IsPackageAvailable(DATAWEDGE_PACKAGE_NAME, context.PackageManager);
		}

		protected override bool TestAvailable(Context context) {
			return IsMotorolaBarcodeScannerAvailable(context);
		}

		protected override void OnBroadcastReceived(Context context, Intent intent) {
			// Other actions are ignored, and only the data string reaches FireBarcodeScanned.
			if(ACTION_BARCODE_DATA.Equals(intent.Action)) {
				string barcode = intent.GetStringExtra("com.motorolasolutions.emdk.datawedge.data_string");
				string source = intent.GetStringExtra("com.motorolasolutions.emdk.datawedge.source");
				string type = intent.GetStringExtra("com.motorolasolutions.emdk.datawedge.label_type");

				FireBarcodeScanned(barcode, DateTime.Now);
			}
		}
	}
}
