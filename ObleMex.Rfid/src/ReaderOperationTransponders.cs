/*
 * Runs passes of a reader command over the transponders picked by Filter and collects what each
 * pass reports. On every pass the base loop calls PerformOperationAsync, which empties the
 * collected list. It then hands the reader a freshly built access/filter/report tuple together
 * with the forwarder's TransponderReceived callback. The forwarder calls back into
 * OnTranspondersReceived, which appends each batch and raises TranspondersReceived, so
 * Transponders holds only what the current or latest pass delivered.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using ObleMex.Rfid.AsciiOperations;

namespace ObleMex.Rfid
{
    /// <summary>
    /// Performs an operation on a set of transponders.
    /// </summary>
    public class ReaderOperationTransponders : ReaderOperation, IReaderOperationTransponders, IOutputPowerBounds
    {
        TransponderForwarder forwarder; // helper class
        List<AsciiProtocol.TransponderData> allTransponders = new List<AsciiProtocol.TransponderData>();

        /// <summary>
        /// A null hardware trigger gives the base a software trigger at index 0.
        /// </summary>
        public ReaderOperationTransponders()
            : base("Transponders", null)
        {
            this.forwarder = new TransponderForwarder();
            this.forwarder.RaiseTranspondersReceived = this.OnTranspondersReceived;
        }

        // raised when transponders are received.
        public event EventHandler<TranspondersEventArgs> TranspondersReceived;

        public TagFilter Filter { get; set; }

        public TagFields Report { get; set; }

        /// <summary>
        /// Exposes the live list rather than a copy, so its contents change when the next pass
        /// clears and refills it.
        /// </summary>
        public IEnumerable<AsciiProtocol.TransponderData> Transponders {
            get { return this.allTransponders; }
        }

        #pragma warning disable 1998

        protected virtual TagAccessFilterFields AccessFilterFields
        {
            get
            {
                // Built anew on each read, so Filter or Report changes made between passes apply
                // to the next pass; Access stays null here, and the access subclass overrides this
                // to supply one.
                return new TagAccessFilterFields(null, this.Filter, this.Report);
            }
        }

        protected override async Task PerformOperationAsync(CancellationToken cancelToken)
        {
            this.allTransponders.Clear();
            await this.Reader.ExecuteAsync(this.AccessFilterFields, this.forwarder.TransponderReceived);
        }

        #pragma warning restore 1998

        protected virtual void OnTranspondersReceived(IEnumerable<AsciiProtocol.TransponderData> transponders, bool endOfPass)
        {
            this.allTransponders.AddRange(transponders);
            this.RaiseTranspondersReceived(transponders, endOfPass);
        }

        protected virtual void RaiseTranspondersReceived(IEnumerable<AsciiProtocol.TransponderData> transponders, bool endOfPass)
        {
            var evt = this.TranspondersReceived;
            if (evt != null)
            {
                evt(this, new TranspondersEventArgs() { Transponders = transponders, EndOfPass = endOfPass });
            }
        }

        /// <summary>
        /// Gets the maximum output power for the operation.
        /// </summary>
        public int MaximumOutputPower { get { return this.Reader?.Configuration?.MaximumOutputPower ?? 29; } }

        /// <summary>
        /// Gets the minimum output power for the operation.
        /// </summary>
        public int MinimumOutputPower { get { return this.Reader?.Configuration?.MinimumOutputPower ?? 10; } }
    }
}
