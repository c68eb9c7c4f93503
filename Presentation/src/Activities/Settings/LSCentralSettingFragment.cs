/*
 * Edits the LSCentral username and password. Both are loaded from app preferences when the view is
 * created, and a field is saved back each time its text changes. The fragment registers itself as
 * the text watcher for both fields, and only AfterTextChanged does any work.
 */
using Android.OS;
using Android.Text;
using Android.Views;
using Android.Widget;
using Presentation.Activities.Base;
using Presentation.Utils;
using Presentation.Utils.Utils;

namespace Presentation.Activities.Settings
{
    public class LSCentralSettingFragment : InventoryFragment, ITextWatcher
    {
        EditText password;
        EditText username;

        public static LSCentralSettingFragment NewInstance()
        {
            return new LSCentralSettingFragment();
        }

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            View layout = ViewUtils.Inflate(inflater, Resource.Layout.layout_settings_ls, null, true);

            username = layout.FindViewById<EditText>(Resource.Id.text_fastsync_username);
            password = layout.FindViewById<EditText>(Resource.Id.password);

            // Missing keys give an empty string, so a first launch shows empty fields. The values
            // are set before the listeners are attached, so loading them does not trigger a write
            // back.
            username.Text = PreferenceUtils.GetString(Activity, "LSCentralUsername", "");
            password.Text = PreferenceUtils.GetString(Activity, "LSCentralPassword", "");

            username.AddTextChangedListener(this);
            password.AddTextChangedListener(this);

            return layout;
        }

        public void AfterTextChanged(IEditable s)
        {
            // One watcher serves both fields, so the editable passed in is matched by reference
            // against each field's editable to choose which key to write.
            if (s == username.EditableText)
            {
                PreferenceUtils.SetString(Activity, "LSCentralUsername", username.Text);
                return;
            }
            if (s == password.EditableText)
            {
                PreferenceUtils.SetString(Activity, "LSCentralPassword", password.Text);
                return;
            }
        }

        /// <summary>
        /// ITextWatcher requires this method, but nothing needs to happen before or during a
        /// change.
        /// </summary>
        public void BeforeTextChanged(Java.Lang.ICharSequence s, int start, int count, int after)
        {

        }

        public void OnTextChanged(Java.Lang.ICharSequence s, int start, int before, int count)
        {

        }
    }

}
