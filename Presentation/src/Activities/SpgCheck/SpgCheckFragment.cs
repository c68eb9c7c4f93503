/*
 * Entry screen for an order check: a barcode typed into the search field or read by the camera
 * opens the detail screen with that code as both its Caption and Barcode extras. The view itself
 * only tints its scan and search icons and wires up listeners, and it loads no data.
 */
using Android.App;
using Android.Content;
using Android.Webkit;
using Android.OS;
using Android.Views;
using Android.Widget;
using Android.Graphics.Drawables;
using ZXing;
using AndroidX.AppCompat.Widget;
using AndroidX.Core.Content;
using AndroidX.Core.Graphics.Drawable;
using Presentation.Activities.Base;
using Presentation.Dialogs;
using Presentation.Models;
using Presentation.Utils;
using Presentation.Utils.Utils;


namespace Presentation.Activities.SpgCheck
{
    public class SpgCheckFragment : InventoryFragment, AndroidX.AppCompat.Widget.SearchView.IOnQueryTextListener, View.IOnClickListener
    {
        private AndroidX.AppCompat.Widget.SearchView searchView;

        public static SpgCheckFragment NewInstance()
        {
            return new SpgCheckFragment();
        }

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            if (!AppData.UseDebugSettings(Activity))
            {
                // Outside debug mode the title comes from the Caption extra passed by the hosting
                // activity.
                Activity.Title = Arguments.GetString("Caption", string.Empty);
            }

            View view = Utils.Utils.ViewUtils.Inflate(inflater, Resource.Layout.fragment_spgcheck, null, attachToRoot: true);
            
            searchView = view.FindViewById<AndroidX.AppCompat.Widget.SearchView>(Resource.Id.searchView);
            searchView.SetIconifiedByDefault(false);
            searchView.SetOnQueryTextListener(this);

            ImageView scanButton = view.FindViewById<ImageView>(Resource.Id.scan_button); //scan button
            // Each icon is wrapped so the search colour can be applied as a tint, then unwrapped
            // once tinted.
            Drawable scanIcon = DrawableCompat.Wrap(scanButton.Drawable);
            DrawableCompat.SetTint(scanIcon, new Android.Graphics.Color(ContextCompat.GetColor(Activity, Resource.Color.colorSearch)));
            DrawableCompat.Unwrap(scanIcon);

            Drawable searchIcon = DrawableCompat.Wrap(view.FindViewById<ImageView>(Resource.Id.imageView).Drawable);
            DrawableCompat.SetTint(searchIcon, new Android.Graphics.Color(ContextCompat.GetColor(Activity, Resource.Color.colorSearch)));
            DrawableCompat.Unwrap(searchIcon);

            scanButton.SetOnClickListener(this);

            return view;
        }

        public bool OnQueryTextChange(string newText)
        {
            // Returning false leaves typing to the SearchView's default handling; nothing happens
            // until submit.
            return false;
        }

        public bool OnQueryTextSubmit(string query)
        {
            // The field is cleared without resubmitting, so the screen is empty when the user
            // comes back from the detail screen.
            searchView.SetQuery(string.Empty, false);
            Intent intent = new Intent();
            intent.SetClass(Activity, typeof(SpgCheckDetailActivity));
            intent.PutExtra("Caption", query);
            intent.PutExtra("Barcode", query);
            StartActivity(intent);

            // Returning true marks the submit as handled, so the SearchView takes no default
            // action.
            return true;
        }

        public async void OnClick(View v)
        {
            // The scan button is the only view that registers this listener, so the view id is not
            // checked.
            var options = new ZXing.Mobile.MobileBarcodeScanningOptions();
            options.PossibleFormats = CameraBarcodeScannerUtils.GetSupportedBarcodeFormats();
            ZXing.Mobile.MobileBarcodeScanner.Initialize(Activity.Application);
            var scanner = new ZXing.Mobile.MobileBarcodeScanner();

            var scanResult = await scanner.Scan(options);
            // A null result or empty text opens nothing; otherwise the code is passed on the same
            // way as a typed query.
            if(scanResult != null && !string.IsNullOrEmpty(scanResult.Text))
            {
                Intent intent = new Intent();
                intent.SetClass(Activity, typeof(SpgCheckDetailActivity));
                intent.PutExtra("Caption", scanResult.Text);
                intent.PutExtra("Barcode", scanResult.Text);
                StartActivity(intent);                
            }
        }
    }
}
