/*
 * Shows an AlertDialog where the user enters a quantity, and for some items a lot number, for one
 * item of an ASN document, then passes the result to an OnOkClicked callback. The first
 * constructor serves a new line and can be prefilled from a GS1 barcode result; the second reads
 * its values from an existing document line. Show must be called first, because it inflates the
 * layout and stores the views that every later handler uses. The OK button, Enter on a key-up, the
 * IME Done action and SelectCurrentOrDefaultValue all lead through OnClick to OnOkPressed, which
 * validates, parses, calls back and dismisses. AfterTextChanged clears the quantity field when the
 * input is too long, too large or ends in a newline.
 */
using System;
using Android.App;
using Android.Content;
using Android.Runtime;
using Android.Text;
using Android.Views;
using Android.Views.InputMethods;
using Android.Widget;
using Google.Android.Material.Chip;
using Google.Android.Material.TextField;
using LSRetail.Omni.Domain.DataModel.Base.Utils;
using LSRetail.Omni.Domain.DataModel.Inventory.AsnDocuments;
using LSRetail.Omni.Domain.DataModel.Inventory.Barcode;
using LSRetail.Omni.Domain.DataModel.Inventory.Documents;
using LSRetail.Omni.Domain.DataModel.Inventory.Items;
using Presentation.Utils.Utils;
using AlertDialog = AndroidX.AppCompat.App.AlertDialog;

namespace Presentation.Dialogs
{
    public class AsnDocumentLineDialog : Java.Lang.Object, IDialogInterfaceOnShowListener, View.IOnClickListener, TextView.IOnEditorActionListener, ITextWatcher, View.IOnKeyListener, IDialogInterfaceOnDismissListener
    {
        /// <summary>
        /// Set in Show and used later by OnOkPressed to build the invalid-input message dialog.
        /// </summary>
        private Context context;
        /// <summary>
        /// Null when the first constructor is used, so the callback then receives a null line id
        /// through documentLine?.Id.
        /// </summary>
        private readonly AsnDocumentLine documentLine;
        private readonly InventoryItem item;
        private readonly string boxNumber;
        public AsnDocument Document { get; }
        private readonly DocumentLineMode documentLineMode;
        private readonly bool addToList;
        private string serialNumber;
        private string lotNumber;
        /// <summary>
        /// Passed unchanged to the callback; it is only displayed, never edited in the dialog.
        /// </summary>
        private DateTime? expirationDate;
        private readonly OnOkClicked onOkClicked;
        private AlertDialog dialog;
        private TextInputLayout qtyInputLayout;
        private TextInputEditText qtyEditText;
        private TextInputLayout itemSerialNumberTextInputLayout;
        private TextInputEditText itemSerialNumber;
        private TextInputLayout itemLotNumberTextInputLayout;
        private TextInputEditText itemLotNumber;
        private Button moreButton;
        /// <summary>
        /// Tracks the toggle state of the more button; it starts false, so the button first reads
        /// as "show".
        /// </summary>
        private bool moreButtonExpanded;
        private decimal defaultValue = decimal.One;


        /// <summary>
        /// For a new line, the GS1 result, when given, prefills the serial number, lot number and
        /// expiration date; without it these stay null and the lot field starts empty.
        /// </summary>
        public AsnDocumentLineDialog(InventoryItem item, string boxNumber, AsnDocument document, DocumentLineMode documentLineMode, bool addToList, OnOkClicked onOkClicked, decimal defaultValue=decimal.One, Gs1BarcodeResult gs1BarcodeResult =null)
        {
            Document = document;
            this.item = item;
            this.boxNumber = boxNumber;
            this.addToList = addToList;
            this.documentLineMode = documentLineMode;
            this.onOkClicked = onOkClicked;
            this.defaultValue = defaultValue;
            if (gs1BarcodeResult != null)
            {
                this.serialNumber = gs1BarcodeResult.SerialNumber;
                this.lotNumber = gs1BarcodeResult.LotNumber;
                this.expirationDate = gs1BarcodeResult.ExpirationDate;
            }
        }

        /// <summary>
        /// For an existing line, addToList is never assigned and stays false, the box number and
        /// lot come from the line, and the serial number starts as an empty string.
        /// </summary>
        public AsnDocumentLineDialog(AsnDocumentLine documentLine, AsnDocument document, DocumentLineMode documentLineMode, OnOkClicked onOkClicked, decimal defaultValue =1)
        {
            this.documentLine = documentLine;
            this.item = documentLine.Item;
            this.boxNumber = documentLine.BoxNo;
            Document = document;
            this.documentLineMode = documentLineMode;
            this.onOkClicked = onOkClicked;
            this.defaultValue = defaultValue;
            this.serialNumber = string.Empty;
            this.lotNumber = documentLine.BatchLot;
            this.expirationDate = documentLine.ExpirationDate;
        }

        /// <summary>
        /// Set by OnDismiss and never reset, so IsDismissed stays true once the dialog has closed
        /// in any way, including Cancel.
        /// </summary>
        bool isDismissed;
        public bool IsDismissed()
        {
            return isDismissed;
        }
        
        public AlertDialog Show(Context context)
        {
            this.context = context;
            var builder = new AlertDialog.Builder(context);
            // The view is built before the dialog exists; the fields assigned below are what later
            // handlers depend on.
            var view = ViewUtils.Inflate(LayoutInflater.From(context), Resource.Layout.AsnDocumentLineLayout, null, true);
            

            var itemIdTextView = view.FindViewById<TextView>(Resource.Id.ItemIdTextView);
            var itemDescriptionTextView = view.FindViewById<TextView>(Resource.Id.ItemDescriptionTextView);
            var itemVariantTextView = view.FindViewById<TextView>(Resource.Id.ItemVariantTextView);
            var itemBarcodeTextView = view.FindViewById<TextView>(Resource.Id.ItemBarcodeTextView);
            var itemExpirationDateTextView = view.FindViewById<TextView>(Resource.Id.ItemExpirationDateTextView);
            var itemUomTextView = view.FindViewById<TextView>(Resource.Id.ItemUomTextView);
            this.qtyInputLayout = view.FindViewById<TextInputLayout>(Resource.Id.QtyTextInputLayout);
            this.itemSerialNumberTextInputLayout = view.FindViewById<TextInputLayout>(Resource.Id.ItemSerialNumberTextInputLayout);
            this.itemSerialNumber = view.FindViewById<TextInputEditText>(Resource.Id.ItemSerialNumber);
            this.itemLotNumber = view.FindViewById<TextInputEditText>(Resource.Id.ItemLotNumber);
            this.itemLotNumberTextInputLayout = view.FindViewById<TextInputLayout>(Resource.Id.ItemLotNumberTextInputLayout);
            this.moreButton = view.FindViewById<Button>(Resource.Id.MoreButton);
            this.moreButton.SetOnClickListener(this);
            // The max-quantity chip group in the shared layout is hidden for every item.
            view.FindViewById(Resource.Id.QtyMaxChipGroup).Visibility = ViewStates.Gone;

            this.qtyEditText = view.FindViewById<TextInputEditText>(Resource.Id.QtyEditText);
            // This instance is the text watcher, editor-action listener and key listener for the
            // quantity field, so all three input paths arrive in this class.
            qtyEditText.AddTextChangedListener(this);
            qtyEditText.SetOnEditorActionListener(this);
            qtyEditText.SetOnKeyListener(this);

            // The placeholder shows the default quantity; if the field is left empty, OnOkPressed
            // writes this same value into it before parsing.
            this.qtyInputLayout.PlaceholderText = defaultValue.ToString();

            itemDescriptionTextView.Text = item.Description;
            itemIdTextView.Text = string.Format(context.Resources.GetString(Resource.String.ItemIdFormat), item.Id);

            var itemUom = item.GetCurrentUom(null);
            if (itemUom == null)
            {
                itemUomTextView.Visibility = ViewStates.Gone;
            }
            else
            {
                itemUomTextView.Text = string.Format(context.Resources.GetString(Resource.String.CurrentUom), itemUom.DisplayString);
            }

            // The hint differs by mode: quantity to scan for a new line, quantity marked when
            // editing.
            if (documentLineMode == DocumentLineMode.New)
            {
                qtyInputLayout.Hint = context.Resources.GetString(Resource.String.QtyToScanText);
            }
            else if (documentLineMode == DocumentLineMode.Edit)
            {
                qtyInputLayout.Hint = context.Resources.GetString(Resource.String.QtyMarkedText);
            }

            if (item.Variant == null)
            {
                itemVariantTextView.Visibility = ViewStates.Gone;
            }
            else
            {
                itemVariantTextView.Text = item.Variant.ToString();
            }

            if (item.Barcode == null)
            {
                itemBarcodeTextView.Visibility = ViewStates.Gone;
            }
            else
            {
                itemBarcodeTextView.Text = string.Format(context.Resources.GetString(Resource.String.Barcode), item.Barcode.Id);
            }

            // The serial number field is hidden in every case, so a serial number never reaches
            // the callback from this dialog.
            itemSerialNumberTextInputLayout.Visibility = ViewStates.Gone;
            itemSerialNumber.Visibility = ViewStates.Gone;
            // Three cases: a lot-tracked item always shows the lot field, with helper text, and
            // prefills it; an item that is not lot-tracked and has no lot hides the field; an item
            // that is not lot-tracked but has a lot shows the field prefilled.
            if (item.ItemTrackingCode != null && !(item.ItemTrackingCode is UnknownItemTrackingCode) && item.ItemTrackingCode.LotSpecificTracking)
            {
                itemLotNumberTextInputLayout.HelperText = itemLotNumberTextInputLayout.Context.GetString(Resource.String.ItemLotNumberHelper);
                itemLotNumberTextInputLayout.HelperTextEnabled = true;
                itemLotNumber.Text = lotNumber ;
            }
            else if (string.IsNullOrEmpty(lotNumber))
            {
                itemLotNumberTextInputLayout.Visibility = ViewStates.Gone;
                itemLotNumber.Visibility = ViewStates.Gone;
            }
            else
            {
                
                itemLotNumber.Text = lotNumber;
            }

            // For lot-tracked items the lot field is always visible, so the toggle that shows and
            // hides it is removed.
            if (item.ItemTrackingCode != null && !(item.ItemTrackingCode is UnknownItemTrackingCode) && item.ItemTrackingCode.LotSpecificTracking)
            {
                moreButton.Visibility = ViewStates.Gone;
            }
           
            
            // A date whose year is 1 or 1970 counts as no date and hides the label; any other year
            // is shown in short date format.
            if (this.expirationDate.HasValue && expirationDate.Value.Year != DateTime.MinValue.Year && expirationDate.Value.Year != 1970)
            {
                itemExpirationDateTextView.Text = string.Format(context.Resources.GetString(Resource.String.ExpirationDateFormat), this.expirationDate.Value.ToString("d"));
            }
            else
            {
                itemExpirationDateTextView.Visibility = ViewStates.Gone;
            }
            UpdateShowMoreButton();
            builder.SetView(view);

            // The handlers are empty, so Cancel only closes the dialog. The OK listener is
            // replaced in OnShow, which keeps the dialog open when validation fails.
            builder.SetPositiveButton(Resource.String.GenericMessageOkText, (sender, args) => { });
            builder.SetNegativeButton(Resource.String.GenericMessageCancelText, (sender, args) => { });

            this.dialog = builder.Create();
            this.dialog.SetOnShowListener(this);

            // Asks for the soft keyboard to be visible when the dialog opens, so the quantity can
            // be typed at once.
            dialog.Window.SetSoftInputMode(SoftInput.StateVisible);
            dialog.SetOnDismissListener(this);
            dialog.Show();

            return dialog;
        }
        public void OnDismiss(IDialogInterface dialog)
        {
            isDismissed = true;
        }

        public void OnShow(IDialogInterface dialogInterface)
        {
            // GetButton returns the button only once the dialog is shown, which is why this
            // happens here and not in Show. With this instance as the listener, OK goes to OnClick
            // and the automatic dismiss is skipped.
            this.dialog.GetButton((int)DialogButtonType.Positive).SetOnClickListener(this);

            // initial focus
            this.qtyEditText.RequestFocus();
        }

        /// <summary>
        /// Acts only on the key-up of Enter or numpad Enter, and returns true to consume it. The
        /// view is the quantity field, so OnClick treats it as OK.
        /// </summary>
        public bool OnKey(View v, Keycode keyCode, KeyEvent e)
        {
            if (e.Action == KeyEventActions.Up) {
            // Enter or Numpad Enter
                if (keyCode == Keycode.Enter || keyCode == Keycode.NumpadEnter)
                {
                    OnClick(v);
                    return true;
                }
            }
            
            return false;
        }

        /// <summary>
        /// Done triggers OK, but false is returned, so the editor's default handling of the action
        /// still runs.
        /// </summary>
        public bool OnEditorAction(TextView v, [GeneratedEnum] ImeAction actionId, KeyEvent e)
        {
            if (actionId == ImeAction.Done)
            {
                OnClick(v);
            }

            return false;
        }

        /// <summary>
        /// Lets a caller confirm the dialog from code, with the same validation and
        /// default-quantity handling as pressing OK.
        /// </summary>
        public void SelectCurrentOrDefaultValue()
        {
            OnClick(null);
        }

        /// <summary>
        /// Only the more button toggles the lot field; any other view, null included, counts as OK.
        /// </summary>
        public void OnClick(View v)
        {
            if (v != null && v.Id == Resource.Id.MoreButton)
            {
                if (moreButtonExpanded)
                {
                    // Collapsing hides the lot field unless the item is lot-tracked. Example: an
                    // item that is not tracked and has no lot starts hidden; the first tap shows
                    // the field and reads "hide", the second hides it again.
                    if (!(item.ItemTrackingCode != null && !(item.ItemTrackingCode is UnknownItemTrackingCode) && item.ItemTrackingCode.LotSpecificTracking))
                    {
                        itemLotNumberTextInputLayout.Visibility = ViewStates.Gone;
                        itemLotNumber.Visibility = ViewStates.Gone;
                    }
                    
                }
                else
                {
                    itemLotNumberTextInputLayout.Visibility = ViewStates.Visible;
                    itemLotNumber.Visibility = ViewStates.Visible;
                }

                moreButtonExpanded = !moreButtonExpanded;
                UpdateShowMoreButton();
            }
            else
            {
                OnOkPressed();
            }
        }

        /// <summary>
        /// Validation comes before the default is filled in, so a lot-tracked item with an empty
        /// lot is refused whatever the quantity is.
        /// </summary>
        private void OnOkPressed()
        {
            if (!ValidateData())
            {
                return;
            }
            
            if (string.IsNullOrEmpty(qtyEditText.Text))
            {
                // Writing the default fires AfterTextChanged once more before the value is parsed.
                qtyEditText.Text = defaultValue.ToString();
            }

            var numericQty = DecimalUtils.ParseDecimal(qtyEditText.Text);
            if (DecimalUtils.IsNumeric(qtyEditText.Text))
            {
                // The watcher is removed before the callback, so later changes to the field no
                // longer pass through AfterTextChanged. The lot text is read even when its field
                // is hidden, so a prefilled lot is still passed on.
                qtyEditText.RemoveTextChangedListener(this);
                this.onOkClicked.Invoke(documentLine?.Id, item, boxNumber, addToList, numericQty, itemLotNumber.Text, expirationDate);
                this.dialog.Dismiss();
            }
            else
            {
                // On non-numeric input the message is shown on top and this dialog stays open for
                // a correction.
                var builder = new AlertDialog.Builder(context);
                builder.SetMessage(Resource.String.InvalidInputText);
                builder.SetPositiveButton(Resource.String.GenericMessageOkText, (sender, args) => { });
                builder.Show();
            }
        }

        /// <summary>
        /// Fails only for a lot-tracked item with an empty lot field. It then recolors the helper
        /// text with the error color, and nothing restores that color later.
        /// </summary>
        public bool ValidateData()
        {
            if (item.ItemTrackingCode != null && !(item.ItemTrackingCode is UnknownItemTrackingCode) && item.ItemTrackingCode.LotSpecificTracking && string.IsNullOrEmpty(this.itemLotNumber.Text))
            {
                itemLotNumberTextInputLayout.SetHelperTextColor(itemLotNumberTextInputLayout.Context.GetColorStateList(Resource.Color.errorText));
                return false;
            }

            return true;
        }

        /// <summary>
        /// Keeps the button text in step with moreButtonExpanded; Show calls it for the first
        /// state, and OnClick calls it after each toggle.
        /// </summary>
        private void UpdateShowMoreButton()
        {
            if (moreButtonExpanded)
            {
                moreButton.Text = moreButton.Context.GetString(Resource.String.HideExtraInformation);
            }
            else
            {
                moreButton.Text = moreButton.Context.GetString(Resource.String.ShowExtraInformation);
            }
        }
        /// <summary>
        /// Setting Text from inside this handler fires it again on the new, empty text. A value
        /// ending in a newline is cleared and the checks below are skipped.
        /// </summary>
        public void AfterTextChanged(IEditable s)
        {
            if (qtyEditText.Text.EndsWith("\n"))
            {
                qtyEditText.Text = string.Empty;
                return;
            }

            // Example: "12345678901" has 11 characters and is cleared, while "1234567890" passes
            // this check.
            if (this.qtyEditText.Text.Length > 10)
            {
                this.qtyEditText.Text = string.Empty;
            }

            // Example: "1000001" is cleared, while "1000000" is kept, because only values strictly
            // greater than one million are rejected.
            if (DecimalUtils.ParseDecimal(this.qtyEditText.Text) > 1000000)
            {
                this.qtyEditText.Text = string.Empty;
            }
        }

        public void BeforeTextChanged(Java.Lang.ICharSequence s, int start, int count, int after)
        {
            
        }

        public void OnTextChanged(Java.Lang.ICharSequence s, int start, int before, int count)
        {
            
        }

        /// <summary>
        /// Callback for a confirmed dialog. The line id is null for new lines, and qty is the
        /// parsed quantity, the default when the field was left empty.
        /// </summary>
        public delegate void OnOkClicked(string documentLineId, InventoryItem item, string boxNumber, bool addToList, decimal qty, string lotNumber = "", DateTime? expirationDate = null);
        public enum DocumentLineMode{ New, Edit}
    }
}
