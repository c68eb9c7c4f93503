namespace ObleMex.Rfid.AsciiProtocol.Extensions
{
    using System;
    using System.Collections.Generic;
    using System.Threading.Tasks;
    using ObleMex.Rfid.AsciiProtocol.Transports;

    /// <summary>
    /// The purpose of this class is to abstract the connection handling from the application
    /// specific mechanisms.
    /// </summary>
    public abstract class ReaderConnectionManagerBase : IReaderConnectionManager
    {
        /// <summary>
        /// Set on the first Dispose. Later calls do nothing.
        /// </summary>
        private bool disposed;
        private ReaderConnectionState connectionState;
        /// <summary>
        /// Guards only connectionState. ConnectedReader and ConnectionTransport are set without it.
        /// </summary>
        private object syncLock = new object();

        /// <summary>
        /// Notify that the ConnectedReader has changed.
        /// </summary>
        public event EventHandler ConnectionStateChanged;

        /// <summary>
        /// Gets a value indicating whether the connection is active between the host and the reader.
        /// </summary>
        public bool IsConnected => (this.ConnectionState == ReaderConnectionState.Connected);

        /// <summary>
        /// Gets the reader that this host is connected to.
        /// </summary>
        /// <value>Interrogate this for the connected reader's display name etc.</value>
        public INamedReader ConnectedReader { get; private set; }

        /// <summary>
        /// Gets the connection state.
        /// </summary>
        public ReaderConnectionState ConnectionState
        {
            get
            {
                lock (this.syncLock)
                {
                    return this.connectionState;
                }
            }

            protected set
            {
                lock (this.syncLock)
                {
                    this.connectionState = value;
                }
            }
        }

        /// <summary>
        /// Gets or sets the active transport used for the connection between the host and the reader.
        /// </summary>
        public IAsciiSerialTransport ConnectionTransport { get; protected set; }

        /// <summary>
        /// Connect to the given reader.
        /// </summary>
        /// <param name="target">The reader to connect to.</param>
        public virtual async Task ConnectAsync(INamedReader target)
        {
            try
            {
                // Only a Connected manager is disconnected first. A Connecting or Disconnecting
                // one is not.
                if (this.IsConnected)
                {
                    this.Disconnect();
                }

                // Connecting
                this.ConnectionState = ReaderConnectionState.Connecting;
                // Subscribers see Connecting, with the target, before the connect work starts.
                this.OnConnectionChanged(target, this.ConnectionState);

                // Allow implementation to perform its action
                this.ConnectionTransport = await this.PerformConnectAsync(target);

                // Connected
                this.ConnectionState = ReaderConnectionState.Connected;
                // Set only after PerformConnectAsync returns, so a failed attempt leaves it
                // unchanged.
                this.ConnectedReader = target;
            }
            catch (Exception)
            {
                // Connection failed
                this.ConnectionState = ReaderConnectionState.Disconnected;
                // Rethrows with the original stack after the state is set to Disconnected.
                throw;
            }
            finally
            {
                // Runs on success and on failure, so the second event reports Connected or
                // Disconnected.
                this.OnConnectionChanged(target, this.ConnectionState);
            }
        }

        /// <summary>
        /// Disconnect the current connected reader.
        /// </summary>
        public virtual void Disconnect()
        {
            // Runs while the state is not Disconnected or a reader is still held. A repeat call
            // after it finishes does nothing.
            if ((this.ConnectionState != ReaderConnectionState.Disconnected) || (this.ConnectedReader != null))
            {
                // Captured before clearing, so both events name the reader being dropped.
                INamedReader oldReader = this.ConnectedReader;

                // Disconnecting
                this.ConnectionState = ReaderConnectionState.Disconnecting;
                this.OnConnectionChanged(oldReader, this.ConnectionState);

                try
                {
                    // Allow implementation to perform their action
                    this.PerformDisconnect();
                }
                finally
                {
                    // The reader is cleared and Disconnected raised even if PerformDisconnect
                    // throws. That exception still propagates.
                    this.ConnectedReader = null;
                    this.ConnectionState = ReaderConnectionState.Disconnected;

                    this.OnConnectionChanged(oldReader, this.ConnectionState);
                }
            }
        }

        /// <summary>
        /// Ensure references, such as events, are released.
        /// </summary>
        public void Dispose()
        {
            this.Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Register for the reader list.
        /// </summary>
        public abstract void AddNewReader();

        /// <summary>
        /// Get the list of readers discovered.
        /// </summary>
        /// <returns>The list of discovered readers.</returns>
        public abstract Task<IEnumerable<INamedReader>> ListAvailableReadersAsync();

        /// <summary>
        /// Let the user see and change the configuration.
        /// </summary>
        public abstract void ShowSettings();

        /// <summary>
        /// Implementation specific connect engine.
        /// </summary>
        protected abstract Task<IAsciiSerialTransport> PerformConnectAsync(INamedReader target);

        /// <summary>
        /// Implementation specific disconnect engine.
        /// </summary>
        protected virtual void PerformDisconnect()
        {
            // Release transport
            var oldTransport = this.ConnectionTransport;
            // Cleared before Dispose, so ConnectionTransport does not show a transport that is
            // being disposed.
            this.ConnectionTransport = null;
            if (oldTransport != null)
            {
                oldTransport.Dispose();
            }
        }

        /// <summary>
        /// Ensure references, such as events, are released.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (!this.disposed)
            {
                // Disconnect runs only for the disposing true call, not for disposing false.
                if (disposing)
                {
                    this.Disconnect();
                }

                this.disposed = true;
            }
        }

        /// <summary>
        /// Raise the Connection state changed event.
        /// </summary>
        /// <param name="reader">The reader affected.</param>
        /// <param name="state">The current state.</param>
        protected virtual void OnConnectionChanged(INamedReader reader, ReaderConnectionState state)
        {
            // Handlers run synchronously on the caller's thread, inside ConnectAsync and
            // Disconnect.
            this.ConnectionStateChanged?.Invoke(this, new ConnectionStateChangedEventArgs(reader, state));
        }
    }
}
