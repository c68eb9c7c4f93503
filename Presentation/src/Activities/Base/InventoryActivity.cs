using Android.OS;
using AndroidX.AppCompat.App;

namespace Presentation.Activities.Base
{
    /// <summary>
    /// Base screen of the app: a toolbar as action bar above one container that holds the screen's fragment.
    /// </summary>
    public class InventoryActivity : AppCompatActivity
    {
        public int ContentId => Resource.Id.inventoryContent;

        protected override void OnCreate(Bundle bundle)
        {
            base.OnCreate(bundle);
            SetContentView(Resource.Layout.activity_inventory);
            SetSupportActionBar(FindViewById<AndroidX.AppCompat.Widget.Toolbar>(Resource.Id.inventoryToolbar));
        }
    }

    public class InventoryFragment : AndroidX.Fragment.App.Fragment
    {
    }
}
