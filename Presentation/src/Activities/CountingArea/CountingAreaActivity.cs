using Android.App;
using Android.OS;
using Android.Widget;

namespace Presentation.Activities.CountingArea
{
    /// <summary>
    /// Opened for worksheets that count by area: staff scan or type the area first, then the worksheet's
    /// lines of that area are shown and counted like on the journal screen.
    /// </summary>
    [Activity(Label = "CountingArea")]
    public class CountingAreaActivity : Journal.JournalActivity
    {
        protected override void OnCreate(Bundle bundle)
        {
            areaId = null;
            base.OnCreate(bundle);
            FindViewById<TextView>(Resource.Id.listHeader).Text = GetString(Resource.String.app_area_prompt);
        }

        /// <summary>
        /// The first barcode names the area, and the worksheet is loaded for it; later ones are items.
        /// </summary>
        protected override void Scanned(string barcode)
        {
            if (areaId != null)
            {
                base.Scanned(barcode);
                return;
            }
            areaId = barcode;
            FindViewById<TextView>(Resource.Id.listHeader).Text = string.Format(GetString(Resource.String.app_area), areaId);
            LoadWorksheet();
        }
    }
}
