/*
 * Polls the reader's battery state on a periodic trigger, every five minutes by default, and
 * publishes the latest level and charge status. Each poll replaces both values, stamps LastUpdated
 * with local time and raises Updated, whether or not the command succeeded.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using ObleMex.Rfid.AsciiProtocol;
using ObleMex.Rfid.AsciiProtocol.Commands;

namespace ObleMex.Rfid.AsciiOperations
{
    public class AsciiOperationBatteryStatus : ReaderOperation, IReaderOperationBatteryStatus, IReaderOperation, ITriggerSource
    {
        public AsciiOperationBatteryStatus()
          : base("PeriodicBatteryStatus", null)
        {
            this.TriggerInterval = TimeSpan.FromMinutes(5.0);
        }

        public int BatteryLevel { get; private set; }

        public ChargeStatus Status { get; private set; }

        public DateTime LastUpdated { get; private set; }

        public event EventHandler Updated;

        protected IAsciiReader AsciiReader => this.Reader as AsciiReader;

        protected override async Task PerformOperationAsync(CancellationToken cancellationToken)
        {
            BatteryStatusCommand command = new BatteryStatusCommand();
            command.ReportBatteryHealth = true;
            await this.AsciiReader.ExecuteAsync(command);
            if (command.Response.IsSuccessful)
            {
                this.BatteryLevel = command.BatteryLevel;
                this.Status = command.ChargeStatus;
            }
            else
            {
                // A failed reply is reported as level 0 with Unknown status instead of keeping the
                // old values, so Unknown status is how subscribers can tell that a poll failed.
                this.BatteryLevel = 0;
                this.Status = ChargeStatus.Unknown;
            }
            this.LastUpdated = DateTime.Now;
            this.RaiseUpdated();
        }

        protected virtual void RaiseUpdated()
        {
            // Copying the handler to a local keeps a concurrent unsubscribe from making it null
            // after the check.
            EventHandler updated = this.Updated;
            if (updated == null)
                return;
            updated(this, EventArgs.Empty);
        }
    }
}
