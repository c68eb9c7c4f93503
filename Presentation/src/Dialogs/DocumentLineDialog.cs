/*
 * Shows a dialog for entering the quantity of an inventory item on a document line, either for a
 * new line built from an item or for an edit of an existing line. Show inflates the layout and
 * fills the item labels. It shows or hides the serial and lot fields according to the item's
 * tracking code and any serial, lot or expiration date passed in. The OK button, the Enter key and
 * the keyboard's Done action all lead to OnOkPressed. OnOkPressed validates the tracking fields
 * and the quantity before it calls the OnOkClicked delegate and closes the dialog. The dialog
 * stays open while input is rejected, and a text watcher clears quantities that are too long or
 * too large.
 */
using System;
using Android.Content;
using Android.OS;
using Android.Runtime;
using Android.Text;
using Android.Views;
using Android.Views.InputMethods;
using Android.Widget;
using AndroidX.AppCompat.App;
using Google.Android.Material.TextField;
using LSRetail.Omni.Domain.DataModel.Base.Utils;
using LSRetail.Omni.Domain.DataModel.Inventory.Barcode;
using LSRetail.Omni.Domain.DataModel.Inventory.Documents;
using LSRetail.Omni.Domain.DataModel.Inventory.Items;
using Presentation.Utils.Utils;
using Xamarin.Essentials;

namespace Presentation.Dialogs
{
    public class DocumentLineDialog : Java.Lang.Object, IDialogInterfaceOnShowListener, View.IOnClickListener, TextView.IOnEditorActionListener, ITextWatcher, View.IOnKeyListener, IDialogInterfaceOnDismissListener
    {
        public enum DocumentLineMode
        {
            New,
            Edit
        }

        /// <summary>
        /// Callback for a confirmed line. documentLineId is null for a dialog built from an item,
        /// because that constructor leaves documentLine unset.
        /// </summary>
        public delegate void OnOkClicked(string documentLineId, InventoryItem item, DocumentLineInputMethod inputMethod,
            bool addToList,
            decimal qty, string serialNumber = "", string lotNumber = "", DateTime? expirationDate = null);

        private Context context;

        private readonly DocumentLineMode documentLineMode;
        private string serialNumber;
        private string lotNumber;
        private DateTime? expirationDate;
        private readonly DocumentLineInputMethod inputMethod;
        private readonly bool addToList;
        private readonly OnOkClicked onOkClicked;

        /// <summary>
        /// The constructors overwrite this with their defaultValue argument. It is shown as the
        /// quantity placeholder and used when the quantity box is left empty.
        /// </summary>
        private decimal defaultValue = 1;

        private AlertDialog dialog;
        private TextInputLayout qtyInputLayout;
        private TextInputEditText qtyEditText;
        
        private TextInputLayout itemSerialNumberTextInputLayout;
        private TextInputEditText itemSerialNumber;

        private TextInputLayout itemLotNumberTextInputLayout;
        private TextInputEditText itemLotNumber;

        private Button moreButton;
        private bool moreButtonExpanded;

        private readonly Document document;
        private readonly InventoryItem item;
        private readonly DocumentLine documentLine;

        /// <summary>
        /// Set only by OnDismiss, so IsDismissed reports true after any close, whether by OK,
        /// Cancel or back.
        /// </summary>
        private bool isDismissed;

       
        /// <summary>
        /// Builds a dialog for an item with no existing line. A GS1 barcode result, when given,
        /// prefills serial, lot and expiration date; otherwise they stay null.
        /// </summary>
        public DocumentLineDialog(InventoryItem item, Document document, DocumentLineInputMethod inputMethod, DocumentLineMode documentLineMode,
            bool addToList, OnOkClicked onOkClicked, decimal defaultValue = 1, Gs1BarcodeResult gs1BarcodeResult = null)
        {
            this.document = document;
            this.item = item;
            this.addToList = addToList;
            this.inputMethod = inputMethod;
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
        /// Builds a dialog from an existing line and prefills serial, lot and expiration date from
        /// it. addToList is not set here, so the callback always receives false.
        /// </summary>
        public DocumentLineDialog(DocumentLine documentLine, Document document, DocumentLineInputMethod inputMethod, DocumentLineMode documentLineMode, OnOkClicked onOkClicked, decimal defaultValue = 1, Gs1BarcodeResult gs1BarcodeResult = null)
        {
            this.documentLine = documentLine;
            this.item = documentLine.Item;
            this.document = document;
            this.inputMethod = inputMethod;
            this.documentLineMode = documentLineMode;
            this.onOkClicked = onOkClicked;
            this.defaultValue = defaultValue;
            this.serialNumber = documentLine.SerialNumber;
            this.lotNumber = documentLine.LotNumber;
            this.expirationDate = documentLine.ExpirationDate;
        }

        public bool IsDismissed()
        {
            return isDismissed;
        }

        public AlertDialog Show(Context context)
        {
            // Kept so OnOkPressed can open the not-a-number alert on the same context.
            this.context = context;
            var builder = new AlertDialog.Builder(context);
            var view = ViewUtils.Inflate(LayoutInflater.From(context), Resource.Layout.diag_document_line, null, true);

            var itemDescription = view.FindViewById<TextView>(Resource.Id.lbDescription);
            var itemNumber = view.FindViewById<TextView>(Resource.Id.lbItemNumber);
            var itemVariant = view.FindViewById<TextView>(Resource.Id.itemVariant);
            var upc = view.FindViewById<TextView>(Resource.Id.lbUpc);
            var expirationDate = view.FindViewById<TextView>(Resource.Id.lbDate);
            var uom = view.FindViewById<TextView>(Resource.Id.lbUom);

            qtyInputLayout = view.FindViewById<TextInputLayout>(Resource.Id.etQty);
            itemSerialNumberTextInputLayout = view.FindViewById<TextInputLayout>(Resource.Id.itemSerialNumberTextInputLayout);
            itemSerialNumber = view.FindViewById<TextInputEditText>(Resource.Id.itemSerialNumber);

            itemLotNumber = view.FindViewById<TextInputEditText>(Resource.Id.itemLotNumber);
            itemLotNumberTextInputLayout = view.FindViewById<TextInputLayout>(Resource.Id.itemLotNumberTextInputLayout);

            moreButton = view.FindViewById<Button>(Resource.Id.moreButton);
            moreButton.SetOnClickListener(this);

            var dialogView = view.FindViewById(Resource.Id.diagDocumentLineContainer);
            // The container view is hidden regardless of mode or item.
            dialogView.Visibility = ViewStates.Gone;
            
            qtyEditText = view.FindViewById<TextInputEditText>(Resource.Id.etQtyEdit);
            qtyEditText.AddTextChangedListener(this);
            qtyEditText.SetOnEditorActionListener(this);
            qtyEditText.SetOnKeyListener(this);

            // The hint shows the value that OnOkPressed will use if the user confirms an empty
            // box.
            qtyInputLayout.PlaceholderText = defaultValue.ToString();
            itemDescription.Text = item.Description;
            itemNumber.Text = string.Format(context.Resources.GetString(Resource.String.diag_document_line_item_number), item.Id);
            // The unit of measure depends on the document as well as the item; without one the
            // label is hidden.
            var unitOfMeasure = item.GetCurrentUom(document);
            if (unitOfMeasure == null)
            {
                uom.Visibility = ViewStates.Gone;
            }
            else
            {
                uom.Text = string.Format(context.Resources.GetString(Resource.String.diag_document_line_item_uom), unitOfMeasure.DisplayString);
            }

            if (documentLineMode == DocumentLineMode.New)
            {
                qtyInputLayout.Hint = context.Resources.GetString(Resource.String.diag_document_line_adding_to_list);
            }
            else if (documentLineMode == DocumentLineMode.Edit)
            {
                qtyInputLayout.Hint = context.Resources.GetString(Resource.String.diag_document_line_editing_line);
            }

            if (item.Variant == null)
            {
                itemVariant.Visibility = ViewStates.Gone;
            }
            else
            {
                itemVariant.Text = item.Variant.ToString();
            }

            if (item.Barcode == null)
            {
                upc.Visibility = ViewStates.Gone;
            }
            else
            {
                upc.Text = string.Format(context.Resources.GetString(Resource.String.diag_document_line_item_upc), item.Barcode.Id);
            }

            // A tracked serial field is always shown, with a prompt whose colour ValidateData
            // turns red when it is left empty. An untracked field is hidden only when there is no
            // serial to show, so a GS1 or line serial stays visible and editable.
            if (item.ItemTrackingCode != null && !(item.ItemTrackingCode is UnknownItemTrackingCode) && item.ItemTrackingCode.SerialNumberSpecificTracking)
            {
                itemSerialNumberTextInputLayout.HelperText = itemSerialNumberTextInputLayout.Context.GetString(Resource.String.diag_document_line_serial_number_prompt);
                itemSerialNumberTextInputLayout.HelperTextEnabled = true;
                itemSerialNumber.Text = serialNumber;
            }
            else if (string.IsNullOrEmpty(serialNumber))
            {
                itemSerialNumberTextInputLayout.Visibility = ViewStates.Gone;
                itemSerialNumber.Visibility = ViewStates.Gone;
            }
            else
            {
                itemSerialNumber.Text = serialNumber;
            }


            // Lot handling mirrors the serial case, with the lot prompt.
            if (item.ItemTrackingCode != null && !(item.ItemTrackingCode is UnknownItemTrackingCode) && item.ItemTrackingCode.LotSpecificTracking)
            {
                itemLotNumberTextInputLayout.HelperText = itemLotNumberTextInputLayout.Context.GetString(Resource.String.ItemLotNumberHelper);
                itemLotNumberTextInputLayout.HelperTextEnabled = true;
                itemLotNumber.Text = lotNumber;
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

            // When both serial and lot are tracked, both fields are already visible and collapsing
            // would hide neither, so the toggle has nothing to do.
            if (item.ItemTrackingCode != null && !(item.ItemTrackingCode is UnknownItemTrackingCode) && item.ItemTrackingCode.SerialNumberSpecificTracking && item.ItemTrackingCode.LotSpecificTracking)
            {
                moreButton.Visibility = ViewStates.Gone;
            }

            if (this.expirationDate.HasValue)
            {
                // The expiration date is only displayed, as a short date in the current culture.
                // It cannot be edited and is passed back unchanged in the callback.
                expirationDate.Text = string.Format(context.Resources.GetString(Resource.String.diag_document_line_expiration_date), this.expirationDate.Value.ToString("d"));
            }
            else
            {
                expirationDate.Visibility = ViewStates.Gone;
            }
            
            // moreButtonExpanded starts false, so this sets the collapsed label.
            UpdateShowMoreButton();

            builder.SetView(view);
            builder.SetPositiveButton(Resource.String.btn_ok, delegate
            {
                // do nothing, because of mono android bug
            });
            builder.SetNegativeButton(Resource.String.btn_cancel, delegate
            {
                // do nothing, because of mono android bug
            });

            dialog = builder.Create();
            // The real OK handler is attached in OnShow, because dialog buttons exist only once
            // the dialog is shown.
            dialog.SetOnShowListener(this);

            // Opens the soft keyboard with the dialog so the quantity can be typed at once.
            dialog.Window.SetSoftInputMode(SoftInput.StateVisible);
            dialog.SetOnDismissListener(this);
            dialog.Show();
            return dialog;
        }

        public void OnDismiss(IDialogInterface dialog)
        {
            this.isDismissed = true;
        }

        public void OnShow(IDialogInterface dialogInterface)
        {
            // Replacing the positive button's listener stops AlertDialog from dismissing on OK.
            // The click goes to OnClick, so rejected input keeps the dialog open. Cancel keeps the
            // builder handler and simply closes.
            dialog.GetButton((int) (DialogButtonType.Positive)).SetOnClickListener(this);
            qtyEditText.RequestFocus();
        }

        /// <summary>
        /// Attached to the quantity box, where a hardware Enter, such as one sent by a scanner,
        /// confirms on key release. Returning true consumes the event so the newline is not typed.
        /// Other keys return false and reach the field normally.
        /// </summary>
        public bool OnKey(View v, [GeneratedEnum] Keycode keyCode, KeyEvent e)
        {
            if (e.Action == KeyEventActions.Up)
            {
                if (keyCode == Keycode.Enter || keyCode == Keycode.NumpadEnter)
                {
                    OnClick(v);
                    return true;
                }
            }
            return false;
        }
        
        /// <summary>
        /// The Done action confirms, but returning false leaves the editor free to run its default
        /// action handling.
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
        /// Lets a caller confirm from outside the dialog. It runs the same validation and parsing
        /// as pressing OK.
        /// </summary>
        public void SelectCurrentOrDefaultValue()
        {
            OnOkPressed();
        }

        /// <summary>
        /// One handler serves the More button, the positive button and the quantity box, which
        /// OnKey and OnEditorAction pass in. Any view other than the More button is treated as OK.
        /// </summary>
        public void OnClick(View v)
        {
            if (v.Id == Resource.Id.moreButton)
            {

                // Collapsing hides only the fields the tracking code does not require, even if
                // they hold a prefilled value. Expanding shows both fields so an optional serial
                // or lot can be entered.
                if (moreButtonExpanded)
                {
                    if (item.ItemTrackingCode == null || item.ItemTrackingCode is UnknownItemTrackingCode || !item.ItemTrackingCode.SerialNumberSpecificTracking)
                    {
                        itemSerialNumberTextInputLayout.Visibility = ViewStates.Gone;
                        itemSerialNumber.Visibility = ViewStates.Gone;
                    }

                    if (item.ItemTrackingCode == null || item.ItemTrackingCode is UnknownItemTrackingCode || !item.ItemTrackingCode.LotSpecificTracking)
                    {
                        itemLotNumberTextInputLayout.Visibility = ViewStates.Gone;
                        itemLotNumber.Visibility = ViewStates.Gone;
                    }
                }
                else
                {
                    itemSerialNumberTextInputLayout.Visibility = ViewStates.Visible;
                    itemSerialNumber.Visibility = ViewStates.Visible;

                    itemLotNumberTextInputLayout.Visibility = ViewStates.Visible;
                    itemLotNumber.Visibility = ViewStates.Visible;
                }
                
                moreButtonExpanded = !moreButtonExpanded;
                UpdateShowMoreButton();
                return;
            }
            OnOkPressed();
        }

        private void OnOkPressed()
        {
            // Validation runs first, so a missing tracked lot or serial stops the OK path before
            // the default quantity is written into the box.
            if (!ValidateData())
            {
                return;
            }

            if (string.IsNullOrEmpty(qtyEditText.Text))
            {
                // Writing the default back puts the text through the same parse and numeric check
                // as typed input.
                qtyEditText.Text = defaultValue.ToString();
            }

            decimal qty = DecimalUtils.ParseDecimal(qtyEditText.Text);
            // The value from ParseDecimal is used only when IsNumeric accepts the text. Otherwise
            // an alert is shown and the dialog stays open for correction.
            if (DecimalUtils.IsNumeric(qtyEditText.Text))
            {
                qtyEditText.RemoveTextChangedListener(this);  // HACK: fixes a bug where the listener is called the second time after filling some fields                

                // The serial and lot come from the text boxes, so edits the user made override the
                // prefilled values. The expiration date is the stored field, not the label.
                onOkClicked(documentLine?.Id, item, inputMethod, addToList, qty, itemSerialNumber.Text, itemLotNumber.Text, expirationDate);

                dialog.Dismiss();
            }
            else
            {
                var builder2 = new AlertDialog.Builder(context);
                builder2.SetMessage(Resource.String.error_not_a_number);
                builder2.SetPositiveButton(Resource.String.btn_ok, delegate
                {
                    // do nothing, because of mono android bug
                });
                builder2.Show();
            }
        }

        private void UpdateShowMoreButton()
        {
            if (moreButtonExpanded)
            {
                moreButton.Text = moreButton.Context.GetString(Resource.String.diag_document_line_less_button);
            }
            else
            {
                moreButton.Text = moreButton.Context.GetString(Resource.String.diag_document_line_more_button);
            }
        }

        /// <summary>
        /// Public, so callers can check input without confirming. The lot is checked before the
        /// serial, and only the first missing field is marked red per call. A null or unknown
        /// tracking code always passes.
        /// </summary>
        public bool ValidateData()
        {
            if (item.ItemTrackingCode != null && !(item.ItemTrackingCode is UnknownItemTrackingCode))
            {
                if (item.ItemTrackingCode.LotSpecificTracking &&
                    string.IsNullOrEmpty(itemLotNumber.Text))
                {
                    itemLotNumberTextInputLayout.SetHelperTextColor(itemLotNumberTextInputLayout.Context.GetColorStateList(Resource.Color.red));
                    return false;
                }

                if (item.ItemTrackingCode.SerialNumberSpecificTracking &&
                    string.IsNullOrEmpty(itemSerialNumber.Text))
                {
                    itemSerialNumberTextInputLayout.SetHelperTextColor(itemSerialNumberTextInputLayout.Context.GetColorStateList(Resource.Color.red));
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Setting Text inside this callback fires the watcher again on the new text. Clearing to
        /// an empty string makes that second pass end without further changes.
        /// </summary>
        public void AfterTextChanged(IEditable s)
        {
            // A trailing newline, as typed by a scanner or Enter key, wipes the whole quantity
            // rather than just the newline.
            if (qtyEditText.Text.EndsWith("\n"))
            {
                qtyEditText.Text = string.Empty;
                return;
            }

            // More than 10 characters clears the box; for example, "12345678901" (11 characters)
            // becomes empty. The method then continues on the now empty text.
            if (qtyEditText.Text.Length > 10)
            {
                qtyEditText.Text = string.Empty;
            }

            decimal qty = DecimalUtils.ParseDecimal(qtyEditText.Text);

            // This caps the quantity at one million. For example, "1000000" is kept and "1000001"
            // parses above the limit, so the box is cleared.
            if (qty > 1000000M)
            {
                qtyEditText.Text = string.Empty;
                return;
            }
        }
       
        public void BeforeTextChanged(Java.Lang.ICharSequence s, int start, int count, int after)
        {
        }

        public void OnTextChanged(Java.Lang.ICharSequence s, int start, int before, int count)
        {
        }
    }
}
