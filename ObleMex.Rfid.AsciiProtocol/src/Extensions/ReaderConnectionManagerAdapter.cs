namespace ObleMex.Rfid.AsciiProtocol.Extensions
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Threading.Tasks;
    using ObleMex.Rfid.AsciiProtocol.Transports;

    /// <summary>
    /// Translates between the existing IAsciiTransportEnumerator and the new decoupled
    /// IReaderConnectionManager implementations.
    /// </summary>
    public class ReaderConnectionManagerAdapter : ReaderConnectionManagerBase
    {
        /// <summary>
        /// IAsciiTransportEnumerator implementations that are being encapsulated by this object.
        /// </summary>
        private readonly IEnumerable<IAsciiTransportEnumerator> enumerators;

        /// <summary>
        /// The provider of notification of transport state changes.
        /// </summary>
        private readonly INotifyTransportChanged notify;

        /// <summary>
        /// Constructor for an IAsciiTransportsManager, making use of the Enumerators
        /// and transport change notification that it provides.
        /// </summary>
        public ReaderConnectionManagerAdapter(IAsciiTransportsManager manager)
            : this(manager.Enumerators, manager)
        {
        }

        /// <summary>
        /// Constructor that uses the provided IAsciiTransportEnumerator implementations and
        /// transport change notification provider.
        /// </summary>
        public ReaderConnectionManagerAdapter(
            IEnumerable<IAsciiTransportEnumerator> asciiTransportEnumerators,
            INotifyTransportChanged notify)
        {
            // The sequence is enumerated again on every listing and every AddNewReader call.
            this.enumerators = asciiTransportEnumerators;
            this.notify = notify;
            // Lets this manager drop its connection when the connected transport reports a loss.
            this.notify.TransportChanged += this.Notify_TransportChanged;
        }

        /// <summary>
        /// Instructs the first enumerator that can show it to show the Add New UI.
        /// </summary>
        public override void AddNewReader()
        {
            // Only the first enumerator able to show Add New is used. If none can, nothing
            // happens.
            var supporter = this.enumerators.Where(x => x.CanShowAddNew).FirstOrDefault();
            if (supporter != null)
            {
                supporter.ShowAddNew();
            }
        }

        /// <summary>
        /// List all the readers that have been discovered.
        /// </summary>
        /// <returns>The discovered readers.</returns>
        public override async Task<IEnumerable<INamedReader>> ListAvailableReadersAsync()
        {
            List<INamedReader> readers = new List<INamedReader>();

            // Enumerators are queried one after another. One that throws fails the whole listing.
            foreach (var enumerator in this.enumerators)
            {
                readers.AddRange(await enumerator.ListAsciiTransportsAsync());
            }

            return readers;
        }

        /// <summary>
        /// Connect to the supplied target reader.
        /// </summary>
        protected override async Task<IAsciiSerialTransport> PerformConnectAsync(INamedReader target)
        {
            // Only IAsciiTransport targets, such as those from ListAvailableReadersAsync, can be
            // connected.
            var transport = target as IAsciiTransport;

            if (target == null)
            {
                throw new ArgumentNullException(nameof(target));
            }

            if (transport == null)
            {
                throw new ArgumentException("target was not supplied from the list of available readers returned by this class");
            }

            return await transport.ConnectAsync();
        }

        /// <summary>
        /// The connection belongs to the transport, so it is closed through the transport; a later
        /// connect then opens a new one.
        /// </summary>
        protected override void PerformDisconnect()
        {
            this.ConnectionTransport = null;
            (this.ConnectedReader as IAsciiTransport)?.Disconnect();
        }

        /// <summary>
        /// Settings are not available through this object, so this does nothing.
        /// </summary>
        public override void ShowSettings()
        {
        }

        /// <summary>
        /// The shared manager outlives this adapter, so its handler is removed here.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                this.notify.TransportChanged -= this.Notify_TransportChanged;
            }

            base.Dispose(disposing);
        }

        /// <summary>
        /// Handles transport state changes to detect disconnections.
        /// </summary>
        private void Notify_TransportChanged(object sender, TransportStateChangedEventArgs e)
        {
            // Reference comparison. ConnectedReader holds the target given to ConnectAsync, so
            // other transports are ignored.
            if (e.Transport == this.ConnectedReader)
            {
                // The connection attempt failed, was lost or has been closed
                if ((e.Transport.State == ObleMex.Rfid.AsciiProtocol.Transports.ConnectionState.Disconnected) || (e.Transport.State == ObleMex.Rfid.AsciiProtocol.Transports.ConnectionState.Lost))
                {
                    // Runs the base sequence: Disconnecting and Disconnected events, then the
                    // transport is disposed.
                    this.Disconnect();
                }

                // The reader can no longer be seen
                if (e.Transport.State == ObleMex.Rfid.AsciiProtocol.Transports.ConnectionState.NotAvailable)
                {
                    this.Disconnect();
                }
            }
        }
    }
}
