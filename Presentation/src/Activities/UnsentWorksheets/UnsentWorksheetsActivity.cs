/*
 * Places the worksheets fragment in the container from InventoryActivity once the base layout is
 * set.
 */
using Android.App;
using Android.OS;
using Presentation.Activities.Base;

namespace Presentation.Activities.UnsentWorksheets
{
    /// <summary>
    /// Hosts the unsent worksheets list; the intent's extras become the fragment's arguments.
    /// </summary>
    [Activity(Label = "UnsentWorksheets")]
    public class UnsentWorksheetsActivity : InventoryActivity
    {
        protected override void OnCreate(Bundle bundle)
        {
            base.OnCreate(bundle);
            // This runs only on a fresh start; after recreation the fragment manager restores the
            // existing fragment, and adding it again would place a second one.
            if (bundle == null)
            {
                var fragment = UnsentWorksheetsFragment.NewInstance();
                fragment.Arguments = Intent.Extras ?? new Bundle();
                SupportFragmentManager.BeginTransaction().Replace(ContentId, fragment).Commit();
            }
        }
    }
}
