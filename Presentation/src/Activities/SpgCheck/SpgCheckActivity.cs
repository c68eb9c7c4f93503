/*
 * Hosts the fragment where an order barcode is entered or scanned, and hands the activity's intent
 * extras to it as arguments. The Up button is drawn with the menu icon and returns to the menu
 * activity instead of the previous screen.
 */
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.OS;
using Android.Views;
using Presentation.Activities.Base;

namespace Presentation.Activities.SpgCheck
{
    [Activity(Label = "SpgCheck", ConfigurationChanges = ConfigChanges.Orientation | ConfigChanges.ScreenSize)]
    class SpgCheckActivity : InventoryActivity
    {
        protected override void OnCreate(Bundle bundle)
        {
            base.OnCreate(bundle);

            SupportActionBar.SetDisplayHomeAsUpEnabled(true);
            SupportActionBar.SetHomeAsUpIndicator(Resource.Drawable.menu_ic);

            // The fragment is added only on first creation, because a restored state already holds
            // it.
            if (bundle == null)
            {
                SpgCheckFragment fragment = SpgCheckFragment.NewInstance();
                fragment.Arguments = Intent.Extras;

                var transaction = SupportFragmentManager.BeginTransaction();
                transaction.Replace(ContentId, fragment);
                transaction.Commit();
            }
        }

        public override bool OnOptionsItemSelected(IMenuItem item)
        {
            if (item.ItemId == global::Android.Resource.Id.Home)
            {
                var intent = new Intent();
                intent.SetClass(this, typeof(Menu.MenuActivity));
                // ClearTop with SingleTop closes every activity stacked above an existing menu
                // instance and reuses that instance rather than creating a new one.
                intent.AddFlags(ActivityFlags.ClearTop);
                intent.AddFlags(ActivityFlags.SingleTop);
                StartActivity(intent);
                return true;
            }

            return base.OnOptionsItemSelected(item);
        }
    }
}
