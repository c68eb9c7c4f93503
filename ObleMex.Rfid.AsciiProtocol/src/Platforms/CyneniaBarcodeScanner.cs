/*
 * Host-side barcode scanner that drives the reader over the ASCII command channel. The constructor
 * registers one long-lived BarcodeCommand responder with the commander, so each barcode the reader
 * reports is passed on through FireBarcodeScanned, and only then marks itself available.
 * InitiateScan and CancelScan let the BarcodeHandler base decide whether the request is accepted,
 * and send a barcode read or an abort command only when it is.
 */
namespace ObleMex.Rfid.AsciiProtocol.Platforms
{
    using ObleMex.Rfid.AsciiProtocol.Commands;
    using ObleMex.Rfid.AsciiProtocol.Extensions;

    public class CyneniaBarcodeScanner : BarcodeHandler, IHostBarcodeHandler
    {
        private AsciiCommander commander;
        private BarcodeCommand barcodeMonitor;

        public CyneniaBarcodeScanner(IAsciiCommander commander)
        {
            this.barcodeMonitor = new BarcodeCommand();
            this.barcodeMonitor.BarcodeReceived += (sender, e) => this.FireBarcodeScanned(e);

            // The cast needs an AsciiCommander; any other IAsciiCommander implementation throws
            // InvalidCastException here.
            this.commander = (AsciiCommander)commander;
            this.commander.AddResponder(this.barcodeMonitor.Responder);

            this.IsAvailable = true;
        }

        public bool IsAvailable { get; private set; }

        public override bool InitiateScan()
        {
            if (base.InitiateScan())
            {
                this.commander.ExecuteCommand(new BarcodeCommand() { ReadParameters = true }, null);
                return true;
            }

            return false;
        }

        public override bool CancelScan()
        {
            if (base.CancelScan())
            {
                this.commander.ExecuteCommand(new AbortCommand(), null);
                return true;
            }

            return false;
        }

        private void BarcodeResponder_BarcodeReceived(object sender, BarcodeEventArgs e)
        {
            this.FireBarcodeScanned(e);
        }
    }
}
