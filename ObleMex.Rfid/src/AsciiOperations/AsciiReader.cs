/*
 * Drives a reader over the ASCII protocol: an AsciiCommander sends commands on a chosen transport,
 * and a list of ReaderOperation objects is told when that connection comes and goes. RefreshAsync
 * picks the best connected transport, identifies the device through the commander, and then
 * ConnectAsync makes it active, wakes every enabled operation and sets switch reporting. Switch
 * press and release events from the commander start and stop the operations bound to trigger index
 * 1 or 2. Operations are created on demand by a static factory keyed by interface type. The
 * operations and transports lists each have their own lock, and every await happens after a
 * snapshot is copied out of the lock.
 */
namespace ObleMex.Rfid.AsciiOperations
{
    using AsciiProtocol;
    using AsciiProtocol.Commands;
    using AsciiProtocol.Extensions;
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Threading.Tasks;
    using AsciiProtocol.Transports;

    public class AsciiReader : IReaderReaderOperation, IReader, IAsciiReader, IDisposable
    {
        #region Members

        /// <summary>
        /// Set by the first Dispose call, so any later call does nothing.
        /// </summary>
        private bool disposed;
        /// <summary>
        /// Switch reporting mode the reader last confirmed; it is changed only after a successful
        /// SwitchActionCommand.
        /// </summary>
        private bool switchStateAsynchronous;
        /// <summary>
        /// Guarded by syncOperations; operations are added only while in the Disabled state.
        /// </summary>
        private readonly List<ReaderOperation> operations = new List<ReaderOperation>();
        private readonly object syncOperations = new object();
        private readonly AsciiCommander commander;
        private SwitchAsynchronousResponder switchResponder;
        /// <summary>
        /// Guarded by syncTransports; each Id appears at most once.
        /// </summary>
        private readonly List<IAsciiTransport> transports = new List<IAsciiTransport>();
        private readonly object syncTransports = new object();
        private readonly AsciiReaderConfiguration readerConfiguration = new AsciiReaderConfiguration();

        #endregion Members

        public AsciiReader()
        {
            commander = new AsciiCommander();
            commander.AddResponder(new LoggerResponder(LogAsciiLine));
            commander.AddResponder(new SynchronousDispatchResponder());
            // Kept in a field so its SwitchStateChanged event can drive the trigger-bound
            // operations.
            commander.AddResponder(this.switchResponder = new SwitchAsynchronousResponder());
            this.switchResponder.SwitchStateChanged += Switch_StateChanged;
        }

        public IEnumerable<IReaderOperation> Operations { get { return operations; } }

        public IAsciiTransport ActiveTransport { get; private set; }

        public IReaderConfiguration Configuration
        {
            get
            {
                return readerConfiguration;
            }
        }

        public bool IsConnected
        {
            get
            {
                return commander.IsConnected;
            }
        }

        /// <summary>
        /// The getter returns null if no LoggerResponder is in the chain. The setter uses Single,
        /// so it throws if there is none or if AddResponder has put a second one in the chain.
        /// </summary>
        public Action<string> ResponseLog
        {
            get
            {
                // Get first LoggerResponder
                return commander.ResponderChain.OfType<LoggerResponder>().FirstOrDefault()?.LoggerMethod;
            }
            set
            {
                commander.ResponderChain.OfType<LoggerResponder>().Single().LoggerMethod = value;
            }
        }

        public string SerialNumber
        {
            get
            {
                return readerConfiguration.SerialNumber;
            }
        }


        public IEnumerable<IAsciiTransport> Transports { get { return transports; } }

        #region Transport Operations

        /// <summary>
        /// Add any transport that may or may not connect to a device. Transports are 
        /// identified by their Id. If another transport already exists with a matching Id,
        /// the supplied transport is ignored.
        /// </summary>
        /// <param name="transport">An active transport</param>
        public void AddTransport(IAsciiTransport transport)
        {
            lock (syncTransports)
            {
                // A transport whose Id is already listed is dropped silently, even if it is a
                // different object.
                if (transports.Where( x => x.Id == transport.Id ).FirstOrDefault() == null)
                {
                    transports.Add(transport);
                }
            }
        }

        /// <summary>
        /// Remove a transport.
        /// </summary>
        /// <param name="transport"></param>
        public void RemoveTransport(IAsciiTransport transport)
        {
            lock (syncTransports)
            {
                transports.Remove(transport);
            }
        }

        #endregion Transport Operations

        #region Operation Operations

        /// <summary>
        /// Find the first operation that matches the provided type, or create one.
        /// </summary>
        /// <typeparam name="TOperation">The type of operation interface to use to search for or create the operation class.</typeparam>
        /// <returns>mplementation of the interface</returns>
        public TOperation OperationOfType<TOperation>()
            where TOperation:IReaderOperation
        {
            TOperation op = default(TOperation);
            lock (syncOperations)
            {
                // OfType matches on the runtime type, so an existing instance is found whether
                // TOperation is an interface or a concrete class.
                op = this.operations.OfType<TOperation>().FirstOrDefault();
                if (op == null)
                {
                    // The factory is keyed by the exact type and holds only the registered
                    // interfaces, so for any other type it returns default and nothing is added.
                    // For example, the first OperationOfType<IReaderOperationInventory>() call
                    // creates an AsciiOperationInventory, and later calls return that same
                    // instance.
                    op = AsciiOperations.Make<TOperation>();
                    if (op != null)
                    {
                        // Runs inside syncOperations; AddOperation takes the same lock again, and
                        // Monitor locks allow that re-entry. A new operation must come out
                        // Disabled, otherwise AddOperation throws.
                        this.AddOperation(op);
                    }
                }
            }

            return op;
        }

        #endregion Operation Operations

        #region External API

        /// <summary>
        /// Call RefreshAsync to identify the device on any available transport and connect to it
        /// </summary>
        /// <returns></returns>
        public async Task RefreshAsync()
        {
            IAsciiTransport priorityTransport;
            lock (syncTransports)
            {
                // Only transports that are already connected are candidates. OrderByDescending is
                // stable, so among equal Physical values the one added first wins.
                priorityTransport = transports.Where(x => x.State == ConnectionState.Connected)
                    .OrderByDescending(x => x.Physical)
                    .FirstOrDefault();
            }
            if (priorityTransport != null)
            {
                // Identify assumes activeTransport
                commander.Transport = (AsciiProtocol.IAsciiSerialTransport)priorityTransport.Connection;
                // Identification runs before any ActiveTransport is set. It goes through
                // ExecuteInternalAsync, which needs only the commander's transport and not a
                // connected ActiveTransport.
                if (await this.IdentifyAsync())
                {
                    await this.ConnectAsync(priorityTransport);
                }
            }
        }

        /// <summary>
        /// Connect to the supplied transport
        /// </summary>
        /// <returns></returns>
        public async Task ConnectAsync(IAsciiTransport transport)
        {
            if (transport == null)
            {
                throw new ArgumentNullException("transport");
            }

            // Calling again with the active transport skips the disconnect and only re-runs the
            // connected setup below.
            if (this.ActiveTransport != transport)
            {
                await this.DisconnectAsync();

                this.ActiveTransport = transport;
                this.ActiveTransport.StateChanged += Transport_StateChanged;
                // A new connection may reach a device with reset settings, so switch reporting is
                // sent again below.
                this.switchStateAsynchronous = false;
            }

            if (this.ActiveTransport.State == ConnectionState.Connected)
            {
                IEnumerable<ReaderOperation> enabledOperations;
                // The list is copied inside the lock because the awaits below cannot run inside
                // it, and operations may change meanwhile.
                lock (this.syncOperations)
                {
                    enabledOperations = operations.Where(op => op.State != ReaderOperationState.Disabled)
                        .ToList();
                }

                foreach (var op in enabledOperations)
                {
                    await op.EnabledConnectedAsync();
                }

                // Runs after the operations are set up, so the switch reporting mode matches the
                // operations enabled at this point.
                await UpdateTriggersConfigurationAsync();
            }
        }

        /// <summary>
        /// Disconnect from any active transport.
        /// </summary>
        /// <returns></returns>
        public async Task DisconnectAsync()
        {
            if (this.ActiveTransport != null)
            {
                // Unhooked first so that Disconnect below does not re-enter Transport_StateChanged
                // for this transport.
                ActiveTransport.StateChanged -= Transport_StateChanged;
                if (this.ActiveTransport.State == ConnectionState.Connected)
                {
                    IEnumerable<ReaderOperation> enabledOperations;
                    lock (this.syncOperations)
                    {
                        enabledOperations = operations.Where(op => op.State != ReaderOperationState.Disabled)
                            .ToList();
                    }

                    foreach (var op in enabledOperations)
                    {
                        // Operations are notified while the link is still up, before the transport
                        // is disconnected.
                        await op.DisabledDisconnectedAsync();
                    }

                    this.ActiveTransport.Disconnect();
                }

                // Cleared even when the transport was not connected.
                this.ActiveTransport = null;
            }
        }

        public void AddResponder(IAsciiCommandResponder responder)
        {
            commander.AddResponder(responder);
        }

        public async Task ExecuteAsync(AsciiProtocol.Commands.AsciiCommandBase command)
        {
            // Discard previous response messages
            command.Responder.ClearLastResponse();

            // Both the commander and the active transport must report a connection; otherwise the
            // command is not sent and its response stays cleared. Any exception from the send is
            // swallowed, so the caller has to check command.Response.
            if (this.IsConnected && this.ActiveTransport != null
                && this.ActiveTransport.State == ConnectionState.Connected)
            {
                try
                {
                    await commander.ExecuteCommandAsync(command, command.Responder);
                }
                catch (Exception )
                {
                }
            }
        }

        public void RemoveResponder(IAsciiCommandResponder responder)
        {
            commander.RemoveResponder(responder);
        }


        #endregion External API

        #region Operation Support

        /// <summary>
        /// Add a new operation or request for results from the reader.
        /// </summary>
        /// <param name="operation"></param>
        public void AddOperation(IReaderOperation operation)
        {
            if (operation == null)
            {
                throw new ArgumentNullException("operation");
            }

            // The checks run in order: null, then state, then the concrete type, each with its own
            // exception.
            if (operation.State != ReaderOperationState.Disabled)
            {
                throw new ArgumentException("An operation must be in the disabled state to be added to a reader. It can only be enabled once added.", "operation");
            }

            var readerOperation = operation as ReaderOperation;
            if ( readerOperation == null )
            {
                throw new ArgumentException("operation should be a ReaderOperation");
            }

            lock (syncOperations)
            {
                // Ensuure operation identifier or object is unique for this reader
                var existingOperation = operations.Where(op => op == operation || op.Identifier == operation.Identifier)
                        .FirstOrDefault();

                if (existingOperation == null)
                {
                    // Added(this) runs before the list insert, while the lock is still held.
                    readerOperation.Added(this);
                    this.operations.Add(readerOperation);
                }
            }
        }

        /// <summary>
        /// Remove an operation from the list of operations if the results are no
        /// longer needed. An operation MUST be disabled BEFORE it is removed.
        /// </summary>
        /// <param name="operationIdentifier"></param>
        public IReaderOperation RemoveOperation(string operationIdentifier)
        {
            ReaderOperation op;
            lock (this.syncOperations)
            {
                // Returns null when no operation has the identifier. If the operation is not
                // disabled, it throws and the operation stays in the list.
                op = this.operations.Where(x => x.Identifier == operationIdentifier).FirstOrDefault();
            }
            if (op != null)
            {
                if (op.State != ReaderOperationState.Disabled)
                {
                    throw new InvalidOperationException("An operation must be disabled before it can be removed from a reader");
                }

                op.Removed();
                lock (this.syncOperations)
                {
                    this.operations.Remove(op);
                }
            }

            return op;
        }

        /// <summary>
        /// Called when an operation's enabled state changes, so switch reporting follows the set of
        /// enabled operations.
        /// </summary>
        public async Task OperationEnabledChangedAsync()
        {
            await UpdateTriggersConfigurationAsync();
        }

        public async Task ExecuteAsync(TagAccessFilterFields accessFilterFields, Action<TransponderData, bool> transponderReceived  )
        {
            TranspondersCommandBase command;
            // A null Access gives a plain inventory built from the filter and report fields;
            // otherwise a tag access command is built.
            if (accessFilterFields.Access == null)
            {
                command = new TagFilterFields(accessFilterFields.Filter, accessFilterFields.Report).ToInventory(this.Configuration);
            }
            else
            {
                command = accessFilterFields.ToTagAccessCommand(this.readerConfiguration);
            }

            (command.Responder as AsciiTransponderResponder).TransponderReceived = transponderReceived;
            // The command's responder must be an AsciiTransponderResponder, otherwise setting the
            // callback above throws. Each transponder is passed to the callback together with a
            // flag from the responder.
            await this.ExecuteAsync(command);
        }
        #endregion Operation Support

        #region Operation Factory
        static object syncFactory = new object();
        static OperationFactory asciiOperations = null;
        /// <summary>
        /// Maps a requested type to a delegate that builds a new instance, so each Make call
        /// returns a fresh object.
        /// </summary>
        class OperationFactory
        {
            IDictionary<Type, Delegate> factories;
            
            public OperationFactory()
            {
                factories = new Dictionary<Type, Delegate>();
            }
            
            public void Register<TInterface, TClass>()
                where TClass : TInterface, new()
            {
                this.Register<TInterface>(()=>new TClass());
            }

            public void Register<TClass>( Func<TClass> factory  )
            {
                if (factory == null)
                {
                    throw new ArgumentNullException("factory");
                }
                // Dictionary.Add throws ArgumentException if the type is already registered.
                factories.Add(typeof(TClass), factory);
            }

            public TClass Make<TClass>()
            {
                TClass op = default(TClass);
                Type type = typeof(TClass);
                if (factories.ContainsKey(type))
                {
                    // DynamicInvoke calls the stored Func with no arguments; an unregistered type
                    // gives default(TClass), which is null for interfaces.
                    op = (TClass)factories[type].DynamicInvoke();
                }
                return op;
            }
        }

        static OperationFactory AsciiOperations
        {
            get
            {
                if (asciiOperations == null)
                {
                    lock (syncFactory)
                    {
                        if (asciiOperations == null)
                        {
                            // Published only once every factory is registered, so a caller that
                            // skips the lock never sees a partly built registry.
                            var factory = new OperationFactory();
                            // Seven interfaces are registered, each mapped to a class with a
                            // parameterless constructor.
                            factory.Register<IReaderOperationBarcode, AsciiOperationBarcode>();
                            factory.Register<IReaderOperationBatteryStatus, AsciiOperationBatteryStatus>();
                            factory.Register<IReaderOperationFindTag, AsciiOperationFindTag>();
                            factory.Register<IReaderOperationHostBarcode, AsciiOperationHostBarcode>();
                            factory.Register<IReaderOperationInventory, AsciiOperationInventory>();
                            factory.Register<IReaderOperationTransponders, ReaderOperationTransponders>();
                            factory.Register<IReaderOperationTranspondersAccess, ReaderOperationTranspondersAccess>();
                            asciiOperations = factory;
                        }
                    }
                }

                return asciiOperations;
            }
        }

        #endregion Operation Factory

        #region Implementation

        #region IDisposable
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
            if (!disposed)
            {
                // The commander is disposed only on an explicit Dispose and not from a finalizer
                // path.
                if (disposing)
                {
                    commander.Dispose();
                }

                disposed = true;
            }
        }
        #endregion IDisposable

        /// <summary>
        /// Unlike the public ExecuteAsync, this needs only a transport on the commander, which lets
        /// IdentifyAsync run before ConnectAsync sets ActiveTransport.
        /// </summary>
        private async Task ExecuteInternalAsync(AsciiProtocol.Commands.AsciiCommandBase command)
        {
            command.Responder.ClearLastResponse();
            if (this.commander.Transport != null)
            {
                try
                {
                    await commander.ExecuteCommandAsync(command, command.Responder);
                }
                catch (Exception)
                {
                }
            }
        }

        private async Task<bool> IdentifyAsync()
        {
            var versionInformation = 
                new AsciiProtocol.Commands.VersionInformationCommand() 
                { 
                    MaxSynchronousWait = new TimeSpan(0, 0, 10)
                };
            var regionInformation =
                new AsciiProtocol.Commands.ShowRegionCommand() 
                {
                    ReadParameters = true
                };
            try
            {
                await this.ExecuteInternalAsync(versionInformation);
                await this.ExecuteInternalAsync(regionInformation);
            }
            catch (ObjectDisposedException)
            {
            }
            catch (Exception)
            {
            }

            // The device counts as identified only when the version command succeeded; the region
            // command's result is passed on either way.
            if (versionInformation.Response.IsSuccessful)
            {
                this.readerConfiguration.Update(versionInformation, regionInformation);
            }

            return versionInformation.Response.IsSuccessful;
        }

        private async Task UpdateTriggersConfigurationAsync()
        {
            bool asyncTriggerRequired;
            lock (this.syncOperations)
            {
                // Trigger events are required when at least one operation uses a switch trigger
                asyncTriggerRequired = operations.Where(op => op.State != ReaderOperationState.Disabled && op.TriggerIndex > 0).FirstOrDefault() != null;
            }

            // The command is sent only when the required mode differs from the mode last
            // confirmed.
            if (switchStateAsynchronous != asyncTriggerRequired)
            {
                var command = new SwitchActionCommand() 
                { AsynchronousReportingEnabled = asyncTriggerRequired ? TriState.Enabled : TriState.Disabled };
                // Goes through the public ExecuteAsync, so nothing is sent unless the active
                // transport is connected. The cached flag is updated only on success, so a failed
                // change is tried again on the next update.
                await ExecuteAsync(command);
                if (command.Response.IsSuccessful)
                {
                    switchStateAsynchronous = asyncTriggerRequired;
                }
            }
        }

        private void LogAsciiLine(string line)
        {
        }


        /// <summary>
        /// Async void because it is an event handler; exceptions from StopAsync are not returned to
        /// the responder.
        /// </summary>
        private async void Switch_StateChanged(object sender, SwitchStateEventArgs e)
        {
            IEnumerable<ReaderOperation> switchTriggerOperations = new ReaderOperation[0];
            lock (this.syncOperations)
            {
                // SinglePress selects index 1 and DoublePress selects index 2. Released selects
                // every trigger-bound operation, because it may end either kind of press. Any
                // other state leaves the selection empty.
                switch (e.State)
                {
                    case SwitchState.DoublePress:
                        switchTriggerOperations = operations.Where(x => x.TriggerIndex == 2).ToList();
                        break;

                    case SwitchState.Released:
                        switchTriggerOperations = operations.Where(op => op.TriggerIndex > 0).ToList();
                        break;

                    case SwitchState.SinglePress:
                        switchTriggerOperations = operations.Where(op => op.TriggerIndex == 1).ToList();
                        break;
                }
            }

            foreach (var op in switchTriggerOperations)
            {
                // A release stops only Active operations and a press starts only Inactive ones, so
                // operations in any other state are left alone.
                if (e.State == SwitchState.Released)
                {
                    if (op.State == ReaderOperationState.Active)
                    {
                        await op.StopAsync();
                    }
                }
                else
                {
                    if (op.State == ReaderOperationState.Inactive)
                    {
                        // StartSafe is not awaited, so the presses do not wait for each other's
                        // operations to start.
                        op.StartSafe();
                    }
                }
            }
        }

        private void Transport_StateChanged(object sender, AsciiProtocol.Transports.TransportStateChangedEventArgs e)
        {
            switch(e.Transport.State)
            {
                // Connections are taken up through ConnectAsync, so a Connected event needs no
                // action here.
                case ConnectionState.Connected:
                    break;

                case ConnectionState.Disconnected:
                case ConnectionState.Faulted:
                    // Events from transports other than the active one are ignored. For the active
                    // one, only the subscription and the reference are dropped; the operations are
                    // not called here.
                    if (this.ActiveTransport == e.Transport)
                    {
                        // connection must have been broken!  
                        this.ActiveTransport.StateChanged -= Transport_StateChanged;
                        this.ActiveTransport = null;
                    }
                    break;
            }
        }

        #endregion Implementation
    }
}
