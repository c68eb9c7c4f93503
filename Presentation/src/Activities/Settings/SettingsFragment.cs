/*
 * Shows one checkbox bound to the UseDebugSettings preference. The box is filled from AppData when
 * the view is created, and each click writes it back as 1 or 0. AppData.UseDebugSettings reads the
 * flag as on only when the stored value is 1.
 */
using Android.OS;
using Android.Views;
using Android.Widget;
using Presentation.Activities.Base;
using Presentation.Utils;
using Presentation.Utils.Utils;

namespace Presentation.Activities.Settings
{
    /// <summary>
    /// The app's own settings: whether screens keep their debug titles.
    /// </summary>
    public class SettingsFragment : InventoryFragment, View.IOnClickListener
    {
        private CheckBox debugSettings;

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            View view = ViewUtils.Inflate(inflater, Resource.Layout.fragment_settings_app, container, false);
            debugSettings = view.FindViewById<CheckBox>(Resource.Id.debugSettingsCheckBox);
            // Reads the stored flag so the box shows what was last saved.
            debugSettings.Checked = AppData.UseDebugSettings(Activity);
            debugSettings.SetOnClickListener(this);
            return view;
        }

        public void OnClick(View v)
        {
            // Checked already holds the new state when the click arrives, so it is saved as it is.
            PreferenceUtils.SetInt(Activity, "UseDebugSettings", debugSettings.Checked ? 1 : 0);
        }

        public void GoBack()
        {
            Activity.Finish();
        }
    }
}
