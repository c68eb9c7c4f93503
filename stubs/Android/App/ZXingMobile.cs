// Stands in for ZXing.Net.Mobile's camera scanner: Scan() waits for what the host's `scan <barcode>` command reads.
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Android.Stubs;

namespace ZXing.Mobile
{
    public partial class MobileBarcodeScanningOptions
    {
        public List<BarcodeFormat> PossibleFormats { get; set; } = new List<BarcodeFormat>();
    }

    public partial class MobileBarcodeScanner
    {
        public static void Initialize(Android.App.Application app) { }

        /// <summary>Opens the camera until a barcode is read (the result) or the user goes back (null).</summary>
        public Task<Result> Scan(MobileBarcodeScanningOptions options)
        {
            var device = Device.Current;
            var scan = new TaskCompletionSource<string>(TaskCreationOptions.RunContinuationsAsynchronously);
            if (device.QueuedScans.Count > 0)
                scan.SetResult(device.QueuedScans.Dequeue());
            else
                device.PendingCameraScan = scan;
            return Read(scan.Task, options);
        }

        static async Task<Result> Read(Task<string> scan, MobileBarcodeScanningOptions options)
        {
            string text = await scan.ConfigureAwait(false);
            if (text == null)
                return null;
            var format = text.All(char.IsDigit) && text.Length == 13 ? BarcodeFormat.EAN_13
                : text.All(char.IsDigit) && text.Length == 8 ? BarcodeFormat.EAN_8
                : text.All(char.IsDigit) && text.Length == 12 ? BarcodeFormat.UPC_A
                : BarcodeFormat.CODE_128;
            return new Result(text, null, null, format);
        }
    }
}
