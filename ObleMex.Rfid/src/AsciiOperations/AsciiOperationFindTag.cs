/*
 * Sets up and runs a tag-finding operation on an ASCII-protocol reader. When enabled and connected
 * it first tries a dedicated find-tag command, and if the reader rejects it, it falls back to a
 * single-tag inventory that the switch starts. Transponder reports from whichever responder was
 * registered go through the forwarder into OnTranspondersReceived. That method tracks the
 * strongest RSSI and tag count for each pass, and at the end of a pass it averages recent
 * strongest values and raises TagFindUpdate. Disabling undoes whichever configuration is held,
 * chosen by which command field is non-null.
 */
namespace ObleMex.Rfid.AsciiOperations
{
	using AsciiProtocol;
	using AsciiProtocol.Commands;
	using System;
	using System.Collections.Generic;
	using System.Threading.Tasks;

	public class AsciiOperationFindTag :
		ReaderOperation,
		IReaderOperationFindTag,
		IOutputPowerBounds
	{
		/// <summary>
		/// Initializes a new instance of the <see cref="AsciiOperationFindTag"/> class.
		/// </summary>
		public AsciiOperationFindTag()
			: base("FindTag", hardwareTrigger: true)
		{
			// The forwarder calls OnTranspondersReceived rather than the public event, so the
			// per-pass statistics are updated before subscribers get TranspondersReceived.
			this.forwarder = new TransponderForwarder();
			this.forwarder.RaiseTranspondersReceived = OnTranspondersReceived;

			// Only Inactive and Active change the finder state here; other operation states leave
			// TagFindState as it was.
			StateChanged += (sender, e) =>
				{
					if (this.State == ReaderOperationState.Inactive)
					{
						TagFindState = TagFinderState.Ready;
					}
					else if (this.State == ReaderOperationState.Active)
					{
						TagFindState = TagFinderState.Scanning;
					}
				};
		}

		#region IReaderOperationFindTag Members

		public event EventHandler TagFindStateChanged;

		public event EventHandler<TagFoundEventArgs> TagFindUpdate;

		public event EventHandler<TranspondersEventArgs> TranspondersReceived;

		public TagFilter Filter
		{
			// An unset filter reads as TagFilter.All(), so configuration always has a filter to
			// apply.
			get { return this.filter ?? TagFilter.All(); }
			set
			{
				// The filter is only read when the commands are built in EnabledConnectedAsync, so
				// a later change would have no effect until the operation is re-enabled.
				if (this.State != ReaderOperationState.Disabled)
				{
					throw new InvalidOperationException("you can only change the filter while the operation is disabled");
				}

				this.filter = value;
			}
		}

		public TagFinderState TagFindState
		{
			get { return this.tagFindState; }
			private set
			{
				// The event fires only on a real change, so setting Scanning after every pass does
				// not raise it again.
				if (this.tagFindState != value)
				{
					this.tagFindState = value;
					TagFindStateChanged?.Invoke(this, EventArgs.Empty);
				}
			}
		}

		#endregion

		public int MaximumOutputPower
		{
			get
			{
				// These fallback bounds are used when there is no AsciiReader or it has no
				// configuration.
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

		#region Operation Overrides

		public override async Task EnabledConnectedAsync()
		{
			await base.EnabledConnectedAsync();

			TagFindState = TagFinderState.Configuring;

			if (this.findTagCommand == null)
			{
				await ConfigureFindTagAsync(this.AsciiReader);
			}
			// ConfigureFindTagAsync leaves findTagCommand null when the reader's response is
			// unsuccessful, and this second check is what triggers the inventory fallback. If a
			// find-tag command is already held, neither step runs.
			if (this.findTagCommand == null)
			{
				await ConfigureInventoryAsFindTagAsync(this.AsciiReader);
			}

			TagFindState = TagFinderState.Ready;
		}

		public override async Task DisabledDisconnectedAsync()
		{
			await base.DisabledDisconnectedAsync();

			// Only one path is undone, and the find-tag command takes precedence over the
			// inventory fallback.
			if (this.findTagCommand != null)
			{
				await UnconfigureFindTagAsync(this.AsciiReader);
			}
			else if (this.inventoryCommand != null)
			{
				await UnconfigureInventoryAsFindTagAsync(this.AsciiReader);
			}
		}
		#endregion

		/// <summary>
		/// The cast gives null when Reader is not an AsciiReader.
		/// </summary>
		protected IAsciiReader AsciiReader { get { return this.Reader as AsciiReader; } }

		protected virtual void RaiseTranspondersReceived(IEnumerable<TransponderData> transponders, Boolean endOfPass)
		{
			TranspondersReceived?.Invoke(this, new TranspondersEventArgs { Transponders = transponders, EndOfPass = endOfPass });
		}

		/// <summary>
		/// Handle a transponder event.
		/// This is the main handler for the forwarder.
		/// </summary>
		protected virtual void OnTranspondersReceived(IEnumerable<TransponderData> transponders, Boolean endOfPass)
		{
			foreach (TransponderData transponder in transponders)
			{
				// Transponders without an RSSI value are not counted, so a pass made up only of
				// such tags produces no finder update.
				if (transponder.RssiPercent.HasValue)
				{
					if (this.passStrongestRssiPercent < transponder.RssiPercent.Value)
					{
						// this is the strongest one seen in this pass
						this.passStrongestRssiPercent = transponder.RssiPercent.Value;
					}
					this.passTransponderCount++;
				}
			}
			// For example, a pass reporting RSSI 40 and 65 leaves strongest 65 and count 2, so the
			// update carries 65 with multipleTagsSeen true. Batches without endOfPass only
			// accumulate.
			if (endOfPass && this.passTransponderCount > 0)
			{
				Boolean multipleTagsSeen = this.passTransponderCount > 1;

				OnTagFinderUpdate(this.passStrongestRssiPercent, multipleTagsSeen);

				TagFindState = TagFinderState.Scanning;

				// clear ready for the next pass
				this.passStrongestRssiPercent = 0;
				this.passTransponderCount = 0;
			}

			// The raw batch is passed on whether or not a finder update was raised.
			this.RaiseTranspondersReceived(transponders, endOfPass);
		}

		protected virtual void OnTagFinderUpdate(Int32 rssiPercent, Boolean multipleTagsSeen)
		{
			Int32 averagedRssiPercent = 0;
			// A zero reading wipes all history slots back to -1, so the next non-zero reading
			// starts a fresh average.
			if (rssiPercent == 0)
			{
				// negative indication so clear history
				for (Int32 index = 0; index < this.rssiHistory.Length; index++)
				{
					this.rssiHistory[index] = -1;
				}
				averagedRssiPercent = 0;
			}
			else
			{
				Int32 count = 0;
				// rotate and blend the current value
				for (Int32 index = 0; index < this.rssiHistory.Length - 1; index++)
				{
					this.rssiHistory[index] = this.rssiHistory[index + 1];
					if (this.rssiHistory[index] >= 0)
					{
						averagedRssiPercent += this.rssiHistory[index];
						count++;
					}
				}
				this.rssiHistory[this.rssiHistory.Length - 1] = rssiPercent;
				count++;
				averagedRssiPercent += rssiPercent;

				// if this is an average value it's better to round
				// but this will push the value to the lower end each time
				averagedRssiPercent /= count;
			}

			this.lastFinderUpdate = DateTime.Now;

			OnTagFinderUpdate(new TagFoundEventArgs { RssiPercent = averagedRssiPercent, MultipleTagsSeen = multipleTagsSeen });
		}

		protected virtual void OnTagFinderUpdate(TagFoundEventArgs e)
		{
			this.TagFindUpdate?.Invoke(this, e);
		}

		private async Task ConfigureFindTagAsync(IAsciiReader reader)
		{
			var command = new FindTagCommand
			{
				ByTrigger = StartStop.Start,
			};
			// The start command carries the filter's select settings and the antenna bounds, and
			// its response decides which configuration path is taken.
			command.ApplySelect(this.Filter);
			command.ApplyAntennaBounds(reader.Configuration);

			await reader.ExecuteAsync(command);

			if (command.Response.IsSuccessful)
			{
				// A new command instance is kept only for its Responder, which receives find-tag
				// output and feeds the forwarder.
				this.findTagCommand = new FindTagCommand();
				reader.AddResponder(this.findTagCommand.Responder);
				this.forwarder.ReceiveTranspondersFrom(this.findTagCommand.Responder);
			}
		}

		private async Task UnconfigureFindTagAsync(IAsciiReader reader)
		{
			if (this.findTagCommand != null)
			{
				var command = new FindTagCommand
				{
					ByTrigger = StartStop.Stop
				};
				await reader.ExecuteAsync(command);

				// The responder is removed and the field cleared whatever the stop command's
				// response was.
				reader.RemoveResponder(this.findTagCommand.Responder);

				this.findTagCommand = null;
			}
		}

		private async Task ConfigureInventoryAsFindTagAsync(IAsciiReader reader)
		{
			// The filter is narrowed for finding a single tag that reports its EPC and RSSI, which
			// OnTranspondersReceived needs for its statistics.
			InventoryCommand inventoryCommand = this.Filter.ForTagFinding().ExpectOne().Report(TagFields.Epc | TagFields.Rssi).ToInventory(reader.Configuration);
			inventoryCommand.UseAlert = TriState.Yes;
			inventoryCommand.TakeNoAction = true;

			await reader.ExecuteAsync(inventoryCommand);

			var switchPress = new SwitchSinglePressUserActionCommand() { SinglePressUserAction = ".iv SP_FT" };
			await reader.ExecuteAsync(switchPress);

			var switchAction = new SwitchActionCommand() { SinglePressAction = SwitchAction.InitiateContinuousInventory };
			await reader.ExecuteAsync(switchAction);

			// Success is judged from the inventory command's response alone.
			if (inventoryCommand.Response.IsSuccessful)
			{
				this.inventoryCommand = new InventoryCommand();
				reader.AddResponder(this.inventoryCommand.Responder);

				// The normalizer is created once and kept across later re-enables.
				if (this.forwarder.SignalNormalize == null)
				{
					this.forwarder.SignalNormalize = new SignalNormalize();
				}
				this.forwarder.ReceiveTranspondersFrom(this.inventoryCommand.Responder);
			}
		}

		private async Task UnconfigureInventoryAsFindTagAsync(IAsciiReader reader)
		{
			if (this.inventoryCommand != null)
			{
				// Setting the single-press action to None stops the switch from starting the
				// inventory.
				var action = new SwitchActionCommand { SinglePressAction = SwitchAction.None };
				await reader.ExecuteAsync(action);
				reader.RemoveResponder(this.inventoryCommand.Responder);
				this.inventoryCommand = null;
			}
		}

		private const Int32 RssiHistorySize = 3;

		private FindTagCommand findTagCommand;
		private InventoryCommand inventoryCommand;

		/// <summary>
		/// These per-pass accumulators reset only after an end-of-pass that counted at least one
		/// tag.
		/// </summary>
		private Int32 passStrongestRssiPercent;
		private Int32 passTransponderCount;

		// Empty slots hold -1, so they are left out of the average until readings fill them.
		private readonly Int32[] rssiHistory = new Int32[RssiHistorySize] { -1, -1, -1 };
		private DateTime lastFinderUpdate = DateTime.MinValue;

		private readonly TransponderForwarder forwarder;

		private TagFilter filter;

		private TagFinderState tagFindState;
	}
}
