/*
 * Models one reader transport as a connection-state machine. ConnectAsync, Disconnect, the Added
 * and Removed notifications and connection loss all go through ChangeStatus, which applies the new
 * ConnectionState at once or, while suspended, holds it until Resume. Applying a state through the
 * State setter raises StateChanged, updates IsConnected and then calls the weakly held
 * ChangeAnnouncer, so the owning enumerator can pass the change on. A subclass supplies the real
 * link by overriding CreateConnectionAsync. The open connection is kept in Connection and its
 * ConnectionLost event is watched until CloseTransport or Disconnect drops it.
 */
using System;
using System.Threading.Tasks;
using ObleMex.Rfid.AsciiProtocol.Extensions;
using ObleMex.Rfid.AsciiProtocol.Transports;

namespace ObleMex.Rfid.AsciiProtocol.Platforms
{
    public abstract class AsciiTransport : NamedReader, IAsciiTransport
    {
        private WeakReference<Action<IAsciiTransport>> announceChanged = new WeakReference<Action<IAsciiTransport>>(null);

        /// <summary>
        /// Declare the enumerator maintaining this transport, allowing for announcement.
        /// </summary>
        /// <param name="enumerator">Typically this value will be an IAsciiTransportEnumerator subclass but this
        /// is not strictly enforced.
        /// </param>
        /// <remarks>Framework managers hold a weak reference to avoid orphaned object issues with
        /// enumerators referred to by the transports they maintain.</remarks>
        public Action<IAsciiTransport> ChangeAnnouncer
        {
            get
            {
                // TryGetTarget leaves change null when no announcer was set or the target has been
                // collected, so callers must test for null.
                Action<IAsciiTransport> change = null;
                this.announceChanged.TryGetTarget(out change);
                return change;
            }

            set
            {
                this.announceChanged.SetTarget(value);
            }
        }

        protected AsciiTransport(PhysicalTransport physical, string id)
        {
            // An empty id is rejected the same as null; physical is stored without a check.
            if (string.IsNullOrEmpty(id))
            {
                throw new ArgumentNullException("id");
            }

            this.Id = id;
            this.Physical = physical;
        }

        public event EventHandler<TransportStateChangedEventArgs> StateChanged;

        public IAsciiConnection Connection
        {
            get
            {
                return this.connection;
            }

            private set
            {
                this.Set(ref this.connection, value);
            }
        }

        public string Id
        {
            get;
            private set;
        }

        public bool IsConnected
        {
            get;
            private set;
        }

        public ConnectionState State
        {
            get
            {
                return this.state;
            }

            private set
            {
                // Captured before the change so that IsConnected is notified only when crossing
                // into or out of Connected, e.g. Connecting to Connected or Connected to Lost, but
                // not Available to Disconnected.
                var wasConnected = this.State == ConnectionState.Connected;
                // Nothing below runs when Set reports no change, so writing the current state
                // again raises no events.
                if (this.Set(ref this.state, value))
                {
                    // Keeps pendingState equal to the applied state, so a later Resume does not
                    // replay an older pending value.
                    this.pendingState = value;
                    this.RaiseStateChanged();
                    this.IsConnected = this.State == ConnectionState.Connected;
                    if (this.IsConnected != wasConnected)
                    {
                        this.RaisePropertyChanged("IsConnected");
                    }

                    // The announcer is called last, after StateChanged and the IsConnected update,
                    // so it sees the final values.
                    this.AnnounceConnectionStateChanged();
                }
            }
        }

        public PhysicalTransport Physical
        {
            get;
            private set;
        }

        /// <summary>
        /// Transport has been added
        /// </summary>
        public virtual void Added()
        {
            if (this.State != ConnectionState.Connected)
            {
                this.ChangeStatus(ConnectionState.Available);
            }
        }

        /// <summary>
        /// Transport has been Removed
        /// </summary>
        public virtual void Removed()
        {
            // either we disconnected
            if (this.State == ConnectionState.Connected)
            {
                // Lost marks the drop of an open connection; a transport that was not connected
                // becomes NotAvailable instead.
                this.ChangeStatus(ConnectionState.Lost);
            }
            else
            {
                this.ChangeStatus(ConnectionState.NotAvailable);
            }

            this.CloseTransport();
        }

        public virtual void Resume()
        {
            this.suspended = false;
            // Applies whatever ChangeStatus recorded while suspended; if that equals the current
            // state, nothing is raised.
            this.State = this.pendingState;
        }

        public virtual void Suspend(bool maintainConnection)
        {
            if (!maintainConnection)
            {
                if (this.State == ConnectionState.Connected)
                {
                    this.ChangeStatus(ConnectionState.Lost);
                }

                this.CloseTransport();
            }

            // Set last, so the suspend's own Lost is announced at once; later changes wait for Resume.
            this.suspended = true;
        }

        /// <summary>
        /// Connect to this transport.
        /// </summary>
        /// <returns>The asynchronous connection. The connection is open.</returns>
        public async Task<IAsciiConnection> ConnectAsync()
        {
            // An existing connection is returned as is, so repeated calls neither reconnect nor
            // change the state.
            if (this.Connection == null)
            {
                if (!this.IsConnectAllowed())
                {
                    throw new Exception(string.Format("Cannot connect to transport in \"{0}\" state.", this.State));
                }

                this.ChangeStatus(ConnectionState.Connecting);
                try
                {
                    var connection = await this.CreateConnectionAsync();
                    connection.ConnectionLost += this.Transport_ConnectionLost;

                    /// Now we force the synchronous connect.
                    this.Connection = connection;
                    // Connection is set before the Connected status, so handlers of that change
                    // can already read it.
                    this.ChangeStatus(ConnectionState.Connected);
                }
                catch (Exception)
                {
                    // Any failure, including the NotSupportedException of the default
                    // CreateConnectionAsync, leaves the state Disconnected and is rethrown to the
                    // caller.
                    this.ChangeStatus(ConnectionState.Disconnected);
                    throw;
                }
            }

            return this.Connection;
        }

        protected virtual bool IsConnectAllowed()
        {
            return true;
        }

        public void Disconnect()
        {
            var connection = this.Connection;
            if (connection != null)
            {
                this.ChangeStatus(ConnectionState.Disconnecting);
                try
                {
                    // Connection is cleared before disposal, and the finally sets Disconnected
                    // even if Dispose throws.
                    this.Connection = null;
                    connection.Dispose();
                }
                finally
                {
                    this.ChangeStatus(ConnectionState.Disconnected);
                }
            }
        }

        /// <summary>
        /// Called by the enumerator when a transport with the same Id is reported again; the base
        /// ignores the newcomer.
        /// </summary>
        public virtual void Merge(AsciiTransport transport)
        {
        }

        protected void ChangeStatus(ConnectionState pendingStatus)
        {
            // The request is always recorded, so the latest call wins when several arrive during a
            // suspension.
            this.pendingState = pendingStatus;
            // While suspended the change is only held; Resume applies and announces it.
            if (!this.suspended)
            {
                this.State = this.pendingState;
            }
        }

        protected virtual async Task<IAsciiConnection> CreateConnectionAsync()
        {
            await Task.Delay(0);
            throw new NotSupportedException("This connection does not support connecting out to a reader");
        }

        protected virtual void CloseTransport()
        {
            var connection = this.Connection;
            // The field is cleared before the handler is detached and the connection disposed, so
            // Connection reads null from here on.
            this.Connection = null;

            if (connection != null)
            {
                connection.ConnectionLost -= this.Transport_ConnectionLost;
                connection.Dispose();
            }
        }

        protected virtual void RaiseStateChanged()
        {
            this.StateChanged?.Invoke(this, new TransportStateChangedEventArgs(this));
        }

        protected virtual void AnnounceConnectionStateChanged()
        {
            var announce = this.ChangeAnnouncer;
            if (announce != null)
            {
                announce(this);
            }
        }

        /// <summary>
        /// Connection has been lost
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Transport_ConnectionLost(object sender, EventArgs e)
        {
            // Only the connection currently held is closed; a lost event from a connection that
            // was already replaced is just unsubscribed.
            var connection = sender as IAsciiConnection;
            connection.ConnectionLost -= this.Transport_ConnectionLost;
            if (this.Connection == sender)
            {
                // Lost is reported only when the transport was Connected; in other states the
                // close happens without a status change.
                if (this.State == ConnectionState.Connected)
                {
                    this.ChangeStatus(ConnectionState.Lost);
                }

                this.CloseTransport();
            }
        }

        public override string ToString()
        {
            return string.Format("AsciiTransport {0}, {1}, {2}", this.DisplayName, this.DisplayInfoLine, this.State);
        }

        /// <summary>
        /// pendingState is the last status asked for through ChangeStatus and state is the applied
        /// one; they differ only while suspended.
        /// </summary>
        private IAsciiConnection connection;
        protected bool suspended;
        private ConnectionState pendingState;
        private ConnectionState state;
    }
}
