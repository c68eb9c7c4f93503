/*
 * Hosts the settings screen. On first creation it puts a SettingsFragment into the content area
 * under a fixed tag and passes the launching intent's extras as its arguments. Both the hardware
 * back button and the action bar's up arrow go through OnBackPressed. That method hands control to
 * the fragment's GoBack when the fragment is found, and otherwise finishes the activity.
 */
using Android.App;
using Android.Content.PM;
using Android.OS;
using AndroidX.Fragment.App;
using Presentation.Activities.Base;
using Android.Views;
using System;
using Presentation.Activities.DataEntry;
using LSRetail.Omni.Domain.DataModel.Base.User;
using LSRetail.Omni.Domain.DataModel.Base.Replication;
using Presentation.Helpers.Replication;
using Presentation.Activities.Replication;
using Presentation.Activities.Counting;
using Presentation.Utils;
using Presentation.Activities.Maintenance;
using AndroidX.AppCompat.App;
using Presentation.Utils.Utils;
using Android;
using Android.Widget;
using LSRetail.Omni.Domain.DataModel.Base.User.Permissions;
using Presentation.Activities.Adjustments;
using LSRetail.Omni.Domain.DataModel.Base;

namespace Presentation.Activities.Settings
{
    /// <summary>
    /// Orientation and screen size changes are handled without recreating the activity, so the
    /// fragment stays in place on rotation.
    /// </summary>
    [Activity(ConfigurationChanges = ConfigChanges.Orientation | ConfigChanges.ScreenSize)]
    public class SettingsActivity : InventoryActivity
    {
        const string SettingsFragmentTag = "SettingsFragmentTag";

        protected override void OnCreate(Bundle bundle)
        {
            base.OnCreate(bundle);

            SupportActionBar.SetDisplayHomeAsUpEnabled(true);

            // After a recreation, the fragment manager restores the fragment itself. Adding it
            // again here would stack a second copy.
            if (bundle == null)
            {
                FragmentTransaction transaction = SupportFragmentManager.BeginTransaction();
                transaction.Replace(ContentId, new SettingsFragment { Arguments = Intent.Extras }, SettingsFragmentTag);
                transaction.Commit();
            }
        }

        public override bool OnOptionsItemSelected(IMenuItem item)
        {
            if (item.ItemId == Android.Resource.Id.Home)
            {
                // Sends the up arrow through the same back handling as the hardware button.
                OnBackPressed();
                return true;
            }
            return base.OnOptionsItemSelected(item);
        }

        public override void OnBackPressed()
        {
            // The tag must match the one used in OnCreate, or the lookup finds nothing and the
            // activity just finishes.
            var fragment = SupportFragmentManager.FindFragmentByTag(SettingsFragmentTag);
            if (fragment is SettingsFragment)
            {
                (fragment as SettingsFragment).GoBack();
                return;
            }

            Finish();
        }

    }
}
