/*
 * Drives a scanner whose decode service is an installed package. The scanner is available when
 * that package is installed and enabled. Scans start and stop through the start and stop decode
 * broadcasts, sent only when the base InitiateScan or CancelScan accepts the request. Result
 * broadcasts are matched by action and category, and their barcode string extra goes to
 * FireBarcodeScanned with the local receive time.
 */
using Android.Content;
using Android.Content.PM;
using System;

namespace ObleMex.Rfid.AsciiProtocol.Platform {
	public class DatalogicBarcodeScanner : AndroidHostBarcodeScanner {

		// Datalogic specific
		static string DATAWEDGE_PACKAGE_NAME = "com.datalogic.scan";
		static string DATAWEDGE_CATEGORY = "com.datalogic.decodewedge.decode_category";

		static string ACTION_START_SCANNING = "com.datalogic.decode.action.START_DECODE";
		static string ACTION_STOP_SCANNING = "com.datalogic.decode.action.STOP_DECODE";
		static string ACTION_BARCODE_DATA = "com.datalogic.decodewedge.decode_action";

		static string EXTRA_DATA = "com.datalogic.decode.intentwedge.barcode_string";
		static string EXTRA_TYPE = "com.datalogic.decode.intentwedge.barcode_type";

		/// <summary>
		/// The filter takes the result action together with the default and decode categories.
		/// </summary>
		public DatalogicBarcodeScanner() : base(BarcodeCaptureIntentFilter()) {}
		private static IntentFilter BarcodeCaptureIntentFilter() {
			IntentFilter intentFilter = new IntentFilter();
			intentFilter.AddCategory(Intent.CategoryDefault);
			intentFilter.AddCategory(DATAWEDGE_CATEGORY);
			intentFilter.AddAction(ACTION_BARCODE_DATA);
			return intentFilter;
		}

		#region Scan Actions
		/// <summary>
		/// Returns false and sends nothing when the base refuses to start a scan.
		/// </summary>
		public override bool InitiateScan() {
			if(base.InitiateScan()) {
				Intent intent = new Intent(ACTION_START_SCANNING);
				receiver.Context.SendBroadcast(intent);
				return true;
			}
			return false;
		}

		/// <summary>
		/// Aborts a scan.
		/// The Blue LED goes off, signaling the operator that the scanning action is temporarily disable.
		/// The scanner settings remains active, ready for the next decoding request.
		/// An API command is always required to activate the scanner again even if the trigger is pressed
		/// </summary>
		/// <returns>True when abort was initiated, false when already aborted</returns>
		public override bool CancelScan() {
			// Returns false and sends nothing when the base refuses to cancel.
			if(base.CancelScan()) {
				// Datalogic API Command: Stop reading
				Intent intent = new Intent(ACTION_STOP_SCANNING);
				receiver.Context.SendBroadcast(intent);
				return true;
			}
			return false;
		}
		#endregion

		/// <summary>
		/// Datalogics's DataWedge Utility trick to detect if the software is available in the devide
		/// </summary>
		public static bool IsDatalogicBarcodeScannerAvailable(Context context) {
			// Checks only the decode service package; no scanner hardware is queried.
			return IsPackageAvailable(DATAWEDGE_PACKAGE_NAME, context.PackageManager);
		}

		/// <summary>
		/// A missing package makes GetPackageInfo throw NameNotFoundException, which gives false.
		/// An installed but disabled package also gives false, through Enabled.
		/// </summary>
		public static bool IsPackageAvailable(string packageName, PackageManager packageManager) {
			try {
				packageManager.GetPackageInfo(packageName, 0);
				return packageManager.GetApplicationInfo(packageName, 0).Enabled;
			}
			catch(PackageManager.NameNotFoundException) {
				// return false if the package is not available
				return false;
			}
		}


		protected override bool TestAvailable(Context context) {
			return IsDatalogicBarcodeScannerAvailable(context);
		}

		protected override void OnBroadcastReceived(Context context, Intent intent) {
			// Any other action is ignored.
			if(ACTION_BARCODE_DATA.Equals(intent.Action)) {
				// Get barcode label
				string barcode = intent.GetStringExtra(EXTRA_DATA);

				// Fire generic event
				FireBarcodeScanned(barcode, DateTime.Now);
			}
		}
	}
}
