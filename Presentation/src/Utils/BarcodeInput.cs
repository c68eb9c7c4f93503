using System;
using Android.App;
using Android.Views;
using AndroidX.AppCompat.Widget;

namespace Presentation.Utils
{
    /// <summary>
    /// The scan bar of a list screen (layout_list), taking barcodes as the order check does: a hardware
    /// scanner's text ending in "\n" in the search box, a typed and submitted text, or the camera scan button.
    /// </summary>
    public class BarcodeInput : Java.Lang.Object, SearchView.IOnQueryTextListener, View.IOnClickListener
    {
        private readonly Activity activity;
        private readonly Action<string> scanned;

        /// <summary>
        /// Shows the screen's scan bar and puts the focus in its search box, where a scanner types.
        /// </summary>
        public BarcodeInput(Activity activity, Action<string> scanned)
        {
            this.activity = activity;
            this.scanned = scanned;
            activity.FindViewById(Resource.Id.listScanBar).Visibility = ViewStates.Visible;
            var searchView = activity.FindViewById<SearchView>(Resource.Id.searchView);
            searchView.SetIconifiedByDefault(false);
            searchView.SetOnQueryTextListener(this);
            searchView.RequestFocus();
            activity.FindViewById(Resource.Id.scan_btn).SetOnClickListener(this);
        }

        public bool OnQueryTextChange(string newText)
        {
            // On barcode scanned
            if (newText.EndsWith("\n"))
            {
                scanned(newText.TrimEnd('\n'));
                return true;
            }
            return false;
        }

        public bool OnQueryTextSubmit(string query)
        {
            scanned(query);
            return true;
        }

        public async void OnClick(View v)
        {
            var options = new ZXing.Mobile.MobileBarcodeScanningOptions();
            options.PossibleFormats = CameraBarcodeScannerUtils.GetSupportedBarcodeFormats();
            ZXing.Mobile.MobileBarcodeScanner.Initialize(activity.Application);
            var scanResult = await new ZXing.Mobile.MobileBarcodeScanner().Scan(options);
            // A cancelled scan gives nothing.
            if (scanResult != null && !string.IsNullOrEmpty(scanResult.Text))
            {
                scanned(scanResult.Text);
            }
        }
    }
}
