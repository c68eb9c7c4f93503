/*
 * Part of the journal line dialog, covering its build and its confirmation. Show inflates the
 * layout and binds the item's fields. It makes the dialog object itself the listener for the unit
 * label, the More button, the quantity box and the dialog's show and dismiss events.
 * ShowTrackingField settles each tracking field. OkButtonClicked later turns the quantity text
 * into a number and hands the whole line to the onOkClicked callback. Show has to run first,
 * because it sets the context and the view fields that the other two methods read.
 */
using Android.Content;
using Android.Views;
using Android.Widget;
using AndroidX.AppCompat.App;
using Google.Android.Material.TextField;
using LSRetail.Omni.Domain.DataModel.Base.Utils;
using LSRetail.Omni.Domain.DataModel.Inventory.Items;
using Presentation.Models;
using Presentation.Utils.Utils;

namespace Presentation.Dialogs
{
    public partial class JournalLineDialog
    {
        /// <summary>
        /// Builds and shows the dialog: item, unit (tap to choose another), optional sales info, quantity
        /// and the serial and lot fields, which show when the mask and the item's tracking require them
        /// or a value is already known.
        /// </summary>
        public AlertDialog Show(Context context)
        {
            // Stored before anything else because ShowTrackingField reads its prompt strings
            // through this field, and OkButtonClicked builds its error dialog with it.
            this.context = context;
            lookupModel = new LookupModel(context);
            // The root is null, so no parent lends layout parameters, and the inflated layout
            // itself comes back.
            var view = ViewUtils.Inflate(LayoutInflater.From(context), Resource.Layout.diag_journal_line, null, false);

            view.FindViewById<TextView>(Resource.Id.jlDescription).Text = item.Description;
            view.FindViewById<TextView>(Resource.Id.jlItemId).Text = string.Format(context.GetString(Resource.String.ItemIdFormat), item.Id);
            itemUom = view.FindViewById<TextView>(Resource.Id.itemUoms);
            // Passing this means the dialog object must implement the click listener; the unit
            // label and the More button both report to it.
            itemUom.SetOnClickListener(this);
            extraInfo = view.FindViewById<TextView>(Resource.Id.jlExtraInfo);
            extraInfoProgress = view.FindViewById(Resource.Id.jlExtraInfoProgress);
            qtyInputLayout = view.FindViewById<TextInputLayout>(Resource.Id.jlQtyLayout);
            qtyEditText = view.FindViewById<TextInputEditText>(Resource.Id.jlQty);
            itemSerialNumberTextInputLayout = view.FindViewById<TextInputLayout>(Resource.Id.jlSerialLayout);
            itemSerialNumber = view.FindViewById<TextInputEditText>(Resource.Id.jlSerial);
            itemLotNumberTextInputLayout = view.FindViewById<TextInputLayout>(Resource.Id.jlLotLayout);
            itemLotNumber = view.FindViewById<TextInputEditText>(Resource.Id.jlLot);
            moreButton = view.FindViewById<Button>(Resource.Id.buttonMore);
            moreButton.SetOnClickListener(this);

            // The placeholder shows the same defaultValue that OkButtonClicked writes into an
            // empty box, so what the user sees greyed out is what an empty confirmation sends.
            qtyInputLayout.PlaceholderText = defaultValue.ToString();
            // Only JournalLineMode.New gets the adding text; every other mode gets the editing
            // text.
            qtyInputLayout.Hint = context.GetString(journalLineMode == JournalLineMode.New ? Resource.String.diag_document_line_adding_to_list : Resource.String.diag_document_line_editing_line);
            // Text changes, editor actions and key presses of the quantity box all come back to
            // this object; OkButtonClicked detaches the text watcher again before closing.
            qtyEditText.AddTextChangedListener(this);
            qtyEditText.SetOnEditorActionListener(this);
            qtyEditText.SetOnKeyListener(this);
            UpdateUom();

            // The null and UnknownItemTrackingCode checks come before any member access. Because
            // the next two calls start with tracked &&, an item with no tracking code never has
            // SerialNumberSpecificTracking or LotSpecificTracking read.
            bool tracked = MaskRequiresItemTracking() && item.ItemTrackingCode != null && !(item.ItemTrackingCode is UnknownItemTrackingCode);
            // For example, a tracked serial item gets the serial prompt as helper text. An
            // untracked item that already has a serialNumber shows it without a prompt. An
            // untracked item with none has the field hidden.
            ShowTrackingField(itemSerialNumberTextInputLayout, itemSerialNumber, serialNumber, tracked && item.ItemTrackingCode.SerialNumberSpecificTracking, Resource.String.diag_document_line_serial_number_prompt);
            ShowTrackingField(itemLotNumberTextInputLayout, itemLotNumber, lotNumber, tracked && item.ItemTrackingCode.LotSpecificTracking, Resource.String.ItemLotNumberHelper);
            // Runs after both tracking fields have their final visibility.
            UpdateShowMoreButton();

            var builder = new AlertDialog.Builder(context);
            builder.SetView(view);
            // Both buttons get empty handlers here; nothing in this method reacts to their press.
            builder.SetPositiveButton(Resource.String.btn_ok, delegate { });
            builder.SetNegativeButton(Resource.String.btn_cancel, delegate { });
            dialog = builder.Create();
            // The show and dismiss listeners are attached before Show is called, so the show event
            // reaches this object.
            dialog.SetOnShowListener(this);
            dialog.SetOnDismissListener(this);
            dialog.Show();
            return dialog;
        }

        /// <summary>
        /// Always writes the known value, which may be null, into the field. A required field gets
        /// the prompt as helper text. A field that is neither required nor filled is hidden
        /// together with its layout. A filled, optional field stays visible with no helper text.
        /// </summary>
        private void ShowTrackingField(TextInputLayout layout, TextInputEditText field, string value, bool required, int prompt)
        {
            field.Text = value;
            if (required)
            {
                layout.HelperText = context.GetString(prompt);
                layout.HelperTextEnabled = true;
            }
            else if (string.IsNullOrEmpty(value))
            {
                layout.Visibility = ViewStates.Gone;
                field.Visibility = ViewStates.Gone;
            }
        }

        /// <summary>
        /// Confirms like the document line dialog: valid tracking fields, then an empty quantity takes
        /// the default, a number is passed on and closes the dialog, anything else is refused.
        /// </summary>
        private void OkButtonClicked()
        {
            // A failed validation returns with the dialog still open and the quantity untouched.
            if (!ValidateData())
            {
                return;
            }
            if (string.IsNullOrEmpty(qtyEditText.Text))
            {
                // For example, with defaultValue 1, an empty box becomes "1", passes the numeric
                // check and is sent as 1.
                qtyEditText.Text = defaultValue.ToString();
            }
            if (DecimalUtils.IsNumeric(qtyEditText.Text))
            {
                // Detached before the callback and the dismiss, so no further text events reach
                // this object for a confirmed line.
                qtyEditText.RemoveTextChangedListener(this);
                // Hidden tracking fields were hidden only because their value was empty, so they
                // pass empty or null text here.
                onOkClicked(journalLineId, item, DecimalUtils.ParseDecimal(qtyEditText.Text), uom, itemSerialNumber.Text, itemLotNumber.Text, expirationDate);
                // The dialog closes only on this path; a non-numeric quantity leaves it open.
                dialog.Dismiss();
            }
            else
            {
                // The error is a separate dialog shown over this one, which stays open so the
                // quantity can be corrected.
                var builder = new AlertDialog.Builder(context);
                builder.SetMessage(Resource.String.error_not_a_number);
                builder.SetPositiveButton(Resource.String.btn_ok, delegate { });
                builder.Show();
            }
        }
    }
}
