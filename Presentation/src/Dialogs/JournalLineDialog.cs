/*
 * Dialog for entering a journal line: a quantity, a unit of measure, and serial and lot numbers
 * when the item is tracked. One constructor starts from an item, optionally prefilled from a GS1
 * barcode. The other starts from an existing journal line, whose id and values it carries. Once
 * shown, OnShow routes the positive button to OnClick, focuses the quantity field and, when asked,
 * loads the item's sales info in the background. OnClick dispatches on the clicked view's id: the
 * unit field opens a chooser, the more button toggles the tracking fields, and any other view,
 * including the Enter and Done keys, goes to OkButtonClicked.
 */
using Android.Text;
using System;
using Android.Content;
using Android.Runtime;
using Android.Util;
using Android.Views;
using Android.Widget;
using LSOmni.DataAccess.SQLite;
using Presentation.Models;
using System.Collections.Generic;
using System.Linq;
using AndroidX.AppCompat.App;
using Google.Android.Material.BottomSheet;
using Google.Android.Material.TextField;
using Java.Lang;
using LSRetail.Omni.Domain.DataModel.Base.Base;
using LSRetail.Omni.Domain.DataModel.Base.Filters;
using LSRetail.Omni.Domain.DataModel.Inventory.Barcode;
using LSRetail.Omni.Domain.DataModel.Base.Retail;
using LSRetail.Omni.Domain.DataModel.Base.Setup;
using LSRetail.Omni.Domain.DataModel.Base.Utils;
using LSRetail.Omni.Domain.DataModel.Inventory.Items;
using LSRetail.Omni.Domain.DataModel.Inventory.Masks;
using LSRetail.Omni.Domain.DataModel.ReplenishmentWorksheets;
using Presentation.Adapters;
using Presentation.Utils;
using Exception = System.Exception;


namespace Presentation.Dialogs
{
    public partial class JournalLineDialog : Java.Lang.Object, IDialogInterfaceOnShowListener, View.IOnClickListener, TextView.IOnEditorActionListener, ITextWatcher, View.IOnKeyListener, IDialogInterfaceOnDismissListener
    {
        /// <summary>
        /// Context and lookupModel are used by UpdateUom and LoadExtraInfo; Show sets them before
        /// the dialog is shown.
        /// </summary>
        private Context context;
        private LookupModel lookupModel;

        /// <summary>
        /// Stays null for a new line; only the constructor that takes an existing journal line sets
        /// it.
        /// </summary>
        private string journalLineId;
        private InventoryItem item;
        /// <summary>
        /// The unit chosen for the line. Null means the item's current unit for the mask applies,
        /// both in UpdateUom and in the chooser's preselection.
        /// </summary>
        private UnitOfMeasure uom;
        private Mask mask;

        private readonly JournalLineMode journalLineMode;
        private string serialNumber;
        private string lotNumber;
        private DateTime? expirationDate;
        private readonly OnOkClicked onOkClicked;
        private AlertDialog dialog;
        /// <summary>
        /// When true, OnShow starts LoadExtraInfo.
        /// </summary>
        private bool loadSalesInfo;

        private TextView extraInfo;
        private TextInputLayout qtyInputLayout;
        private TextInputEditText qtyEditText;
        private TextView itemUom;
        private View extraInfoProgress;
        /// <summary>
        /// Defaults to 1 in both constructors.
        /// </summary>
        private readonly decimal defaultValue;
        /// <summary>
        /// Set by OnDismiss and read after the sales-info await, so a result that arrives after the
        /// dialog has closed is dropped.
        /// </summary>
        private bool isDismissed;
        private List<ItemInfo> itemDetails;
        private TextInputLayout itemSerialNumberTextInputLayout;
        private TextInputEditText itemSerialNumber;
        private TextInputLayout itemLotNumberTextInputLayout;
        private TextInputEditText itemLotNumber;

        private Button moreButton;
        /// <summary>
        /// Starts false, so the fields start collapsed; each click on the more button flips it.
        /// </summary>
        private bool moreButtonExpanded;

        public enum JournalLineMode
        {
            New = 0,
            Edit = 1
        }

        /// <summary>
        /// Callback for the confirmed line. Its optional parameters default to no unit, empty
        /// serial and lot, and no expiration date.
        /// </summary>
        public delegate void OnOkClicked(string journalLineId, InventoryItem item, decimal qty, UnitOfMeasure uom = null, string serialNumber = "", string lotNumber = "", DateTime? expirationDate = null );

        /// <summary>
        /// For a new line, serial, lot and expiration date come from the GS1 barcode when one is
        /// given and otherwise stay null. uom stays null, so the item's current unit applies.
        /// </summary>
        public JournalLineDialog(InventoryItem item, Mask mask, JournalLineMode journalLineMode, bool loadSalesInfo, OnOkClicked onOkClicked, decimal defaultValue = 1, Gs1BarcodeResult gs1BarcodeResult = null)
        {
            this.item = item;
            this.mask = mask;
            this.journalLineMode = journalLineMode;
            this.loadSalesInfo = loadSalesInfo;
            this.defaultValue = defaultValue;
            this.onOkClicked = onOkClicked;
            if (gs1BarcodeResult != null)
            {
                this.serialNumber = gs1BarcodeResult.SerialNumber;
                this.lotNumber = gs1BarcodeResult.LotNumber;
                this.expirationDate = gs1BarcodeResult.ExpirationDate;
            }
        }

        /// <summary>
        /// For editing, the line's id, item, unit, serial, lot and expiration date are taken, so OK
        /// reports against the same line id.
        /// </summary>
        public JournalLineDialog(JournalLine journalLine, Mask mask, JournalLineMode journalLineMode, bool loadSalesInfo, OnOkClicked onOkClicked, decimal defaultValue = 1)
        {
            this.journalLineId = journalLine.Id;
            this.item = journalLine.Item;
            this.uom = journalLine.UnitOfMeasure;
            this.mask = mask;
            this.journalLineMode = journalLineMode;
            this.loadSalesInfo = loadSalesInfo;
            this.defaultValue = defaultValue;
            this.onOkClicked = onOkClicked;
            this.serialNumber = journalLine.SerialNumber;
            this.lotNumber = journalLine.LotNumber;
            this.expirationDate = journalLine.ExpirationDate;
        }

        public bool IsDismissed()
        {
            return isDismissed;
        }

        /// <summary>
        /// Needs context and itemUom to be set. A chosen unit wins; without one, the item's current
        /// unit for this mask is shown.
        /// </summary>
        private void UpdateUom()
        {
            if (uom == null)
                itemUom.Text = string.Format(context.Resources.GetString(Resource.String.item_uom), item.GetCurrentUom(mask).DisplayString);
            else
                itemUom.Text = string.Format(context.Resources.GetString(Resource.String.item_uom), uom.DisplayString);
        }

        public void OnDismiss(IDialogInterface dialog)
        {
            this.isDismissed = true;
        }
  
        public void OnShow(IDialogInterface dialogInterface)
        {
            // The dialog's button is fetched once it is shown. Its id matches neither OnClick
            // case, so it goes to OkButtonClicked. Replacing the listener also stops the dialog
            // from closing itself on OK.
            dialog.GetButton(DialogInterface.ButtonPositive).SetOnClickListener(this);
            qtyEditText.RequestFocus();

            if (loadSalesInfo)
            {
                LoadExtraInfo();
            }
        }

        /// <summary>
        /// async void, started from OnShow without being awaited: it shows the progress view, then
        /// awaits the item's sales info for the terminal's store.
        /// </summary>
        private async void LoadExtraInfo()
        {
            this.extraInfoProgress.Visibility = ViewStates.Visible;
            this.itemDetails = await lookupModel.ItemSalesInfo(item.Id, AppData.Terminal.Store.Id);

            // The dialog may close during the await; its views, the progress view included, are
            // then left untouched.
            if (isDismissed)
                return;
            
            extraInfoProgress.Visibility = ViewStates.Gone;
            string name = string.Empty;
            // A null result shows the lookup-failed message in the error color; an empty list
            // leaves the text empty.
            if (itemDetails == null)
            {
                name = context.GetString(Resource.String.could_not_lookup_iteminfo);
                extraInfo.SetTextColor(new Android.Graphics.Color(context.GetColor(Resource.Color.errorText)));
            }
            else
            {
                foreach (var iteminfo in itemDetails)
                {
                    // Each entry becomes "Name: Value" on its own line. For entries A/1 and B/2
                    // the text is "A: 1\nB: 2\n" before trimming.
                    name = name + iteminfo.Name + ": " + iteminfo.Value + System.Environment.NewLine;
                }
            }
            // TrimEnd strips the trailing newline characters, so no empty line follows the last
            // entry.
            extraInfo.Text = name.TrimEnd(System.Environment.NewLine.ToCharArray());
            extraInfo.Visibility = ViewStates.Visible;
        }

        public bool OnKey(View v, [GeneratedEnum] Keycode keyCode, KeyEvent e)
        {
            // Only key-up of Enter or numpad Enter is handled and consumed. Key-down and any other
            // key return false and go on to the view.
            if (e.Action == KeyEventActions.Up)
            {
                if (keyCode == Keycode.Enter || keyCode == Keycode.NumpadEnter)
                {
                    // v is the view the listener sits on. Unless its id is the unit field or the
                    // more button, OnClick treats this as OK.
                    OnClick(v);
                    return true;
                }
            }
            return false;
        }

        public bool OnEditorAction(TextView v, [GeneratedEnum] Android.Views.InputMethods.ImeAction actionId, Android.Views.KeyEvent e)
        {
            // Done acts like OK through OnClick. Returning false still lets the editor run its own
            // Done handling.
            if (actionId == Android.Views.InputMethods.ImeAction.Done)
            {
                OnClick(v);
            }
            return false;
        }

        /// <summary>
        /// Confirms with whatever the dialog currently holds, through the same path as OK.
        /// </summary>
        public void SelectCurrentOrDefaultValue()
        {
            OkButtonClicked();
        }

        public void OnClick(View v)
        {
            switch (v.Id)
            {
                // Opens a single-choice list of the item's units; the pick is applied only when OK
                // is pressed.
                case Resource.Id.itemUoms:
                    AlertDialog.Builder choseUomDialog = new AlertDialog.Builder(context);
                    choseUomDialog.SetTitle(context.Resources.GetString(Resource.String.chose_uom));

                    var uoms = item.ItemUOMs;

                    // The unit shown (the one chosen, else the item's current one) is preselected.
                    // It yields -1 when that unit is not in ItemUOMs; OK then keeps the unit.
                    int selectedIndex = uoms.FindIndex(x => x.Id == (uom ?? item.GetCurrentUom(mask)).Id);

                    choseUomDialog.SetSingleChoiceItems(uoms.Select(x => x.DisplayString).ToArray(), selectedIndex, (object sender, DialogClickEventArgs args) =>
                    {
                        // Tracks the tapped row, so the OK handler below reads the latest pick.
                        selectedIndex = args.Which;
                    });

                    choseUomDialog.SetPositiveButton(context.Resources.GetString(Resource.String.OK), (object sender, DialogClickEventArgs args) =>
                    {
                        if (selectedIndex >= 0)
                        {
                            // The chosen unit replaces uom and the label is redrawn. Cancel leaves
                            // both unchanged.
                            uom = uoms[selectedIndex];
                            UpdateUom();
                        }
                    });

                    choseUomDialog.SetNegativeButton(context.Resources.GetString(Resource.String.cancel), (object sender, DialogClickEventArgs args) =>
                    {
                    });

                    choseUomDialog.Show();
                    break;

                case Resource.Id.buttonMore:

                    // Collapsing hides each tracking field unless the mask needs tracking and the
                    // item's known tracking code requires that field. For example, a
                    // serial-tracked item on a purchasing mask keeps its serial field visible.
                    if (moreButtonExpanded)
                    {
                        if (!MaskRequiresItemTracking() || item.ItemTrackingCode is null || item.ItemTrackingCode is UnknownItemTrackingCode || !item.ItemTrackingCode.SerialNumberSpecificTracking)
                        {
                            this.itemSerialNumberTextInputLayout.Visibility = ViewStates.Gone;
                            this.itemSerialNumber.Visibility = ViewStates.Gone;
                        }

                        if (!MaskRequiresItemTracking() || item.ItemTrackingCode is null || item.ItemTrackingCode is UnknownItemTrackingCode || !item.ItemTrackingCode.LotSpecificTracking)
                        {
                            this.itemLotNumberTextInputLayout.Visibility = ViewStates.Gone;
                            this.itemLotNumber.Visibility = ViewStates.Gone;
                        }
                    }
                    else
                    {
                        // Expanding shows both the serial and the lot fields, whether they are
                        // required or not.
                        this.itemSerialNumberTextInputLayout.Visibility = ViewStates.Visible;
                        this.itemSerialNumber.Visibility = ViewStates.Visible;

                        this.itemLotNumberTextInputLayout.Visibility = ViewStates.Visible;
                        this.itemLotNumber.Visibility = ViewStates.Visible;
                    }

                    // The flag flips after the fields change, and the button label then follows
                    // the new state.
                    moreButtonExpanded = !moreButtonExpanded;
                    UpdateShowMoreButton();

                    break;

                default:
                    OkButtonClicked();
                    break;
            }
        }

        private void UpdateShowMoreButton()
        {
            // The label names the next action: hide while expanded, show while collapsed.
            if (moreButtonExpanded)
            {
                moreButton.Text = moreButton.Context.GetString(Resource.String.hide_more);
            }
            else
            {
                moreButton.Text = moreButton.Context.GetString(Resource.String.show_more);
            }
        }
        private bool MaskRequiresItemTracking()
        {
            // Only purchasing and transfer masks need item tracking; any other mask type returns
            // false.
            if (this.mask.Type == MaskType.Purchasing || this.mask.Type == MaskType.Transfer)
            {
                return true;
            }

            return false;
        }

        public bool ValidateData()
        {
            // The checks apply only when the mask needs tracking and the item has a known tracking
            // code; otherwise any input is valid.
            if (MaskRequiresItemTracking() && item.ItemTrackingCode != null && !(item.ItemTrackingCode is UnknownItemTrackingCode))
            {
                // Lot is checked before serial, so each call flags only the first missing field,
                // by turning its helper text to the error color.
                if (item.ItemTrackingCode.LotSpecificTracking && string.IsNullOrEmpty(itemLotNumber.Text))
                {
                    itemLotNumberTextInputLayout.SetHelperTextColor(itemLotNumberTextInputLayout.Context.GetColorStateList(Resource.Color.errorText));
                    return false;
                }

                if (item.ItemTrackingCode.SerialNumberSpecificTracking && string.IsNullOrEmpty(itemSerialNumber.Text))
                {
                    itemSerialNumberTextInputLayout.SetHelperTextColor(itemLotNumberTextInputLayout.Context.GetColorStateList(Resource.Color.errorText));
                    return false;
                }
            }

            return true;
        }

        public void AfterTextChanged(IEditable s)
        {
            // Text ending in a newline is cleared, and nothing else is checked.
            if (qtyEditText.Text.EndsWith("\n"))
            {
                qtyEditText.Text = string.Empty;
                return;
            }

            // Over 10 characters clears the field, and a parsed value above 1000000 clears it as
            // well, while 1000000 itself stays. Unlike the list adapters, nothing is reported from
            // here.
            if (qtyEditText.Text.Length > 10) // Bigint - 19.
            {
                qtyEditText.Text = string.Empty;
            }

            if(LSRetail.Omni.Domain.DataModel.Base.Utils.DecimalUtils.ParseDecimal(qtyEditText.Text) > 1000000) //Numeric 38.
            {
                qtyEditText.Text = string.Empty;
            }
        }

        public void BeforeTextChanged(ICharSequence s, int start, int count, int after)
        {
        }

        public void OnTextChanged(ICharSequence s, int start, int before, int count)
        {
        }
    }
}
