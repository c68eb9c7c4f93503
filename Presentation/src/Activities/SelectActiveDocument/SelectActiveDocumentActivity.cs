/*
 * Hosts the screen listing active documents. It shows the back arrow and places a
 * SelectActiveDocumentFragment that reads its settings from this activity's intent extras. The Up
 * button leads back to the main menu.
 */
using Android.OS;
using Android.Views;
using Presentation.Activities.Base;
using Android.App;
using LSRetail.Omni.Domain.DataModel.Inventory.Documents;
using Android.Content;
using Presentation.Activities.Menu;
using Android.Runtime;
using Android.Content.PM;
using AndroidX.Fragment.App;

namespace Presentation.Activities.SelectActiveDocument
{
    [Activity(Label = "SelectActiveDocument", ConfigurationChanges = ConfigChanges.Orientation | ConfigChanges.ScreenSize)]
    public class SelectActiveDocumentActivity : InventoryActivity
    {
        protected override void OnCreate(Bundle bundle)
        {
            base.OnCreate(bundle);

            SupportActionBar.SetDisplayHomeAsUpEnabled(true);
            SupportActionBar.SetHomeAsUpIndicator(Resource.Drawable.abc_ic_ab_back_material);

            // The fragment is added only on first creation. When the activity is rebuilt from
            // saved state, the fragment manager restores the fragment it already holds, and adding
            // another would stack a duplicate.
            if (bundle == null)
            {
                var selectActiveDocumentFragment = SelectActiveDocumentFragment.NewInstance();
                selectActiveDocumentFragment.Arguments = Intent.Extras;

                SupportFragmentManager.BeginTransaction()
                    .Replace(base.ContentId, selectActiveDocumentFragment)
                    .Commit();
            }
        }

        public override bool OnOptionsItemSelected(IMenuItem item)
        {
            // Up reuses an existing MenuActivity: ClearTop closes the screens above it, and
            // SingleTop hands it the intent instead of creating a second copy.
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
