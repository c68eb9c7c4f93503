/*
 * Lists worksheets that still have journal lines and lets the user open, reset or send one, or
 * send them all. LoadMasks fetches all masks, keeps those with lines, and feeds both the masks
 * field and the adapter. It runs on each resume, after a successful reset or single send, and
 * after send-all. The overflow button loads the full mask into selectedMask before showing a
 * popup, and OnMenuItemClick acts on that field. Tapping a row opens either the counting area or
 * the journal screen, depending on the mask.
 */
using Android.Views;
using Android.Widget;
using Android.OS;
using Android.Content;
using Presentation.Utils;
using Presentation.Utils.Utils;
using Presentation.Models;
using Android.App;
using AndroidX.RecyclerView.Widget;
using Presentation.Adapters;
using Presentation.Activities.Menu;
using System.Collections.Generic;
using LSRetail.Omni.Domain.DataModel.Inventory.Masks;
using Presentation.Activities.Base;
using Android.Graphics;
using Presentation.Extensions;
using System.Linq;
using Presentation.Activities.Journal;
using Presentation.Activities.CountingArea;

namespace Presentation.Activities.UnsentWorksheets
{
    /// <summary>
    /// Popup menu choices arrive in OnMenuItemClick, and clicks on the send-all button arrive in
    /// OnClick, both on this fragment.
    /// </summary>
    public class UnsentWorksheetsFragment : InventoryFragment, PopupMenu.IOnMenuItemClickListener, View.IOnClickListener
    {
        private List<Mask> masks;
        /// <summary>
        /// Set by OverflowClicked to the freshly loaded mask, and cleared once a menu action takes
        /// it.
        /// </summary>
        private Mask selectedMask;
        private MaskModel maskModel;
        private MaskListAdapter adapter;
        
        private RecyclerView maskRecyclerView;


        public static UnsentWorksheetsFragment NewInstance()
        {
            return new UnsentWorksheetsFragment();
        }

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            maskModel = new MaskModel(Activity);

            var caption = Arguments.GetString("Caption", string.Empty);
            if (!AppData.UseDebugSettings(Activity))
            {
                Activity.Title = caption;
            }

            var view = ViewUtils.Inflate(inflater, Resource.Layout.unsentworksheets, null, true);

            maskRecyclerView = view.FindViewById<RecyclerView>(Resource.Id.maskRecyclerView);
            maskRecyclerView.SetLayoutManager(new LinearLayoutManager(Activity));
            maskRecyclerView.HasFixedSize = true;
            maskRecyclerView.AddItemDecoration(new DefaultItemDecoration(Activity));

            // Row taps go to ItemClicked. The overflow control passes its own view, which anchors
            // the popup.
            adapter = new MaskListAdapter(ItemClicked, OverflowClicked);
            maskRecyclerView.SetAdapter(adapter);

            var sendAllBtn = view.FindViewById<Button>(Resource.Id.sendAllBtn);
            sendAllBtn.SetOnClickListener(this);

            return view;
        }

        public override void OnResume()
        {
            base.OnResume();
            LoadMasks();
        }

        /// <summary>
        /// The popup is shown only after the mask has been fetched, so the menu handler reads the
        /// loaded copy rather than the list entry.
        /// </summary>
        private async void OverflowClicked(View view, Mask mask)
        {
            selectedMask = await maskModel.MaskGetById(mask.Id);
            var menu = new PopupMenu(Activity, view);
            menu.Inflate(Resource.Menu.menu_generic_reset_send);
            menu.SetOnMenuItemClickListener(this);
            menu.Show();
        }

        public bool OnMenuItemClick(IMenuItem item)
        {
            switch (item.ItemId)
            {
                case Resource.Id.resetMenuItem:
                    {
                        // The mask is copied to a local before the field is cleared, so the
                        // confirm handler, which runs later, still has it. The list reloads only
                        // if clearing succeeded.
                        var mask = selectedMask;
                        selectedMask = null;
                        var builder = new AlertDialog.Builder(Activity);
                        builder.SetMessage(Resource.String.clearworksheet);
                        builder.SetPositiveButton(Resource.String.dialog_ok, async (object sender, DialogClickEventArgs args) =>
                        {
                            var success = await maskModel.ClearWorksheet(mask);
                            if (success)
                            {
                                LoadMasks();
                            }
                        });
                        builder.SetNegativeButton(Resource.String.dialog_cancel, (object sender, DialogClickEventArgs args) =>
                        {
                            return;
                        });
                        builder.Show();
                        break;
                    }
                case Resource.Id.sendMenuItem:
                    {
                        // SendWorkSheet copies selectedMask before its first await, so clearing
                        // the field right after the call does not affect the send.
                        SendWorkSheet();
                        selectedMask = null;
                        return true;
                    }
            }

            return false;
        }

        private void ItemClicked(Mask mask)
        {
            var intent = new Intent();

            // Masks that use areas open CountingAreaActivity; others go straight to
            // JournalActivity. Both are keyed by MaskId.
            if (mask.UseArea)
            {
                intent.SetClass(Activity, typeof(CountingAreaActivity));
            }
            else
            {
                intent.SetClass(Activity, typeof(JournalActivity));
            }

            intent.PutExtra("MaskId", mask.Id);
            intent.PutExtra("Caption", mask.Description);

            StartActivity(intent);
        }

        private async void LoadMasks()
        {
            var masks = await maskModel.GetMasks();
            if (masks != null)
            {
                // Only masks whose journal holds at least one line count as unsent. A null result
                // leaves the current list and adapter unchanged.
                var unsentMasks = masks.Where(mask => mask.Journal.NumberOfJournalLines > 0).ToList();

                this.masks = unsentMasks;
                adapter.SetMasks(unsentMasks);
            }
        }

        private async void SendWorkSheet()
        {
            var mask = selectedMask;
            var success = await maskModel.SendWorksheet(mask, AppData.Terminal.Store.Id, AppData.Terminal.Id, AppData.Terminal.Staff.Id);
            if (success)
            {
                LoadMasks();
            }
        }

        public async void OnClick(View v)
        {
            switch (v.Id)
            {
                case Resource.Id.sendAllBtn:
                    {
                        // Sends the list last loaded by LoadMasks, along with the terminal's
                        // store, terminal and staff ids.
                        await maskModel.SendWorksheets(masks, AppData.Terminal.Store.Id, AppData.Terminal.Id, AppData.Terminal.Staff.Id, 1);
                        LoadMasks();
                        // SendWorksheets removes each sent worksheet from the list it is given, so
                        // the list is empty, and the screen closes, once all of them were sent.
                        if (masks.Count == 0)
                        {
                            Activity.Finish();
                        }
                        break;
                    }
            }
        }
    }
}
