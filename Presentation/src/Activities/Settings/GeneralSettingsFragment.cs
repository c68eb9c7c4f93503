/*
 * Builds a settings screen of tabs on a ViewPager, where a nested adapter decides how many tabs
 * exist and creates each tab's fragment on first request. OnCreateView connects the adapter to the
 * pager, links the TabLayout to it so tab labels come from the adapter's titles, and styles the
 * tabs. The tab count depends on the current terminal's feature flags: three tabs when the
 * modern-inventory flag is on, otherwise only the first. GoBack lets the host pass a back press to
 * the first tab's fragment once it exists, and otherwise closes the activity.
 */
using Android.OS;
using LSRetail.Omni.Domain.DataModel.Base.Setup;
using Presentation.Activities.Base;
using System;
using Android.Views;
using AndroidX.Fragment.App;
using AndroidX.ViewPager.Widget;
using Android.Content;
using Presentation.Utils;
using Presentation.Utils.Utils;
using AndroidX.Core.Content;
using Google.Android.Material.Tabs;

namespace Presentation.Activities.Settings
{
    public class GeneralSettingsFragment : InventoryFragment
    {
        ViewPager viewpager;
        TabLayout tabLayout;
        private SettingsPagerAdapter adapter;

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            View layout = ViewUtils.Inflate(inflater, Resource.Layout.layout_settings_general, null, true);

            //ViewPager
            viewpager = layout.FindViewById<ViewPager>(Resource.Id.viewpager);
            // ChildFragmentManager is used because the tab fragments live inside this fragment.
            // The adapter keeps the context to resolve tab titles.
            adapter = new SettingsPagerAdapter(ChildFragmentManager, Context);
            viewpager.Adapter = adapter;

            tabLayout = layout.FindViewById<TabLayout>(Resource.Id.tabLayout);
            // This must run after the adapter is set, because it builds one tab per page from the
            // adapter's Count and titles.
            tabLayout.SetupWithViewPager(viewpager);

            tabLayout.SetBackgroundResource(Resource.Color.white);
            // The first color is for unselected tabs and the second is for the selected tab.
            tabLayout.SetTabTextColors(new Android.Graphics.Color(ContextCompat.GetColor(Activity, Resource.Color.black)),new Android.Graphics.Color(ContextCompat.GetColor(Activity, Resource.Color.colorPrimaryDark)));
            tabLayout.TabMode = TabLayout.ModeScrollable;
            tabLayout.TabGravity = TabLayout.GravityCenter;
            // View elevation exists only from API level 21, so older devices skip this step.
            if ((int)Build.VERSION.SdkInt >= 21)
            {
                // The action bar's shadow is moved onto the tab strip and the bar's own elevation
                // is set to zero, so the bar and tabs show as one surface with a single shadow
                // below the tabs.
                tabLayout.Elevation = (this.Activity as InventoryActivity).SupportActionBar.Elevation;
                (this.Activity as InventoryActivity).SupportActionBar.Elevation = 0;
            }


            return layout;
        }

        /// <summary>
        /// SettingsFragment is only set after the pager has asked for page 0, so before then a back
        /// press just finishes the activity.
        /// </summary>
        public void GoBack()
        {
            if(adapter.SettingsFragment != null)
            {
                adapter.SettingsFragment.GoBack();
                return;
            }
            Activity.Finish();
        }

        /// <summary>
        /// Stores each tab's fragment in a property the first time the pager asks for it. Later
        /// requests for the same position return that instance, and GoBack can reach the first tab
        /// through it.
        /// </summary>
        private class SettingsPagerAdapter : FragmentStatePagerAdapter
        {
            Context context;

            public SettingsFragment SettingsFragment { get; private set; }
            public LSCentralSettingFragment LSCentralSettingFragment { get; private set; }
            public SettingsExternalAccessoryFragment SettingsExternalAccessoryFragment { get; private set; }

            public override int Count
            {
                get
                {
                    // With no terminal loaded, only the first tab is shown. For example, a
                    // terminal with the flag returning true gives 3 pages, at positions 0, 1 and
                    // 2.
                    if(AppData.Terminal != null && AppData.Terminal.Features.GetFlagBool(FeatureFlagName.EnableModernInv, true))
                    {
                        return 3;
                    }
                    return 1;
                }
            }

            public override Fragment GetItem(int position)
            {
                switch (position)
                {
                    case 0:
                        {
                            if(SettingsFragment == null)
                            {
                                SettingsFragment = new SettingsFragment();
                            }

                            return SettingsFragment;
                        }
                    case 1:
                        {
                            if(LSCentralSettingFragment == null)
                            {
                                LSCentralSettingFragment = new LSCentralSettingFragment();
                            }

                            return LSCentralSettingFragment;
                        };
                    // Position 2, the last of the three pages, falls here.
                    default:
                        {
                            if(SettingsExternalAccessoryFragment == null)
                            {
                                SettingsExternalAccessoryFragment = new SettingsExternalAccessoryFragment();
                            }

                            return SettingsExternalAccessoryFragment;
                        }
                }
            }

            public override Java.Lang.ICharSequence GetPageTitleFormatted(int position)
            {
                switch (position)
                {
                    case 0:
                        return new Java.Lang.String(context.GetString(Resource.String.settings));
                    case 2:
                        return new Java.Lang.String(context.GetString(Resource.String.app_rfid_reader));
                    // Position 1 falls to this default branch and gets the post title, which
                    // matches the fragment GetItem returns for that position.
                    default:
                        return new Java.Lang.String(context.GetString(Resource.String.post));
                }
            }

            /// <summary>
            /// The runtime uses this constructor when it wraps an existing Java instance.
            /// </summary>
            public SettingsPagerAdapter(IntPtr javaReference, Android.Runtime.JniHandleOwnership transfer) : base(javaReference, transfer)
            {
            }

            public SettingsPagerAdapter(FragmentManager fm, Context context) : base(fm)
            {
                this.context = context;
            }

            public SettingsPagerAdapter(FragmentManager fm, int behavior) : base(fm, behavior)
            {
            }
        }
    }
}
