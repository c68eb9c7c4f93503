using System;
using System.Threading;
using System.Threading.Tasks;

namespace ObleMex.Rfid
{
    /// <summary>
    /// Base implementation of a reader operation (i.e. an activity performed by a reader, for example inventory, tag finding etc.).
    /// </summary>
    public class ReaderOperation : IReaderOperation, ITriggerSource
    {
        /// <summary>
        /// Replaced on every StartAsync, and StopAsync cancels the latest one. It stays null until
        /// the first start, so a stop before that only adjusts the state.
        /// </summary>
        private CancellationTokenSource cancelStart;
        private ReaderOperationState state;
        private int triggerIndex;

        public ReaderOperation(string name, Nullable<bool> hardwareTrigger)
        {
            // A null hardwareTrigger gives index 0, and any value gives index 1. This runs through
            // the setter before IsTriggerHardware is assigned, so the 0 to 2 range applies at this
            // point.
            this.TriggerIndex = hardwareTrigger.HasValue ? 1 : 0;
            this.TriggerInterval = TimeSpan.MaxValue;
            this.IsTriggerHardware = hardwareTrigger.HasValue && hardwareTrigger.Value;
            this.Identifier = Guid.NewGuid().ToString();
            this.Name = name;

            // PreviousState and State both start Disabled. The setter raises StateChanged only on
            // a change.
            this.PreviousState = ReaderOperationState.Disabled;
            this.State = ReaderOperationState.Disabled;
        }

        public event EventHandler<ReaderOperationEventArgs> StateChanged;

        /// <summary>
        /// Gets the cause of the fault.
        /// </summary>
        public Exception Fault { get; private set; }

        /// <summary>
        /// Gets the unique identifier for the operation.
        /// </summary>
        public string Identifier { get; }

        /// <summary>
        /// Gets the operation name.
        /// </summary>
        public string Name { get; protected set; }

        /// <summary>
        /// Gets the previous state of the operation from before the last state change.
        /// </summary>
        public ReaderOperationState PreviousState { get; private set; }

        /// <summary>
        /// Gets the current state of the operation.
        /// </summary>
        public ReaderOperationState State
        {
            get { return this.state; }
            protected set
            {
                // Only a real change records PreviousState and raises StateChanged, so assigning
                // the current state again is silent. Handlers run synchronously on the thread that
                // made the change.
                if (this.state != value)
                {
                    this.PreviousState = this.state;
                    this.state = value;

                    this.RaiseStateChanged(ReaderOperationEventArgs.FromState(this.state));
                }
            }
        }

        /// <summary>
        /// Gets the reader upon which this operation is performed.
        /// </summary>
        protected IReaderReaderOperation Reader { get; set; }

        public int TriggerIndex
        {
            get { return this.triggerIndex; }
            set
            {
                // Hardware triggers accept 1 or 2, and others accept 0 to 2. The range is checked
                // before the state, and a valid index is still refused unless the operation is
                // Disabled.
                if (this.IsTriggerHardware)
                {
                    if ((value < 1) || (value > 2))
                        throw new ArgumentOutOfRangeException("value", "Trigger index is either 1 or 2");
                }
                else if ((value < 0) || (value > 2))
                {
                    throw new ArgumentOutOfRangeException("value", "Trigger index is either 0, 1 or 2");
                }

                if (this.State != ReaderOperationState.Disabled)
                    throw new InvalidOperationException("Cannot change the trigger index while the operation is enabled");

                this.triggerIndex = value;
            }
        }

        public bool IsTriggerHardware { get; private set; }

        /// <summary>
        /// TimeSpan.MaxValue means one pass per start. Any other value makes StartAsync repeat the
        /// operation with this delay between passes.
        /// </summary>
        public TimeSpan TriggerInterval { get; set; }

        public void Added(IReaderReaderOperation reader)
        {
            this.Reader = reader;
        }

        public void Removed()
        {
            this.Reader = null;
        }

        /// <summary>
        /// Enables performing the operation on the associated reader.
        /// </summary>
        /// <remarks>This method will not actually perform the operation, as this requires one or more exclusive requests for the reader. It instead enables the operation for performing when the reader resumes.</remarks>
        /// <returns>An awaitable task.</returns>
        public async Task EnableAsync()
        {
            // Only a Disabled operation is enabled, so a repeat call does nothing. The state
            // becomes Inactive before the reader is notified, so the reader already sees the
            // operation as enabled.
            if (this.State == ReaderOperationState.Disabled)
            {
                this.State = ReaderOperationState.Inactive;
                await this.Reader.OperationEnabledChangedAsync();
                await this.EnabledConnectedAsync();
            }
        }

        /// <summary>
        /// Called on operation re-enabled (such as after reader connection).
        /// </summary>
        /// <returns>An awaitable task.</returns>
        public virtual Task EnabledConnectedAsync()
        {
            return Task.FromResult<bool>(true);
        }

        /// <summary>
        /// Disables performing the operation on the associated reader.
        /// </summary>
        /// <remarks>This method will not actually perform the operation, as this requires one or more exclusive requests for the reader. It instead disables the operation for performing when next resumed.</remarks>
        /// <returns>An awaitable task.</returns>
        public virtual async Task DisableAsync()
        {
            try
            {
                // The finally block forces Disabled even when stopping or notifying the reader
                // throws. The exception still propagates, but the operation is not left enabled.
                if (this.State != ReaderOperationState.Disabled)
                {
                    await this.DisabledDisconnectedAsync();

                    // Set before notifying the reader so the reader sees the operation as
                    // disabled.
                    this.State = ReaderOperationState.Disabled;
                    await this.Reader.OperationEnabledChangedAsync();
                }
            }
            finally
            {
                this.State = ReaderOperationState.Disabled;
            }
        }

        // called when the operation gets disabled (e.g. the reader gets disconnected)
        public virtual async Task DisabledDisconnectedAsync()
        {
            await this.StopAsync();
        }

        #pragma warning disable 1998
        // Starts the operation, however before performing the operation ensures that the operation is performed asynchronously.
        public async void StartSafe()
        {
            // As an async void method, StartSafe gives the caller no task to await. Failures from
            // StartAsync are kept in Fault instead of being thrown.
            try
            {
                // need to kick off the operation asynchronously in case we are executing on something like the main (UI) thread
                await Task.Run(() => this.StartAsync());
            }
            catch (Exception ex)
            {
                this.Faulted(ex);
            }
        }

        /// <summary>
        /// Starts the operation running.
        /// </summary>
        /// <returns>An awaitable task.</returns>
        public async Task StartAsync()
        {
            // Only an Inactive operation starts, so EnableAsync must come first, and a second
            // start while Active throws.
            if (this.State != ReaderOperationState.Inactive)
                throw new InvalidOperationException("operations can only be started once they have been enabled");

            // The loop keeps its own source, so a stop and a new start do not hand it the new
            // run's token.
            var cancel = this.cancelStart = new CancellationTokenSource();
            this.State = ReaderOperationState.Active;

            try
            {
                // Each pass calls PerformOperationAsync. With TriggerInterval at MaxValue the loop
                // ends after one pass; otherwise it waits the interval and repeats until
                // cancelled.
                while (true)
                {
                    await this.PerformOperationAsync(cancel.Token);
                    if (this.TriggerInterval == TimeSpan.MaxValue)
                        break;

                    await Task.Delay(this.TriggerInterval, cancel.Token);
                }
            }
            catch (TaskCanceledException)
            {
                // Cancellation during a pass or the delay ends the loop quietly. Other exceptions
                // propagate after the finally block below.
                ; // stopped
            }
            finally
            {
                // Reset only from Active, and only by the latest run. StopAsync may already have set
                // Inactive, a disable may have set Disabled, or a new start may have set Active, and
                // none of them must be overwritten.
                if (this.State == ReaderOperationState.Active && this.cancelStart == cancel)
                {
                    this.State = ReaderOperationState.Inactive;
                }
            }
        }

        /// <summary>
        /// Stops the operation running.
        /// </summary>
        /// <returns>An awaitable task.</returns>
        public virtual Task StopAsync()
        {
            // Read into a local so a start that replaces the field cannot change which source is
            // checked and cancelled.
            var cancel = this.cancelStart;
            if (cancel != null)
                cancel.Cancel();

            // The state changes here at once, before the running loop reacts to the cancellation.
            if (this.State == ReaderOperationState.Active)
            {
                this.State = ReaderOperationState.Inactive;
            }

            return Task.FromResult<bool>(true);
        }

        protected void Faulted(Exception ex)
        {
            this.Fault = ex;
        }

        #pragma warning restore 1998

        protected virtual void RaiseStateChanged(ReaderOperationEventArgs e)
        {
            var evt = this.StateChanged;
            if (evt != null)
            {
                evt(this, e);
            }
        }

        protected virtual async Task PerformOperationAsync(CancellationToken cancelToken)
        {
            // The base implementation waits until cancelled. Derived operations override it with
            // the actual reader work.
            await Task.Delay(TimeSpan.FromMilliseconds(Timeout.Infinite), cancelToken);
        }

        public override string ToString()
        {
            // For example, name Find, Active, index 1, hardware, interval 2 seconds gives
            // "ReaderOperation 'Find' Active T1H,2".
            return string.Format("ReaderOperation '{0}' {1} T{2}{3},{4}", this.Name, this.State, this.TriggerIndex, this.IsTriggerHardware ? "H" : string.Empty, this.TriggerInterval.TotalSeconds);
        }
    }
}
