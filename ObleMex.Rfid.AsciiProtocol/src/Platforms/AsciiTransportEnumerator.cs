/*
 * Keeps a list of transports of one kind and drives their discovery through a small state machine.
 * StartInternal calls StartWatching, marks Started and runs EnumerateExisting in the background,
 * then moves to EnumerationCompleted. StopInternal moves to Stopping, waits for that enumeration
 * and, when StopWatching agrees, moves to Stopped; an exception on either path aborts the
 * enumerator. Subclasses report discoveries through Added and Removed, which deduplicate by Id
 * under syncTransports and give each new transport a shared announcer that forwards its changes to
 * ChangeAnnouncer. SuspendWatching and ResumeWatching pause and restart watching and pass the
 * suspension on to every listed transport.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using ObleMex.Rfid.AsciiProtocol.Transports;

namespace ObleMex.Rfid.AsciiProtocol.Platforms
{
    public abstract class AsciiTransportEnumerator<TTransport> : IAsciiTransportEnumerator2
        where TTransport : AsciiTransport
    {
        private bool disposed;

        private bool watchingStarted;

        private bool watchingSuspended;

        private EnumerationState state;

        private Action<IAsciiTransport> changeAnnouncer;

        /// <summary>
        /// Held in a field for the enumerator's lifetime, because transports keep their announcer
        /// only through a weak reference and would otherwise lose it.
        /// </summary>
        private Action<IAsciiTransport> announcerForTransports;

        /// <summary>
        /// Every read and write of Transports in this class takes this lock.
        /// </summary>
        protected readonly object syncTransports = new Object();

        protected AsciiTransportEnumerator(PhysicalTransport physical)
        {
            this.Physical = physical;
            this.Transports = new List<TTransport>();
            this.announcerForTransports = (t) => this.AnnounceChanged(t);
        }

        public event EventHandler StateChanged;

        public Action<IAsciiTransport> ChangeAnnouncer
        {
            get
            {
                return this.changeAnnouncer;
            }

            set
            {
                // The announcer is fixed while watching runs; it can be replaced only outside
                // Started and EnumerationCompleted.
                if (this.State == EnumerationState.Started || this.State == EnumerationState.EnumerationCompleted)
                {
                    throw new InvalidOperationException("you cannot change the announcer while the enumerator is started");
                }

                this.changeAnnouncer = value;
            }
        }

        public bool CanShowAddNew
        {
            get;
            protected set;
        }

        public Exception AbortedException
        {
            get;
            private set;
        }

        public bool MaintainConnections
        {
            get;
            set;
        }

        public EnumerationState State
        {
            get
            {
                return this.state;
            }

            private set
            {
                // Events are raised only on a real change, so repeated writes of the same state
                // are silent.
                if (this.state != value)
                {
                    this.state = value;
                    this.RaiseStateChanged();
                }
            }
        }

        public PhysicalTransport Physical
        {
            get;
            private set;
        }

        protected bool Suspended
        {
            get;
            private set;
        }

        protected List<TTransport> Transports
        {
            get;
            private set;
        }

        private Task EnumerateTask
        {
            get;
            set;
        }

        public virtual void ShowAddNew()
        {
            throw new NotSupportedException();
        }

        public void Start()
        {
            // Start and Stop return at once; the work runs on the thread pool, and its failures
            // end in Abort, not in the caller.
            Task.Run(() => this.StartInternal(false));
        }

        public void Stop()
        {
            Task.Run(() => this.StopInternal(false));
        }

        /// <summary>
        /// If watching was off, it is started just for this call and stopped again afterwards. The
        /// result is a copy of Transports, taken under syncTransports.
        /// </summary>
        public virtual async Task<IEnumerable<IAsciiTransport>> ListAsciiTransportsAsync()
        {
            var wasStarted = this.watchingStarted;
            if (!wasStarted)
            {
                await this.StartInternal(false);
            }

            // A task made from an async lambda never reports Running; a pending one is not completed.
            var enumerateTask = this.EnumerateTask;
            if (enumerateTask != null && !enumerateTask.IsCompleted)
            {
                await enumerateTask;
            }

            if (!wasStarted)
            {
                // Only a start made by this call is undone; a watch that was already running is
                // left as it was.
                await this.StopInternal(false);
            }

            lock (this.syncTransports)
            {
                // The copy lets callers iterate while discovery keeps changing the list.
                return this.Transports.ToList();
            }
        }

        protected abstract Task EnumerateExisting();

        protected abstract void StartWatching(bool resumed);

        protected abstract bool StopWatching(bool suspended);

        protected IEnumerable<string> KnownAvailableIds()
        {
            IEnumerable<string> ids = null;
            lock (this.syncTransports)
            {
                // Lost and NotAvailable transports stay listed after Removed but are left out
                // here; the result is a snapshot list.
                ids = this.Transports.Where(x => x.State != ConnectionState.Lost && x.State != ConnectionState.NotAvailable).Select(x => x.Id).ToList();
            }

            return ids;
        }

        /// <summary>
        /// StopInternal leaves the state at Stopping when StopWatching returns false; this sets
        /// Stopped directly.
        /// </summary>
        protected void Stopped()
        {
            this.State = EnumerationState.Stopped;
        }

        protected virtual void Added(TTransport added)
        {
            // A transport already listed under the same Id is kept, so objects held by callers
            // stay valid; the newcomer is only offered to Merge.
            TTransport transport = this.FindExistingOrDefault(added.Id);
            if (transport == null)
            {
                transport = added;
                transport.ChangeAnnouncer = this.announcerForTransports;
                lock (this.syncTransports)
                {
                    this.Transports.Add(transport);
                }
            }
            else
            {
                // We, remove the added transport, but give the existing transport a chance to merge.
                transport.Merge(added);
            }

            // Runs for new and merged transports alike, moving them to Available unless they are
            // connected.
            transport.Added();
        }

        protected virtual void Removed(string transportId, bool removeFromList = false)
        {
            var transport = this.FindExistingOrDefault(transportId);
            transport?.Removed();
            // By default a removed transport stays listed as Lost or NotAvailable, so a later
            // Added with the same Id reuses it.
            if (removeFromList && transport != null)
            {
                lock (this.syncTransports)
                {
                    this.Transports.Remove(transport);
                }
            }
        }

        public void Dispose()
        {
            this.Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Abort(Exception ex)
        {
            this.State = EnumerationState.Aborted;
            this.AbortedException = ex;
            // StopWatching's result is ignored here, so the state stays Aborted.
            this.StopWatching(true);
        }

        protected virtual void AnnounceChanged(IAsciiTransport transport)
        {
            this.ChangeAnnouncer?.Invoke(transport);
        }

        protected async Task StartInternal(bool resumed)
        {
            try
            {
                if (!resumed)
                {
                    // A resumed start skips this check and leaves watchingStarted untouched, since
                    // SuspendWatching already recorded it.
                    if (this.ChangeAnnouncer == null)
                    {
                        throw new InvalidOperationException("Cannot start. ChangeAnnouncer is null (Nothing in Visual Basic)");
                    }

                    this.watchingStarted = true;
                }

                // Starting again while Started or EnumerationCompleted does nothing.
                if (this.State == EnumerationState.Started || this.State == EnumerationState.EnumerationCompleted)
                {
                    return;
                }

                if (this.State == EnumerationState.Stopping)
                {
                    // We must wait until stopping has completed before we can start watching again.
                    TimeSpan delay = TimeSpan.FromMilliseconds(200f);
                    TimeSpan total = new TimeSpan();
                    while (this.State == EnumerationState.Stopping)
                    {
                        await Task.Delay(delay);
                        total += delay;
                        // Seconds is the whole-second part: after 15 waits of 200 ms the total is
                        // 3 s, Seconds becomes 3 and the loop ends, and the start goes ahead even
                        // if the state is still Stopping.
                        if (total.Seconds > 2)
                        {
                            // Taking too long, let's stop.
                            break;
                        }
                    }
                }

                this.StartWatching(resumed);
                this.State = EnumerationState.Started;

                this.EnumerateTask = Task.Run(async () =>
                {
                    await this.EnumerateExisting();
                    // If we are still enumerating, we better declare that we are done. Checked and
                    // set in one step, so a stop begun meanwhile keeps Stopping.
                    if (Interlocked.CompareExchange(ref this.state, EnumerationState.EnumerationCompleted, EnumerationState.Started) == EnumerationState.Started)
                    {
                        // CompareExchange wrote the field directly, bypassing the State setter, so
                        // the event is raised here.
                        this.RaiseStateChanged();
                    }
                });
                await this.EnumerateTask;
            }
            catch (Exception ex)
            {
                // Failures in the announcer check, StartWatching or EnumerateExisting all end
                // here, setting Aborted and keeping the exception in AbortedException.
                this.Abort(ex);
            }
        }

        protected async Task StopInternal(bool suspended)
        {
            try
            {
                if (!suspended)
                {
                    // A suspension keeps watchingStarted true, so ListAsciiTransportsAsync and
                    // SuspendWatching still treat watching as wanted.
                    this.watchingStarted = false;
                }

                this.State = EnumerationState.Stopping;
                var enumerateTask = this.EnumerateTask;
                if (enumerateTask != null && !enumerateTask.IsCompleted)
                {
                    // Stopping waits for a running EnumerateExisting to finish rather than
                    // cancelling it.
                    await enumerateTask;
                }

                if (this.StopWatching(suspended))
                {
                    // If we are still stopping, we better declare that we are done.
                    this.State = EnumerationState.Stopped;
                }
            }
            catch (Exception ex)
            {
                this.Abort(ex);
            }
        }

        protected virtual void RaiseStateChanged()
        {
            this.StateChanged?.Invoke(this, EventArgs.Empty);
        }

        protected virtual TTransport FindExistingOrDefault(string id)
        {
            TTransport transport = default(TTransport);
            lock (this.syncTransports)
            {
                transport = this.Transports.Where(x => x.Id == id).FirstOrDefault();
            }

            return transport;
        }

        protected virtual void Dispose(bool disposing)
        {
            if (!this.disposed)
            {
                if (disposing)
                {
                    // Stop is queued, not awaited, so the transports below are marked removed
                    // while watching may still be stopping.
                    this.Stop();
                    lock (this.syncTransports)
                    {
                        foreach (var transport in this.Transports)
                        {
                            // Removed closes each transport's connection; the transports stay in
                            // the list.
                            transport.Removed();
                        }
                    }
                }

                this.disposed = true;
            }
        }

        protected virtual void SuspendWatching()
        {
            this.Suspended = true;
            // watchingSuspended remembers whether watching ran, so ResumeWatching restarts it only
            // in that case.
            if (this.watchingStarted)
            {
                this.watchingSuspended = true;
                Task.Run(() => this.StopInternal(true));
            }
            else
            {
                this.watchingSuspended = false;
            }

            lock (this.syncTransports)
            {
                foreach (var transport in this.Transports)
                {
                    // With MaintainConnections false, connected transports are reported Lost and
                    // closed before they are suspended.
                    transport.Suspend(this.MaintainConnections);
                }
            }
        }

        protected virtual void ResumeWatching()
        {
            this.Suspended = false;
            if (this.watchingSuspended)
            {
                this.watchingSuspended = false;
                // Transports are resumed after the restart is queued, and each then applies the
                // status it held while suspended.
                Task.Run(() => this.StartInternal(true));
            }

            lock (this.syncTransports)
            {
                foreach (var transport in this.Transports)
                {
                    transport.Resume();
                }
            }
        }
    }
}
