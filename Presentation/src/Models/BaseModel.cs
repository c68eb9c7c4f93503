using System;
using System.Threading.Tasks;
using Android.Content;
using LSRetail.Omni.GUIExtensions.Android.Dialog;

namespace Presentation.Models
{
    /// <summary>
    /// Base of the models: holds the screen's context and shows errors to the user in a dialog.
    /// </summary>
    public class BaseModel
    {
        public Context Context { get; private set; }

        public BaseModel(Context context)
        {
            Context = context;
        }

        /// <summary>
        /// Shows the error's message and completes once the user has closed the dialog; always false.
        /// </summary>
        public async Task<bool> HandleUIExceptionAsync(Exception exception)
        {
            var dialog = new AsyncDialog(Context);
            dialog.SetMessage(exception.Message);
            dialog.SetPositiveButton(Resource.String.GenericMessageOkText);
            await dialog.Show();
            return false;
        }
    }
}
