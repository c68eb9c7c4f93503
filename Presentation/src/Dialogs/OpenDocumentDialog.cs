/*
 * Confirmation dialog for opening an inventory document. It fills labels from the document
 * (number, description, totals, member, transaction type and expected date), uses the document id
 * as title, and on OK runs the given callback and then closes. Labels with nothing to show are
 * hidden rather than left blank. As in the ASN dialog, OnShow takes over the positive button so
 * OnClick can run the callback before dismissing. Cancel closes the dialog without calling back.
 */
using Android.Content;
using Android.Views;
using Android.Widget;
using AndroidX.AppCompat.App;
using LSRetail.Omni.Domain.DataModel.Inventory.Documents;
using Presentation.Utils.Utils;
using System;

namespace Presentation.Dialogs
{
    public class OpenDocumentDialog : Java.Lang.Object, IDialogInterfaceOnShowListener, View.IOnClickListener
    {
        private Document document;
        private readonly Action onOkClicked;
        private AlertDialog dialog;
        public OpenDocumentDialog(Document document, Action onOkClicked)
        {
            this.document = document;
            this.onOkClicked = onOkClicked;
        }

        public void Show(Context context)
        {
            AlertDialog.Builder builder = new AlertDialog.Builder(context);
            var view = ViewUtils.Inflate(LayoutInflater.From(context), Resource.Layout.ContentOpenDocument, null, true);

            TextView documentNumber = view.FindViewById<TextView>(Resource.Id.DocumentNumberLabel);
            TextView description = view.FindViewById<TextView>(Resource.Id.DescriptionLabel);
            TextView transactionType = view.FindViewById<TextView>(Resource.Id.TransactionTypeLabel);
            TextView totalQty = view.FindViewById<TextView>(Resource.Id.TotalQtyLabel);
            TextView qtyLeft = view.FindViewById<TextView>(Resource.Id.QtyLeftLabel);
            TextView documentMember = view.FindViewById<TextView>(Resource.Id.DocumentMemberLabel);
            TextView documentMemberName = view.FindViewById<TextView>(Resource.Id.DocumentMemberNameLabel);
            TextView expectedDate = view.FindViewById<TextView>(Resource.Id.ExpectedDateLabel);
            // A null or empty number hides the label.
            if (string.IsNullOrEmpty(this.document.DocumentNumber))
            {
                documentNumber.Visibility = ViewStates.Gone;
            }
            else
            {
                documentNumber.Visibility = ViewStates.Visible;
                documentNumber.Text = string.Format(context.GetString(Resource.String.OpenDocument_DocumentNumber), this.document.DocumentNumber);
            }

            // The description follows the same rule and is shown as plain text, without a format
            // string.
            if (string.IsNullOrEmpty(this.document.Description))
            {
                description.Visibility = ViewStates.Gone;
            }
            else
            {
                description.Visibility = ViewStates.Visible;
                description.Text = this.document.Description;
            }

            // Both totals are always shown, whatever their value.
            totalQty.Text = string.Format(context.GetString(Resource.String.OpenDocument_TotalQty), this.document.TotalQty);
            qtyLeft.Text = string.Format(context.GetString(Resource.String.OpenDocument_QtyLeft), this.document.QtyLeft);
            
            // Only an exactly empty string hides the member label; any other value, null included,
            // goes through the format string.
            if (this.document.DocumentMember == string.Empty)
            {
                documentMember.Visibility = ViewStates.Gone;
            }
            else
            {
                documentMember.Text = string.Format(context.GetString(Resource.String.OpenDocument_DocumentMember), this.document.DocumentMember);
            }
            // The member name follows the same rule.
            if (this.document.DocumentMemberName == string.Empty)
            {
                documentMemberName.Visibility = ViewStates.Gone;
            }
            else
            {
                documentMemberName.Text = string.Format(context.GetString(Resource.String.OpenDocument_DocumentMemberName), this.document.DocumentMemberName);
            }

            // Sales is the fallback, so a TransactionType that is not an integer string, such as
            // empty or null, shows as Sales.
            TransactionType docTransactionType = TransactionType.Sales;
            int transactionInt = 0;
            if (int.TryParse(this.document.TransactionType, out transactionInt))
            {
                // Any integer is cast, even one outside the three handled types. Such a value sets
                // no text, and the label keeps its layout text.
                docTransactionType = (TransactionType)transactionInt;
            }
            
            if (docTransactionType == TransactionType.Sales)
            {
                transactionType.Text = string.Format(context.GetString(Resource.String.OpenDocument_TransactionType), context.GetString(Resource.String.Sales));
            }
            else if (docTransactionType == TransactionType.Transfer)
            {
                transactionType.Text = string.Format(context.GetString(Resource.String.OpenDocument_TransactionType), context.GetString(Resource.String.Transfer));
            }
            else if (docTransactionType == TransactionType.Purchase)
            {
                transactionType.Text = string.Format(context.GetString(Resource.String.OpenDocument_TransactionType), context.GetString(Resource.String.Purchase));
            }

            // The expected date shows unless it is null, or unless IsReceivePO is set and the
            // document number equals the id.
            if (document.ExpectedDate != null)
            {
                if (document.IsReceivePO && this.document.DocumentNumber == this.document.Id)
                {
                    expectedDate.Visibility = ViewStates.Gone;
                }
                else
                {
                    // Reuses the ASN arrival-date text, formatted with the current culture's long
                    // date pattern.
                    expectedDate.Text = string.Format(context.GetString(Resource.String.OpenAsnDocument_EstimatedArrivalDate), document.ExpectedDate.Value.ToString("D"));
                }
            }
            else
            {
                expectedDate.Visibility = ViewStates.Gone;
            }
        

            builder.SetTitle(this.document.Id);
            builder.SetView(view);

            // A placeholder so the button exists; OnShow replaces its click handling.
            builder.SetPositiveButton(context.GetString(Resource.String.OK), (object sender, DialogClickEventArgs args) =>
            {

            });

            builder.SetNegativeButton(context.Resources.GetString(Resource.String.cancel), (object sender, DialogClickEventArgs args) =>
            {
            });

            this.dialog = builder.Create();
            this.dialog.SetOnShowListener(this);
            this.dialog.GetButton(DialogInterface.ButtonPositive);
            // Keeps the soft keyboard hidden when the dialog opens.
            this.dialog.Window.SetSoftInputMode(SoftInput.StateHidden);
            this.dialog.Show();
        }

        public void OnShow(IDialogInterface dialogInterface)
        {
            // With this listener in place, the dialog no longer closes itself on OK.
            dialog.GetButton(DialogInterface.ButtonPositive).SetOnClickListener(this);
        }

        public void OnClick(View v)
        {
            // The callback runs first, and then the dialog is dismissed.
            this.onOkClicked();
            this.dialog.Dismiss();
        }
    }
}
