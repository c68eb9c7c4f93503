/*
 * Shows a dialog with one text box for a document number. It passes the entered text to a callback
 * when the user presses OK, presses Enter or chooses Done on the keyboard. Show builds the dialog,
 * and OnShow then redirects the OK button to OnClick, the single path that calls the callback and
 * closes the dialog.
 */
using Android.Content;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using AndroidX.AppCompat.App;
using Android.Views.InputMethods;
using Presentation.Utils.Utils;

namespace Presentation.Dialogs
{
    public class DocumentSearchDialog : Java.Lang.Object, IDialogInterfaceOnShowListener, View.IOnClickListener, TextView.IOnEditorActionListener, View.IOnKeyListener
    {
        /// <summary>
        /// Receives the document number exactly as typed, which can be empty, since nothing checks
        /// it.
        /// </summary>
        private readonly System.Action<string> onOkClicked;

        private AlertDialog dialog;

        private EditText documentNumber;

        public DocumentSearchDialog(System.Action<string> onOkClicked)
        {
            this.onOkClicked = onOkClicked;
        }

        public void Show(Context context, string caption)
        {
            var builder = new AlertDialog.Builder(context);
            var view = ViewUtils.Inflate(LayoutInflater.From(context), Resource.Layout.diag_document_search, null, true);
            
            documentNumber = view.FindViewById<EditText>(Resource.Id.etDocumentNumber);
            documentNumber.SetOnEditorActionListener(this);
            documentNumber.SetOnKeyListener(this);

            // The caption passed by the caller becomes the dialog title.
            builder.SetTitle(caption);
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
            dialog.SetOnShowListener(this);

            // Opens the soft keyboard with the dialog so the number can be typed at once.
            dialog.Window.SetSoftInputMode(SoftInput.StateVisible);
            dialog.Show();
        }

        public void OnShow(IDialogInterface dialogInterface)
        {
            // Button views exist only after the dialog is shown, so the OK listener is swapped
            // here. The swap sends the OK click to OnClick.
            dialog.GetButton((int)(DialogButtonType.Positive)).SetOnClickListener(this);
            documentNumber.RequestFocus();
        }

        /// <summary>
        /// Enter is handled on key release and consumed. Other keys return false and reach the
        /// field normally.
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

        public bool OnEditorAction(TextView v, [GeneratedEnum] ImeAction actionId, KeyEvent e)
        {
            if (actionId == ImeAction.Done)
            {
                OnClick(v);
            }
            return false;
        }

        /// <summary>
        /// Every trigger ends here. The callback runs before Dismiss, so it sees the dialog still
        /// open.
        /// </summary>
        public void OnClick(View v)
        {
            onOkClicked(documentNumber.Text);
            dialog.Dismiss();
        }
    }
}
