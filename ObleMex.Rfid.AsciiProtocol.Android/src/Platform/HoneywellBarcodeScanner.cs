/*
 * Drives a scanner through a data collection service reached by package-targeted broadcasts. Once
 * the scanner is available, OnResume claims it and asks for results to come back as broadcasts of
 * ACTION_BARCODE_DATA, the action the intent filter listens for. OnPause releases the claim. Scans
 * start and stop through the control action with EXTRA_SCAN set to true or false. The scanner
 * counts as available when any broadcast receiver answers the claim action.
 */
using Android.Content;
using Android.OS;
using System;

namespace ObleMex.Rfid.AsciiProtocol.Platform {
	public class HoneywellBarcodeScanner : AndroidHostBarcodeScanner {

		static string ACTION_BARCODE_DATA = "com.cynenia.action.BARCODE_DATA";

		// Honeywell specific
		static string ACTION_CLAIM_SCANNER = "com.honeywell.aidc.action.ACTION_CLAIM_SCANNER";
		static string ACTION_RELEASE_SCANNER = "com.honeywell.aidc.action.ACTION_RELEASE_SCANNER";
		static string ACTION_CONTROL_SCANNER = "com.honeywell.aidc.action.ACTION_CONTROL_SCANNER";
		static string EXTRA_PROPERTIES = "com.honeywell.aidc.extra.EXTRA_PROPERTIES";
		static string EXTRA_SCAN = "com.honeywell.aidc.extra.EXTRA_SCAN";

		/// <summary>
		/// The filter matches on action alone.
		/// </summary>
		public HoneywellBarcodeScanner() : base(new IntentFilter(ACTION_BARCODE_DATA)) {}

		#region Scan Actions
		/// <summary>
		/// Returns false and sends nothing when the base refuses to start a scan.
		/// </summary>
		public override bool InitiateScan() {
			if(base.InitiateScan()) {
				Intent intent = new Intent(ACTION_CONTROL_SCANNER)
					.SetPackage("com.intermec.datacollectionservice")
					.PutExtra(EXTRA_SCAN, true);

				receiver.Context.SendBroadcast(intent);
				return true;
			}
			return false;
		}

		/// <summary>
		/// Returns false and sends nothing when the base refuses to cancel.
		/// </summary>
		public override bool CancelScan() {
			if(base.CancelScan()) {
				Intent intent = new Intent(ACTION_CONTROL_SCANNER)
					.SetPackage("com.intermec.datacollectionservice")
					.PutExtra(EXTRA_SCAN, false);

				receiver.Context.SendBroadcast(intent);
				return true;
			}
			return false;
		}
		#endregion

		public override void OnResume(Context context) {
			// Runs the base first, so availability is known and the receiver is registered before
			// the claim asks for result broadcasts.
			base.OnResume(context);
			if(IsAvailable) {
				ClaimScanner();
			}
		}

		public override void OnPause() {
			// The receiver is unregistered first, then the claim is released if the scanner is
			// available.
			base.OnPause();
			if(IsAvailable) {
				ReleaseScanner();
			}
		}

		public static bool IsHoneywellBarcodeScannerAvailable(Context context) {
			return CanClaimScanner(context);
		}

		/// <summary>
		/// Honeywell CT6 does support the intent with DataCollection service. i.e. Test passed
		/// </summary>
		protected override bool TestAvailable(Context context) {
			return IsHoneywellBarcodeScannerAvailable(context);
		}

		public static bool CanClaimScanner(Context context) {
			// Queries for receivers of the claim action; one or more found gives true.
			var availableService = context.PackageManager.QueryBroadcastReceivers(new Intent(ACTION_CLAIM_SCANNER), 0);
			return availableService.Count > 0;
		}
		private void ClaimScanner() {
			Bundle properties = new Bundle();
			// These properties ask the service to deliver results as broadcasts carrying
			// ACTION_BARCODE_DATA.
			properties.PutBoolean("DPR_DATA_INTENT", true);
			properties.PutString("DPR_DATA_INTENT_ACTION", ACTION_BARCODE_DATA);

			Intent claim_scanner = new Intent(ACTION_CLAIM_SCANNER)
					.SetPackage("com.intermec.datacollectionservice")
					.PutExtra(EXTRA_PROPERTIES, properties);
			receiver.Context.SendBroadcast(claim_scanner);
		}
		private void ReleaseScanner() {
			Intent release_scanner = new Intent(ACTION_RELEASE_SCANNER).SetPackage("com.intermec.datacollectionservice");
			receiver.Context.SendBroadcast(release_scanner);
		}

		protected override void OnBroadcastReceived(Context context, Intent intent) {
			if(ACTION_BARCODE_DATA.Equals(intent.Action)) {
				// The barcode text comes from the "data" extra and is passed on with the local
				// receive time.
				string data = intent.GetStringExtra("data");
				string timestamp = intent.GetStringExtra("timestamp");

				FireBarcodeScanned(data, DateTime.Now);
			}
		}
	}
}
