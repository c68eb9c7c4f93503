/*
 * Hosts the document selection screen. It shows the back arrow, places a SelectDocumentFragment
 * that takes this activity's intent extras as its arguments, and sends the Up button to the main
 * menu.
 */
using Android.OS;
using Android.Views;
using Presentation.Activities.Base;
using Android.App;
using Android.Content;
using Presentation.Activities.Menu;
using Android.Runtime;
using Android.Content.PM;
using AndroidX.Fragment.App;

namespace Presentation.Activities.SelectDocument
{
    [Activity(Label = "SelectDocument", ConfigurationChanges = ConfigChanges.Orientation | ConfigChanges.ScreenSize)]
    public class SelectDocumentActivity : InventoryActivity
    {
        protected override void OnCreate(Bundle bundle)
        {
            base.OnCreate(bundle);

            SupportActionBar.SetDisplayHomeAsUpEnabled(true);
            SupportActionBar.SetHomeAsUpIndicator(Resource.Drawable.abc_ic_ab_back_material);

            // Skipped when rebuilding from saved state, since the fragment manager then restores
            // the fragment it already holds.
            if (bundle == null)
            {
                var selectDocumentFragment = SelectDocumentFragment.NewInstance();
                selectDocumentFragment.Arguments = Intent.Extras;

                SupportFragmentManager.BeginTransaction()
                    .Replace(base.ContentId, selectDocumentFragment)
                    .Commit();
            }
        }

        public override bool OnOptionsItemSelected(IMenuItem item)
        {
            // Both flags make Up reuse an existing MenuActivity and clear the screens above it,
            // rather than pushing a new one.
            if (item.ItemId == Android.Resource.Id.Home)
            {
                var intent = new Intent();
                intent.SetClass(this, typeof(MenuActivity));
                intent.AddFlags(ActivityFlags.ClearTop);
                intent.AddFlags(ActivityFlags.SingleTop);
                StartActivity(intent);
                return true;
            }
            return base.OnOptionsItemSelected(item);
        }
    }
}
