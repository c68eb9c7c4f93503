/*
 * Hands scanning to a host-side barcode handler instead of reader hardware. Enabling clears the
 * switch action for this operation's trigger. Performing the operation starts a scan on the
 * handler and completes at once, and stopping starts the base stop and then cancels the scan.
 */
namespace ObleMex.Rfid.AsciiOperations
{
	using AsciiProtocol;
	using AsciiProtocol.Commands;
	using AsciiProtocol.Extensions;
	using System;
	using System.Threading;
	using System.Threading.Tasks;

	public class AsciiOperationHostBarcode :
		ReaderOperation,
		IReaderOperationHostBarcode
	{
		public AsciiOperationHostBarcode()
			: base("HostBarcode", hardwareTrigger: false)
		{ 
		}

		#region IReaderOperationHostBarcode Members

		public IHostBarcodeHandler HostBarcodeHandler
		{
			get { return this.hostBarcodeHandler; }
			set
			{
				// The handler can only be swapped while the operation is Inactive.
				if (this.State != ReaderOperationState.Inactive)
				{
					throw new InvalidOperationException("You can only change host barcode while the operation is disabled");
				}

				this.hostBarcodeHandler = value;
			}
		}

		#endregion

		protected IAsciiReader AsciiReader { get { return this.Reader as AsciiReader; } }

		#region Operation Overrides

		public override async Task EnabledConnectedAsync()
		{
			await base.EnabledConnectedAsync();

			// Setting the action to None keeps the trigger from starting any reader action while
			// this operation owns it.
			var command = new SwitchActionCommand().SetAction(TriggerIndex, SwitchAction.None);
			await this.AsciiReader.ExecuteAsync(command);
		}

		protected override Task PerformOperationAsync(CancellationToken cancelToken)
		{
			this.HostBarcodeHandler?.InitiateScan();
			// The scan runs on the handler, so there is nothing to await here.
			return Task.FromResult(true);
		}

		public override Task StopAsync()
		{
			// The base stop starts before the scan is cancelled, and its task is returned without
			// awaiting it.
			Task task = base.StopAsync();
			this.HostBarcodeHandler?.CancelScan();
			return task;
		}
		#endregion

		private IHostBarcodeHandler hostBarcodeHandler;
	}
}
