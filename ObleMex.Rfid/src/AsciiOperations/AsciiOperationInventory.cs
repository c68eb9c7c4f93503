/*
 * Runs a continuous inventory started by the trigger. The constructor chains responder to
 * forwarder to RaiseTranspondersReceived to the public event. Enabling sets the responder's match
 * line for the trigger and registers it. It then binds the switch press to that line and to
 * continuous inventory, and sends the filter settings. Changing the filter resends those settings,
 * with failures reported through Faulted, and disabling clears the switch action and removes the
 * responder.
 */
namespace ObleMex.Rfid.AsciiOperations
{
	using AsciiProtocol;
	using AsciiProtocol.Commands;
	using System;
	using System.Collections.Generic;
	using System.Threading.Tasks;

	public class AsciiOperationInventory :
		ReaderOperation,
		IReaderOperationInventory,
		IOutputPowerBounds
	{
		public AsciiOperationInventory()
			: base("TriggerInventory", hardwareTrigger: true)
		{
			this.forwarder = new TransponderForwarder();
			this.forwarder.RaiseTranspondersReceived = RaiseTranspondersReceived;

			this.transponderResponder = new AsciiTransponderResponder();
			this.transponderResponder.TransponderReceived = this.forwarder.TransponderReceived;
		}

		#region IReaderOperationInventory Members

		public event EventHandler<TranspondersEventArgs> TranspondersReceived;

		public TagFilterFields Filter
		{
			// An unset filter reads as all tags with their default report fields.
			get { return this.filter ?? TagFilter.All().ReportDefaults(); }
			set
			{
				// An equal filter does not resend the inventory settings.
				if (!object.Equals(this.filter, value))
				{
					this.filter = value;
					OnFilterChanged();
				}
			}
		}

		#endregion

		public int MaximumOutputPower
		{
			get
			{
				return this.AsciiReader?.Configuration?.MaximumOutputPower ?? 29;
			}
		}

		public int MinimumOutputPower
		{
			get
			{
				return this.AsciiReader?.Configuration?.MinimumOutputPower ?? 10;
			}
		}

		protected IAsciiReader AsciiReader { get { return this.Reader as AsciiReader; } }

		protected virtual void RaiseTranspondersReceived(IEnumerable<TransponderData> transponders, Boolean endOfPass)
		{
			TranspondersReceived?.Invoke(this, new TranspondersEventArgs { Transponders = transponders, EndOfPass = endOfPass });
		}

		#region Operation Overrides

		public override async Task EnabledConnectedAsync()
		{
			await base.EnabledConnectedAsync();

			// The match line must be set before the press action is built, because that action
			// uses it.
			this.transponderResponder.MatchCommandLine = new InventoryCommand().TriggerCommandLine(this.TriggerIndex);
			this.AsciiReader.AddResponder(this.transponderResponder);

			var pressAction = this.TriggerIndex.SwitchPressUserAction(this.transponderResponder.MatchCommandLine);
			await this.AsciiReader.ExecuteAsync(pressAction);

			var triggerAction = new SwitchActionCommand().SetAction(this.TriggerIndex, SwitchAction.InitiateContinuousInventory);
			await this.AsciiReader.ExecuteAsync(triggerAction);

			// The filter is sent last, after the switch has been bound.
			await UpdateInventoryFilterAsync();
		}

		public override async Task DisabledDisconnectedAsync()
		{
			await base.DisabledDisconnectedAsync();

			// Clearing the trigger action before removing the responder stops new inventories from
			// starting.
			var action = new SwitchActionCommand().SetAction(this.TriggerIndex, SwitchAction.None);
			await this.AsciiReader.ExecuteAsync(action);

			this.AsciiReader.RemoveResponder(this.transponderResponder);
		}

		#endregion

		protected virtual async void OnFilterChanged()
		{
			await UpdateInventoryFilterAsync();
		}

		private async Task UpdateInventoryFilterAsync()
		{
			try
			{
				// Any exception, including one from a missing reader, goes to Faulted instead of
				// being thrown. This matters because OnFilterChanged is async void.
				InventoryCommand command = this.Filter.ToInventory(this.AsciiReader.Configuration);
				command.TakeNoAction = true;
				await this.AsciiReader.ExecuteAsync(command);
			}
			catch (Exception ex)
			{
				Faulted(ex);
			}
		}

		private AsciiTransponderResponder transponderResponder;
		private TransponderForwarder forwarder;

		private TagFilterFields filter;
	}
}
