/*
 * Confirmation dialog for opening an ASN document. It shows the vendor name and the estimated
 * arrival date under the document id as title, and on OK runs the given callback and then closes.
 * OnShow takes over the positive button, so the dialog stays open until OnClick has run the
 * callback and dismissed it. Cancel closes the dialog without calling back.
 */
using Android.Content;
using Android.Views;
using Android.Widget;
using AndroidX.AppCompat.App;
using LSRetail.Omni.Domain.DataModel.Inventory.AsnDocuments;
using Presentation.Utils.Utils;
using System;

namespace Presentation.Dialogs
{
    public class OpenAsnDocumentDialog : Java.Lang.Object, IDialogInterfaceOnShowListener, View.IOnClickListener
    {
        private AsnDocument document;
        private readonly Action onOkClicked;
        private AlertDialog dialog;
        public OpenAsnDocumentDialog(AsnDocument document, Action onOkClicked)
        {
            this.document = document;
            this.onOkClicked = onOkClicked;
        }

        public void Show(Context context)
        {
            AlertDialog.Builder builder = new AlertDialog.Builder(context);
            var view = ViewUtils.Inflate(LayoutInflater.From(context), Resource.Layout.ContentOpenAsnDocument, null, true);

            TextView EstimatedArrivalDateLabel = view.FindViewById<TextView>(Resource.Id.EstimatedArrivalDateLabel);
            TextView VendorNameLabel = view.FindViewById<TextView>(Resource.Id.VendorNameLabel);

            VendorNameLabel.Text = string.Format(context.GetString(Resource.String.OpenAsnDocument_VendorName), this.document.VendorName);
            // "D" is the current culture's long date pattern.
            EstimatedArrivalDateLabel.Text = string.Format(context.GetString(Resource.String.OpenAsnDocument_EstimatedArrivalDate), this.document.EstimatedArrivalDate.ToString("D"));

            builder.SetTitle(this.document.Id);
            builder.SetView(view);

            // A placeholder handler that makes the dialog create the button; OnShow replaces its
            // click handling.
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
            // Taking over the click stops the automatic dismiss, which is left to OnClick.
            dialog.GetButton(DialogInterface.ButtonPositive).SetOnClickListener(this);
        }

        public void OnClick(View v)
        {
            // The callback runs before the dialog closes.
            this.onOkClicked();
            this.dialog.Dismiss();
        }
    }
}
