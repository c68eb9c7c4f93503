/*
 * Builds the login form in OnCreate and does all the work in OnClick. It loads the terminal named
 * by the stored ids, keeps it in AppData, and only then checks the staff credentials. The menu
 * opens and this screen finishes only after both steps succeed.
 */
using Android.App;
using Android.OS;
using Android.Views;
using Android.Widget;
using AndroidX.AppCompat.App;
using LSRetail.Omni.Domain.DataModel.Base.Setup.SpecialCase;
using Presentation.Models;
using Presentation.Utils;

namespace Presentation.Activities.Login
{
    /// <summary>
    /// The launcher: loads this device's terminal (ids from the preferences) and logs the staff member on,
    /// then opens the menu.
    /// </summary>
    [Activity(Label = "Inventory", MainLauncher = true)]
    public class LoginActivity : AppCompatActivity, View.IOnClickListener
    {
        private EditText staffId;
        private EditText password;

        protected override void OnCreate(Bundle bundle)
        {
            base.OnCreate(bundle);
            SetContentView(Resource.Layout.activity_login);
            staffId = FindViewById<EditText>(Resource.Id.loginStaffId);
            password = FindViewById<EditText>(Resource.Id.loginPassword);
            FindViewById<Button>(Resource.Id.logOnButton).SetOnClickListener(this);
        }

        public async void OnClick(View v)
        {
            // The defaults T0001 and S0001 apply when the preferences hold no ids yet.
            var terminal = await new TerminalModel(this).GetTerminal(PreferenceUtils.GetString(this, "TerminalId", "T0001"), PreferenceUtils.GetString(this, "StoreId", "S0001"));
            // An unknown terminal stops here, before any login is attempted.
            if (terminal is UnknownTerminal)
            {
                return;
            }
            // This is set before the login call, so AppData.Terminal keeps this terminal even if
            // the login then fails.
            AppData.Terminal = terminal;
            if (await new UserModel(this).Login(staffId.Text, password.Text, false))
            {
                StartActivity(typeof(Menu.MenuActivity));
                // Finish removes the login screen, so pressing back from the menu does not return
                // to it.
                Finish();
            }
        }
    }
}
