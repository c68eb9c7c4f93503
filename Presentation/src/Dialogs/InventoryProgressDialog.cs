/*
 * Two wrappers around AlertDialog.Builder whose dialogs cannot be cancelled. The progress wrapper
 * stores its message so the text can be set before or after Show, and each Show builds a new
 * dialog. AsyncDialog turns the tap on its single button into a Task that callers can await; its
 * message and button text must be set before Show.
 */
using System;
using System.Threading.Tasks;
using Android.App;
using Android.Content;

namespace Presentation.Dialogs
{
    /// <summary>
    /// A message the user cannot dismiss, shown while a long call runs.
    /// </summary>
    public class InventoryProgressDialog
    {
        private readonly Context context;
        private string message;
        private AlertDialog dialog;

        public InventoryProgressDialog(Context context)
        {
            this.context = context;
        }

        public void SetMessage(string message)
        {
            this.message = message;
            // Updates an open dialog directly; before Show, only the stored text changes.
            dialog?.SetMessage(message);
        }

        public void Show()
        {
            // Each Show creates a new dialog and drops the reference to any earlier one, so
            // Dismiss closes only the latest.
            dialog = new AlertDialog.Builder(context).SetMessage(message).SetCancelable(false).Create();
            dialog.Show();
        }

        public void Dismiss()
        {
            dialog?.Dismiss();
        }
    }
}

namespace LSRetail.Omni.GUIExtensions.Android.Dialog
{
    /// <summary>
    /// A message dialog whose Show completes when the user closes it.
    /// </summary>
    public class AsyncDialog
    {
        private readonly global::Android.Content.Context context;
        private string message;
        /// <summary>
        /// The button text defaults to the generic OK string resource.
        /// </summary>
        private int positiveButton = Presentation.Resource.String.GenericMessageOkText;

        public AsyncDialog(global::Android.Content.Context context)
        {
            this.context = context;
        }

        public void SetMessage(int message)
        {
            // The resource id is turned into text right away, using the context given to the
            // constructor.
            this.message = context.GetString(message);
        }

        public void SetMessage(string message)
        {
            this.message = message;
        }

        public void SetPositiveButton(int text)
        {
            positiveButton = text;
        }

        public Task Show()
        {
            var closed = new TaskCompletionSource<bool>();
            var builder = new global::Android.App.AlertDialog.Builder(context);
            builder.SetMessage(message);
            builder.SetCancelable(false);
            // TrySetResult accepts a second press without throwing; because the dialog cannot be
            // cancelled, this button is the only way the task completes.
            builder.SetPositiveButton(positiveButton, (sender, args) => closed.TrySetResult(true));
            builder.Show();
            return closed.Task;
        }
    }
}
