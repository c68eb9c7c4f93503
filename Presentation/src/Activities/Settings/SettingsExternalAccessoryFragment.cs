/*
 * Runs a Bluetooth RFID reader test from a button. The click pairs with one fixed device address,
 * finds a matching transport, connects it and starts an inventory operation, and the first tag it
 * reads is shown as a toast. The transport manager is created with the view and is given the
 * fragment's pause and resume. The connected transport and reader are kept in fields, so a new
 * test or the fragment's destruction can release them through ReleaseReader.
 */
using Android.Content;
using Android.OS;
using Android.Views;
using Android.Widget;
using Presentation.Activities.Base;
using Presentation.Models;
using Presentation.Utils;
using Presentation.Utils.Utils;
using System;
using System.Linq;
using ObleMex.Rfid;
using ObleMex.Rfid.AsciiOperations;
using ObleMex.Rfid.AsciiProtocol;
using ObleMex.Rfid.AsciiProtocol.Extensions;
using ObleMex.Rfid.AsciiProtocol.Transports;

namespace Presentation.Activities.Settings
{
    public class SettingsExternalAccessoryFragment : InventoryFragment, View.IOnClickListener
    {
        AsciiTransportsManager asciiManager;
        IAsciiTransport transport;
        AsciiReader reader;

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            // OnPause and OnResume call this manager, so it must exist before the fragment first
            // resumes, which comes after view creation.
            asciiManager = new AsciiTransportsManager();

            View layout = ViewUtils.Inflate(inflater, Resource.Layout.external_accessory_fragment, null, true);

            Button testButton = layout.FindViewById<Button>(Resource.Id.testBtn);
            testButton.SetOnClickListener(this);

            return layout;
        }

        public override void OnPause()
        {
            base.OnPause();
            asciiManager.OnPause();
        }

        public override void OnResume()
        {
            base.OnResume();
            asciiManager.OnResume(Activity);
        }

        public override void OnDestroy()
        {
            // Releases the connection and reader so they do not outlive the fragment.
            ReleaseReader();
            base.OnDestroy();
        }

        public async void OnClick(View v)
        {
            try
            {
                BluetoothAddress address = BluetoothAddress.Parse("88:6B:0F:F5:C1:3D");
                // A pairing failure is turned into an exception so the catch block below reports
                // it to the user.
                if (await asciiManager.BluetoothSecurity.PairAsync(address) == false)
                {
                    throw new ApplicationException(string.Format("Failed to pair to {0}", address));
                }

                // Select transport
                IAsciiTransport transport = (await ((from e in asciiManager.Enumerators
                                                     where e.Physical == PhysicalTransport.Bluetooth
                                                     select e).FirstOrDefault()?.ListAsciiTransportsAsync()
                    ?? System.Threading.Tasks.Task.FromResult<System.Collections.Generic.IEnumerable<IAsciiTransport>>(new System.Collections.Generic.List<IAsciiTransport>()))).Where(t => t.DisplayInfoLine.Contains(address.ToString())).FirstOrDefault();

                // If there is no Bluetooth enumerator, the null-conditional call gives null and
                // the coalesce substitutes a completed task with an empty list. In that case
                // transport ends up null and the click does nothing. The same happens when no
                // transport's display line contains the address text.
                if (transport != null)
                {
                    // A new test replaces the previous one, which is released first.
                    ReleaseReader();
                    // The local variable named transport hides the field, so "this." is needed to
                    // store it where ReleaseReader will find it.
                    this.transport = transport;
                    await transport.ConnectAsync();
                    reader = new AsciiReader();

                    var operation = new AsciiOperationInventory() { TriggerIndex = 1 };
                    operation.TranspondersReceived += OnTranspondersReceived;
                    operation.StateChanged += OperationOnStateChanged;
                    reader.AddOperation(operation);

                    reader.AddTransport(transport);
                    await reader.RefreshAsync();
                    await operation.EnableAsync();
                }
            }
            catch (Exception ex)
            {
                // An async void click handler must not let an exception out: it would end the app.
                await new BaseModel(Activity).HandleUIExceptionAsync(ex);
            }
        }

        /// <summary>
        /// Disconnecting the transport detaches it from the reader; disposing the reader detaches
        /// its commander, and with it the operation and its handlers.
        /// </summary>
        private void ReleaseReader()
        {
            transport?.Disconnect();
            transport = null;
            reader?.Dispose();
            reader = null;
        }

        private void OperationOnStateChanged(object sender, ReaderOperationEventArgs e)
        {

        }

        private void OnTranspondersReceived(object sender, TranspondersEventArgs e)
        {
            // Only the first transponder of each batch is shown, and an empty batch shows nothing.
            var transponder = e.Transponders.FirstOrDefault();
            if(transponder != null)
            {
                // The raw EPC bytes are decoded into an EPC tag so its text form can be displayed.
                var epc = Bytefeld.Epc.EpcTag.FromBinary(transponder.Epc);
                string value = epc.ToString();
                // The toast is posted to the UI thread because toasts must be shown from that
                // thread, and this handler is not assumed to run on it.
                Activity.RunOnUiThread(() => Toast.MakeText(Activity, string.Format(GetString(Resource.String.app_epc_read), value), ToastLength.Long).Show());
            }
        }

        private void ConnectionOnReceived(object sender, EventArgs e)
        {

        }
    }
}
