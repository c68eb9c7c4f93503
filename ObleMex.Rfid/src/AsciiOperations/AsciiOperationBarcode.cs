/*
 * Runs barcode scans on the reader, either from a hardware trigger or by direct execution. One
 * BarcodeCommand, kept for the life of the operation, forwards every scan it receives to
 * BarcodeScanned. With a hardware trigger, connecting registers that command's responder for the
 * trigger's command line and programs the switch to send that line when pressed, so scans arrive
 * without PerformOperationAsync. Disconnecting clears the switch setting and removes the
 * responder. Without a hardware trigger, each performed operation executes the command.
 */
using System;
using System.Threading.Tasks;
using ObleMex.Rfid.AsciiProtocol;
using ObleMex.Rfid.AsciiProtocol.Commands;

namespace ObleMex.Rfid.AsciiOperations
{
    public class AsciiOperationBarcode : ReaderOperation, IReaderOperationBarcode, IReaderOperation, ITriggerSource
    {
        public AsciiOperationBarcode()
          : base("TriggerBarcode", true)
        {
            this.barcodeCommand = new BarcodeCommand();
            // Subscribed once here, so scans from both trigger paths reach BarcodeScanned.
            this.barcodeCommand.BarcodeReceived += (sender, e) => this.RaiseBarcodeScanned(e);
        }

        /// <summary>
        /// Yields null when Reader is not an AsciiReader.
        /// </summary>
        protected IAsciiReader AsciiReader => this.Reader as AsciiReader;

        public event EventHandler<BarcodeEventArgs> BarcodeScanned;

        private BarcodeCommand barcodeCommand { get; }

        /// <summary>
        /// Returns null when the command gets no reply. A successful reply gives true; error codes
        /// 004 and 001 give false; any other error code gives true.
        /// </summary>
        public bool? IsBarcodeAvailable()
        {
            BarcodeCommand command = new BarcodeCommand();
            command.TakeNoAction = true;
            try
            {
                // Waits for the reply on a pool thread, so a caller on a thread with a
                // synchronization context does not block the command's continuation.
                Task.Run(() => this.AsciiReader.ExecuteAsync(command)).Wait();
                if (command.Response.IsSuccessful)
                    return true;
                // An unsuccessful reply with no error code falls through to null, the same as no
                // reply. An exception from the call is passed to Faulted and also yields null.
                if (!string.IsNullOrEmpty(command.Response.ErrorCode))
                {
                    if (!(command.Response.ErrorCode == "004") && !(command.Response.ErrorCode == "001"))
                        return true;
                    return false;
                }
            }
            catch (Exception ex)
            {
                this.Faulted(ex);
            }
            return null;
        }

        public override async Task EnabledConnectedAsync()
        {
            await base.EnabledConnectedAsync();
            // Only a hardware trigger needs the responder and switch setup; otherwise scans come
            // from PerformOperationAsync.
            if (this.IsTriggerHardware)
            {
                string triggerCommandLine = this.barcodeCommand.TriggerCommandLine(this.TriggerIndex);
                // The responder matches the trigger's command line, so the reader's replies to
                // presses reach barcodeCommand. It is added before the switch is programmed.
                this.barcodeCommand.Responder.MatchCommandLine(triggerCommandLine);
                this.AsciiReader.AddResponder(this.barcodeCommand.Responder);
                // The press is first bound to the trigger command line, and then the switch is set
                // to post an event on press.
                AsciiCommandBase pressUserAction = this.TriggerIndex.SwitchPressUserAction(triggerCommandLine);
                await this.AsciiReader.ExecuteAsync(pressUserAction);
                SwitchActionCommand switchActionCommand = new SwitchActionCommand().SetAction(this.TriggerIndex, SwitchAction.PostEventOnPress);
                await this.AsciiReader.ExecuteAsync(switchActionCommand);
            }
        }

        public override async Task DisabledDisconnectedAsync()
        {
            await base.DisabledDisconnectedAsync();
            if (this.IsTriggerHardware)
            {
                // Clears the switch action before removing the responder, the reverse of the
                // connect order.
                SwitchActionCommand switchActionCommand = new SwitchActionCommand().SetAction(this.TriggerIndex, SwitchAction.None);
                await this.AsciiReader.ExecuteAsync(switchActionCommand);
                this.AsciiReader.RemoveResponder(this.barcodeCommand.Responder);
            }
        }

        protected override async Task PerformOperationAsync(
          System.Threading.CancellationToken cancelToken)
        {
            // With a hardware trigger the switch already runs the command, so nothing is sent
            // here.
            if (!this.IsTriggerHardware)
                await this.AsciiReader.ExecuteAsync(this.barcodeCommand);
        }

        protected virtual void RaiseBarcodeScanned(BarcodeEventArgs e)
        {
            // The handler is read once into a local, so an unsubscribe between the null check and
            // the call cannot leave it null.
            EventHandler<BarcodeEventArgs> barcodeScanned = this.BarcodeScanned;
            if (barcodeScanned == null)
                return;
            barcodeScanned(this, e);
        }
    }
}
