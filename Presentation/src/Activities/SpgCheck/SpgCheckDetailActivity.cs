/*
 * Hosts the order check detail fragment and passes on the Caption and Barcode extras set by the
 * launching screen, with the menu icon shown as Up. Pressing Up returns to an existing menu
 * activity and closes any screens stacked above it.
 */
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.OS;
using Android.Views;
using Presentation.Activities.Base;

namespace Presentation.Activities.SpgCheck
{
    [Activity(Label = "SpgCheckDetail", ConfigurationChanges = ConfigChanges.Orientation | ConfigChanges.ScreenSize)]
    public class SpgCheckDetailActivity : InventoryActivity
    {
        protected override void OnCreate(Bundle bundle)
        {
            base.OnCreate(bundle);

            SupportActionBar.SetDisplayHomeAsUpEnabled(true);
            SupportActionBar.SetHomeAsUpIndicator(Resource.Drawable.menu_ic);

            // The fragment is added without a tag and only on first creation, since after
            // recreation the fragment manager restores it.
            if (bundle == null)
            {
                SpgCheckDetailFragment fragment = SpgCheckDetailFragment.NewInstance();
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
                // ClearTop and SingleTop together reuse the menu instance rather than starting
                // another one.
                intent.AddFlags(ActivityFlags.ClearTop);
                intent.AddFlags(ActivityFlags.SingleTop);
                StartActivity(intent);
                return true;
            }

            return base.OnOptionsItemSelected(item);
        }
    }
}
