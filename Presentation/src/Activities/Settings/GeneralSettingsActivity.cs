/*
 * Hosts the general settings screen in a single fragment and sends both the action bar Up button
 * and the system back key through that fragment's own back handling. The activity closes itself
 * only when no settings fragment is found under its tag.
 */
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.OS;
using Android.Views;
using AndroidX.Fragment.App;
using Presentation.Activities.Base;

namespace Presentation.Activities.Settings
{
    [Activity(
        ConfigurationChanges = ConfigChanges.Orientation | ConfigChanges.ScreenSize)]
    public class GeneralSettingsActivity : InventoryActivity
    {
        /// <summary>
        /// The fragment is added under this tag in OnCreate and looked up by it in OnBackPressed,
        /// so both places must use the same value.
        /// </summary>
        const string SettingsFragmentTag = "SettingsFragmentTag";

        protected override void OnCreate(Bundle bundle)
        {
            base.OnCreate(bundle);

            SupportActionBar.SetDisplayHomeAsUpEnabled(true);

            // A null bundle means a first start; after recreation the fragment manager restores
            // the fragment itself, so adding another here would stack a duplicate.
            if (bundle == null)
            {

                GeneralSettingsFragment fragment = new GeneralSettingsFragment();
                fragment.Arguments = this.Intent.Extras;

                AndroidX.Fragment.App.FragmentTransaction transaction = SupportFragmentManager.BeginTransaction();
                transaction.Replace(ContentId, fragment, SettingsFragmentTag);
                transaction.Commit();
            }
        }

        public override bool OnOptionsItemSelected(IMenuItem item)
        {
            if (item.ItemId == global::Android.Resource.Id.Home)
            {
                OnBackPressed();
                return true;
            }

            return base.OnOptionsItemSelected(item);
        }

        public override void OnBackPressed()
        {
            var fragment = SupportFragmentManager.FindFragmentByTag(SettingsFragmentTag);
            if (fragment is GeneralSettingsFragment)
            {
                (fragment as GeneralSettingsFragment).GoBack();
            }
            else
            {
                Finish();
            }
        }
    }
}
