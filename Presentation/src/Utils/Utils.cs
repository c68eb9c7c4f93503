/*
 * Small static helpers. Settings are kept in one private shared-preferences file named
 * "Presentation". A drawable is tinted through its compat wrapper, and a null drawable is ignored.
 * The camera scanner gets its fixed list of barcode formats from here, which BarcodeInput uses for
 * its scan options. Layouts are inflated without ever being attached to a root.
 */
using System.Collections.Generic;
using Android.Content;
using Android.Graphics.Drawables;
using Android.Views;
using AndroidX.Core.Graphics.Drawable;

namespace Presentation.Utils
{
    /// <summary>
    /// Reads and writes the app's settings in its shared preferences.
    /// </summary>
    public static class PreferenceUtils
    {
        private static ISharedPreferences Preferences(Context context)
        {
            // Every getter and setter opens the same file by name, so all of them share one store.
            return context.GetSharedPreferences("Presentation", FileCreationMode.Private);
        }

        public static string GetString(Context context, string key, string defaultValue)
        {
            return Preferences(context).GetString(key, defaultValue);
        }

        public static void SetString(Context context, string key, string value)
        {
            // Apply writes to disk in the background, but the in-memory value changes at once, so
            // a GetString right after sees the new value.
            Preferences(context).Edit().PutString(key, value).Apply();
        }

        public static int GetInt(Context context, string key, int defaultValue)
        {
            return Preferences(context).GetInt(key, defaultValue);
        }

        public static void SetInt(Context context, string key, int value)
        {
            Preferences(context).Edit().PutInt(key, value).Apply();
        }
    }

    public static class ImageUtils
    {
        public static void TintImage(Drawable drawable, Android.Graphics.Color color)
        {
            if (drawable == null)
            {
                return;
            }
            // The tint is applied to what Wrap returns.
            DrawableCompat.SetTint(DrawableCompat.Wrap(drawable), color);
        }
    }

    public static class CameraBarcodeScannerUtils
    {
        public static List<ZXing.BarcodeFormat> GetSupportedBarcodeFormats()
        {
            // A new list is built on each call; adding or removing a format here changes what the
            // camera scan in BarcodeInput recognises.
            return new List<ZXing.BarcodeFormat>
            {
                ZXing.BarcodeFormat.EAN_13, ZXing.BarcodeFormat.EAN_8, ZXing.BarcodeFormat.UPC_A, ZXing.BarcodeFormat.UPC_E,
                ZXing.BarcodeFormat.CODE_128, ZXing.BarcodeFormat.CODE_39, ZXing.BarcodeFormat.QR_CODE, ZXing.BarcodeFormat.DATA_MATRIX
            };
        }
    }
}

namespace Presentation.Utils.Utils
{
    public static class ViewUtils
    {
        /// <summary>
        /// Always returns the inflated view itself, never the root: the root only lends its layout
        /// parameters, and the adapters' RecyclerView attaches rows itself.
        /// </summary>
        public static View Inflate(LayoutInflater inflater, int resource, ViewGroup root, bool attachToRoot)
        {
            // The attachToRoot argument is ignored and false is always passed. With a null root,
            // as JournalLineDialog uses, the layout parameters declared on the layout's own root
            // element are dropped.
            return inflater.Inflate(resource, root, false);
        }
    }
}
