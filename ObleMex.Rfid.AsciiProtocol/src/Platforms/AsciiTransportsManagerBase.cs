/*
 * Collects transport enumerators and turns their per-transport announcements into one
 * TransportChanged event. AddEnumerator installs FireTransportChanged as each enumerator's
 * announcer, and disposal tears down the Bluetooth security object and every enumerator.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using ObleMex.Rfid.AsciiProtocol.Extensions;
using ObleMex.Rfid.AsciiProtocol.Transports;

namespace ObleMex.Rfid.AsciiProtocol.Platforms
{
    public abstract class AsciiTransportsManagerBase : IAsciiTransportsManager, INotifyTransportChanged
    {
        private bool disposed = false;

        protected AsciiTransportsManagerBase(IBluetoothSecurity bluetoothSecurity)
        {
            // Construction fails without a Bluetooth security object, which is then exposed
            // unchanged through BluetoothSecurity.
            if (bluetoothSecurity == null)
            {
                throw new ArgumentNullException("bluetoothSecurity");
            }

            this.BluetoothSecurity = bluetoothSecurity;
            this.TransportEnumerators = new List<IAsciiTransportEnumerator2>();
        }

        public event EventHandler<TransportStateChangedEventArgs> TransportChanged;

        public IBluetoothSecurity BluetoothSecurity
        {
            get;
            private set;
        }

        public IEnumerable<IAsciiTransportEnumerator> Enumerators
        {
            get
            {
                // Exposes the same list as TransportEnumerators, typed by the base interface.
                return this.TransportEnumerators;
            }
        }

        protected IList<IAsciiTransportEnumerator2> TransportEnumerators
        {
            get;
            private set;
        }

        public void Dispose()
        {
            this.Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
            if (!this.disposed)
            {
                // Only the managed path disposes anything; the security object is disposed only
                // when it implements IDisposable.
                if (disposing)
                {
                    (this.BluetoothSecurity as IDisposable)?.Dispose();
                    foreach (var enumerator in this.TransportEnumerators)
                    {
                        enumerator.Dispose();
                        // The announcer is cleared after Dispose, so later transport changes no
                        // longer reach this manager.
                        enumerator.ChangeAnnouncer = null;
                    }
                }

                this.disposed = true;
            }
        }

        protected virtual void AddEnumerator(IAsciiTransportEnumerator2 enumerator)
        {
            if (enumerator == null)
            {
                throw new ArgumentNullException("enumerator");
            }

            // Adding an enumerator twice is ignored and does not replace its announcer.
            if(!this.TransportEnumerators.Contains(enumerator))
            {
                // The announcer is set before the enumerator is listed; AsciiTransportEnumerator
                // refuses a new announcer once it is Started or EnumerationCompleted.
                enumerator.ChangeAnnouncer = this.FireTransportChanged;
                this.TransportEnumerators.Add(enumerator);
            }
        }

        protected virtual void RaiseTransportChanged(IAsciiTransport transport)
        {
            this.TransportChanged?.Invoke(this, new TransportStateChangedEventArgs(transport));
        }

        protected virtual void FireTransportChanged(IAsciiTransport transport)
        {
            // Handlers receive the transport itself, so handlers run later on the thread pool read
            // its state at that moment, which may already have changed.
            if (transport.State == ConnectionState.Connecting || transport.State == ConnectionState.Disconnecting)
            {
                // Fire straight-away so that UI can wait while connecting.
                 this.RaiseTransportChanged(transport);
            }
            else
            {
                // We Fire async to ensure we can return from the method asap.
                // SerialTransports rely on that to be able to escape connection events properly.
                Task.Run(() => this.RaiseTransportChanged(transport));
            }
        }
    }
}
