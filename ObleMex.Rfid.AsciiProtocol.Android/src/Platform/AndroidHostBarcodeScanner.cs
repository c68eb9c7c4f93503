/*
 * Base class for handheld barcode scanners driven by broadcast intents. Each subclass supplies an
 * intent filter for result broadcasts, a TestAvailable check and an OnBroadcastReceived handler
 * that calls FireBarcodeScanned. DetectAvailable probes four scanner classes in a fixed order and
 * returns the first match, or null. OnResume tests availability until it first succeeds and
 * registers the receiver when the scanner is available; OnPause unregisters it. Subclasses send
 * their own control broadcasts through the receiver's Context.
 */
using Android.Content;
using System;
using ObleMex.Rfid.AsciiProtocol.Extensions;
using ObleMex.Rfid.AsciiProtocol.Platforms;

namespace ObleMex.Rfid.AsciiProtocol.Platform {
	public abstract class AndroidHostBarcodeScanner : BarcodeHandler, IAndroidHostBarcodeScanner, IDisposable {
		private bool disposed;
		private IntentFilter barcodeCaptureIntentFilter;
		/// <summary>
		/// Routes matching broadcasts to OnBroadcastReceived. Subclasses send their control intents
		/// through its Context.
		/// </summary>
		protected BroadcastReceiverRegisteredAction receiver;

		/// <summary>
		/// Handler for the broadcasts matching the barcode capture intent filter.
		/// - Its the job of the Intended Base Scanner to capture the scanned barcode and for it to fire the BarcodeScanned event.
		/// </summary>
		protected abstract void OnBroadcastReceived(Context context, Intent intent);

		/// <summary>
		/// Established that this specific scanner is what it is, and so determines if this base scanner is the one to handle all the intents.
		/// </summary>
		/// <param name="context"></param>
		/// <returns></returns>
		protected abstract bool TestAvailable(Context context);

		/// <summary>
		/// Constructs a reader that can be ready to receive barcodes
		/// </summary>
		/// <param name="barcodeCaptureIntentFilter">filter for the intents carrying scanned barcodes</param>
		protected AndroidHostBarcodeScanner(IntentFilter barcodeCaptureIntentFilter) {
			// A null filter is rejected at once, so registration later always has a filter to use.
			if(barcodeCaptureIntentFilter == null) {
				throw new ArgumentNullException(nameof(barcodeCaptureIntentFilter));
			}
			this.barcodeCaptureIntentFilter = barcodeCaptureIntentFilter;
			receiver = new BroadcastReceiverRegisteredAction(OnBroadcastReceived, false);
		}

		/// <summary>
		/// Returns true once the _this_ AndroidHostBarcodeScanner is the one being used to handle all intents.
		/// 
		/// Typical usage would be to register multiple scanners then when the first confirms that its working, the other are ignored.
		/// 
		/// To register the scanners just create new instances of them and add those instances to the BarcodeHandler that is of 
		/// interest in the current application.
		/// 
		/// As only the intended one will be able to receive scan requests, it will be the only one to fire a barcode scanned event.
		/// </summary>
		public bool IsAvailable { get; private set; }

		/// <summary>
		/// Returns an instance of the detected barcode scanner or null if there are none.
		/// It determines this in the following order:
		/// HoneywellBarcodeScanner
		/// MotorolaBarcodeScanner
		/// ZebraBarcodeScanner
		/// DatalogicBarcodeScanner
		/// 
		/// At present it only creates one of the detected ones, so should really return the specific scanner.
		/// 
		/// Also worth being aware of is that the barcode scanner classes all have static methods to determine their availability.
		/// </summary>
		/// <param name="context"></param>
		/// <returns></returns>
		public static IAndroidHostBarcodeScanner DetectAvailable(Context context) {
			// Order decides the result: a device that passes several checks gets the earliest
			// class in this sequence.
			if(HoneywellBarcodeScanner.IsHoneywellBarcodeScannerAvailable(context)) { 
				return new HoneywellBarcodeScanner();
			}
			if(MotorolaBarcodeScanner.IsMotorolaBarcodeScannerAvailable(context)) {
				return new MotorolaBarcodeScanner();
			}
			if(ZebraBarcodeScanner.IsZebraBarcodeScannerAvailable(context)) {
				return new ZebraBarcodeScanner();
			}
			if(DatalogicBarcodeScanner.IsDatalogicBarcodeScannerAvailable(context)) {
				return new DatalogicBarcodeScanner();
			}

			return null;
		}

		/// <summary>
		/// A true result is kept for good, while a false one is tested again on each resume. The
		/// receiver is registered only when the scanner is available.
		/// </summary>
		public virtual void OnResume(Context context) {
			if(!IsAvailable) {
				IsAvailable = TestAvailable(context);
			}
			if(IsAvailable) {
				receiver.Register(context, barcodeCaptureIntentFilter);
			}

		}

		/// <summary>
		/// Unregisters whether or not the receiver was registered in OnResume.
		/// </summary>
		public virtual void OnPause() {
			receiver.Unregister();
		}

		#region De-constructor and dispose methods
		public void Dispose() {
			Dispose(true);
			GC.SuppressFinalize(this);
		}

		/// <summary>
		/// Disposal pattern for classes that do not have a finalizer
		/// </summary>
		protected virtual void Dispose(bool disposing) {
			// The receiver is disposed once; further calls do nothing.
			if(!disposed) {
				if(disposing) {
					// Release managed resources
					receiver?.Dispose();
				}
				disposed = true;
			}
		}
		#endregion
	}
}
