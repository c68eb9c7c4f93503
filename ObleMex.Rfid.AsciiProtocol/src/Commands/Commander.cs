/*
 * Sends command lines to a reader and passes each received line along an ordered chain of
 * responders until one consumes it. AsciiCommander hooks the current transport's Received and
 * ConnectionLost events, drains complete lines under a lock and hands each one, CR and LF trimmed,
 * to ProcessReceivedLine. During ExecuteCommand, a SynchronousDispatchResponder in the chain is
 * armed with the sent line and the command's AsciiResponder. It captures the block that starts
 * with the matching CS echo, feeds the lines that follow to that responder, and wakes the caller
 * at OK or ER. Responders further down the chain, such as the switch and logger ones, only see
 * lines that the earlier ones declined.
 */
namespace ObleMex.Rfid.AsciiProtocol.Commands
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Threading;
    using System.Threading.Tasks;

    /// <summary>
    /// Wire format: a command is one line, e.g. ".iv -x -o 20\r". The reader answers with a block of
    /// CRLF lines "CS: &lt;command line&gt;", then "XX: value" lines, ending with "OK:" or "ER: 005".
    /// Unsolicited lines: "SW: single|double|released" and trigger blocks "CS: .iv SP".
    /// </summary>
    public interface IAsciiCommander
    {
        bool IsConnected { get; }
    }

    public class AsciiCommander : IAsciiCommander, IDisposable
    {
        /// <summary>
        /// Order matters: routing stops at the first responder that returns true, so a responder
        /// added later only sees lines every earlier one declined.
        /// </summary>
        private readonly List<IAsciiCommandResponder> chain = new List<IAsciiCommandResponder>();
        /// <summary>
        /// Lets one ExecuteCommand run at a time, because the dispatcher can be armed for only one
        /// command line; a second caller waits until the first one's reply ends or its wait times
        /// out.
        /// </summary>
        private readonly SemaphoreSlim executing = new SemaphoreSlim(1, 1);
        /// <summary>
        /// Serialises Received handlers so lines from overlapping events are read and routed in
        /// arrival order.
        /// </summary>
        private readonly object syncLines = new object();
        private IAsciiSerialTransport transport;

        /// <summary>
        /// Returns a copy made under the list lock, so routing can iterate while responders are
        /// added or removed.
        /// </summary>
        public IEnumerable<IAsciiCommandResponder> ResponderChain { get { lock (chain) { return chain.ToList(); } } }

        /// <summary>
        /// Reads the field once into a local, so a ConnectionLost that clears it between the two
        /// checks cannot cause a null dereference.
        /// </summary>
        public bool IsConnected { get { var t = transport; return t != null && t.IsConnected; } }

        public IAsciiSerialTransport Transport
        {
            get { return transport; }
            // Unhooks the old transport before hooking the new one, so lines from a replaced
            // transport stop reaching the chain; setting null detaches without disposing the
            // transport.
            set
            {
                if (transport != null)
                {
                    transport.Received -= Transport_Received;
                    transport.ConnectionLost -= Transport_ConnectionLost;
                }
                transport = value;
                if (transport != null)
                {
                    transport.Received += Transport_Received;
                    transport.ConnectionLost += Transport_ConnectionLost;
                }
            }
        }

        public void AddResponder(IAsciiCommandResponder responder)
        {
            lock (chain) { chain.Add(responder); }
        }

        public void RemoveResponder(IAsciiCommandResponder responder)
        {
            lock (chain) { chain.Remove(responder); }
        }

        public Task ExecuteCommandAsync(AsciiCommandBase command, IAsciiCommandResponder responder)
        {
            // Runs the blocking ExecuteCommand on a thread-pool thread; the task finishes when the
            // synchronous wait ends, which may be a timeout rather than a reply.
            return Task.Run(() => ExecuteCommand(command, responder));
        }

        /// <summary>
        /// Uses the given responder, or the command's own when that is null, and clears its last
        /// response before sending. Without a SynchronousDispatchResponder in the chain, the line
        /// is written and the method returns at once, leaving the reply to whatever responders the
        /// chain holds. With one, the caller waits up to MaxSynchronousWait for the OK or ER line.
        /// </summary>
        public void ExecuteCommand(AsciiCommandBase command, IAsciiCommandResponder responder)
        {
            var t = transport;
            if (t == null)
            {
                throw new InvalidOperationException("No transport");
            }
            var dispatcher = ResponderChain.OfType<SynchronousDispatchResponder>().FirstOrDefault();
            var target = (responder ?? command.Responder) as AsciiResponder;
            string line = command.CommandLine();
            executing.Wait();
            try
            {
                target.ClearLastResponse();
                if (dispatcher == null)
                {
                    t.WriteLine(line + "\r");
                    return;
                }
                // Armed before the write so that a fast CS echo cannot arrive before it is
                // expected; the echo is compared with the line without its trailing carriage
                // return.
                var done = dispatcher.Expect(line, target);
                t.WriteLine(line + "\r");
                done.Wait(command.MaxSynchronousWait);
            }
            finally
            {
                // Disarms the dispatcher whether the reply came, the wait timed out or the write
                // threw, so later lines are no longer sent to this command's responder.
                dispatcher?.Expect(null, null);
                executing.Release();
            }
        }

        /// <summary>
        /// Public, so a line can be fed in without a transport; a line that no responder consumes
        /// is dropped.
        /// </summary>
        public void ProcessReceivedLine(string line)
        {
            foreach (var r in ResponderChain)
            {
                if (r.ProcessReceivedLine(line))
                {
                    break;
                }
            }
        }

        private void Transport_Received(object sender, EventArgs e)
        {
            lock (syncLines)
            {
                var t = transport;
                while (t != null && t.IsLineAvailable)
                {
                    string line = t.ReadLine();
                    if (line != null)
                    {
                        // Trimming CR and LF lets header parsing see "OK:" rather than "OK:\r".
                        ProcessReceivedLine(line.TrimEnd('\r', '\n'));
                    }
                }
            }
        }

        private void Transport_ConnectionLost(object sender, ConnectionLostEventArgs e)
        {
            // After this, IsConnected reports false and ExecuteCommand throws until a new
            // transport is set.
            this.Transport = null;
        }

        public void Dispose()
        {
            this.Transport = null;
        }
    }

    public interface IAsciiCommandResponder
    {
        /// <summary>Returns true when the line was consumed.</summary>
        bool ProcessReceivedLine(string line);
    }

    public interface IAsciiCommandSynchronousResponder : IAsciiCommandResponder
    {
        void ClearLastResponse();
    }

    public class AsciiResponse
    {
        public bool IsSuccessful { get; internal set; }
        public string ErrorCode { get; internal set; }
    }

    /// <summary>Collects one reply block (CS: … OK:/ER:) and hands each "XX: value" line to the command.</summary>
    public class AsciiResponder : IAsciiCommandSynchronousResponder
    {
        /// <summary>
        /// True from the CS line of a taken block until its OK or ER line.
        /// </summary>
        private bool capturing;

        public AsciiResponder(string commandName) { this.CommandName = commandName; }

        public string CommandName { get; }

        /// <summary>Blocks whose CS line equals this are taken; when null, any block of this command name.</summary>
        public string MatchCommandLine { get; set; }

        public AsciiResponse Response { get; private set; } = new AsciiResponse();

        public Action<string, string> LineReceived { get; set; }

        internal Action Completed { get; set; }

        /// <summary>
        /// When true, ProcessReceivedLine never starts a block itself; the dispatcher does the
        /// matching and calls Consume.
        /// </summary>
        internal bool Synchronous { get; set; }

        public void ClearLastResponse()
        {
            this.Response = new AsciiResponse();
            this.capturing = false;
            OnCleared();
        }

        protected virtual void OnCleared() { }

        public bool ProcessReceivedLine(string line)
        {
            // The header is the two characters before a colon at index 2, so "EP: 3000AB" gives
            // "EP" and "3000AB". A line of another shape gets an empty header but is still
            // consumed as a data line during a block.
            string header = line.Length >= 3 && line[2] == ':' ? line.Substring(0, 2) : string.Empty;
            string value = line.Length > 3 ? line.Substring(3).Trim() : string.Empty;
            if (!capturing)
            {
                // Outside a block, only a matching CS line is taken; it starts a fresh Response
                // and clears subclass state, and any other line is left for the next responder.
                if (header != "CS" || Synchronous || !Matches(value))
                {
                    return false;
                }
                this.Response = new AsciiResponse();
                OnCleared();
                capturing = true;
                return true;
            }
            return Consume(header, value);
        }

        /// <summary>
        /// Takes the lines inside a block, from ProcessReceivedLine or from the dispatcher. OK or
        /// ER ends the block and stores success and the error code ("ER: 005" gives "005").
        /// OnBlockEnd runs before Completed, so subclasses flush their state first.
        /// </summary>
        internal bool Consume(string header, string value)
        {
            capturing = true;
            if (header == "OK" || header == "ER")
            {
                capturing = false;
                this.Response.IsSuccessful = header == "OK";
                this.Response.ErrorCode = header == "ER" ? value : null;
                OnBlockEnd();
                Completed?.Invoke();
                return true;
            }
            OnLine(header, value);
            return true;
        }

        protected virtual void OnLine(string header, string value)
        {
            LineReceived?.Invoke(header, value);
        }

        protected virtual void OnBlockEnd() { }

        private bool Matches(string commandLine)
        {
            if (MatchCommandLine != null)
            {
                return commandLine == MatchCommandLine;
            }
            // Compares only the first word of the echo, so "CS: .iv -x" matches CommandName ".iv"
            // whatever parameters follow.
            return commandLine.Split(' ')[0] == CommandName;
        }
    }

    /// <summary>Reports each tag of a reply block; the last one with moreToFollow false.</summary>
    public class AsciiTransponderResponder : AsciiResponder
    {
        /// <summary>
        /// The tag being built: an EP line starts it, and the RI, PC, RP, IX and RD lines after it
        /// fill it until the next EP or the end of the block.
        /// </summary>
        private TransponderData pending;

        public AsciiTransponderResponder() : this(".iv") { }

        public AsciiTransponderResponder(string commandName) : base(commandName) { }

        public Action<TransponderData, bool> TransponderReceived { get; set; }

        protected override void OnCleared() { pending = null; }

        protected override void OnLine(string header, string value)
        {
            // A new EP means the previous tag is complete, so that tag is reported with
            // moreToFollow true; only OK or ER shows which tag is last.
            if (header == "EP")
            {
                if (pending != null)
                {
                    TransponderReceived?.Invoke(pending, true);
                }
                pending = new TransponderData { Epc = value };
                return;
            }
            if (pending != null)
            {
                int n;
                switch (header)
                {
                    case "RI":
                        if (int.TryParse(value, out n))
                        {
                            pending.Rssi = n;
                        }
                        return;
                    case "PC":
                        // PC arrives as hex, so "3000" gives 12288; Convert throws FormatException
                        // on non-hex text, whereas the other fields skip values that TryParse
                        // rejects.
                        pending.Pc = Convert.ToInt32(value, 16);
                        return;
                    case "RP":
                        if (int.TryParse(value, out n))
                        {
                            pending.RssiPercent = n;
                        }
                        return;
                    case "IX":
                        if (int.TryParse(value, out n))
                        {
                            pending.Index = n;
                        }
                        return;
                    case "RD":
                        pending.ReadData = value;
                        return;
                }
            }
            // Other headers, and every line before the first EP, still reach LineReceived and so
            // the command's OnLine.
            base.OnLine(header, value);
        }

        protected override void OnBlockEnd()
        {
            // Reports the last tag with moreToFollow false; a block without any EP line reports
            // nothing.
            if (pending != null)
            {
                TransponderReceived?.Invoke(pending, false);
                pending = null;
            }
        }
    }

    public class LoggerResponder : IAsciiCommandResponder
    {
        public LoggerResponder(Action<string> loggerMethod) { this.LoggerMethod = loggerMethod; }

        public Action<string> LoggerMethod { get; set; }

        public bool ProcessReceivedLine(string line)
        {
            LoggerMethod?.Invoke(line);
            // Returning false keeps every line moving down the chain, so this logs only what
            // earlier responders declined, and everything if it is first.
            return false;
        }
    }

    /// <summary>Routes the reply block of the command being executed to that command's responder.</summary>
    public class SynchronousDispatchResponder : IAsciiCommandResponder
    {
        private readonly object sync = new object();
        private string commandLine;
        private AsciiResponder target;
        private bool capturing;
        private ManualResetEventSlim done;

        /// <summary>
        /// Arms the dispatcher for one line and responder and returns a new unsignalled event;
        /// passing nulls disarms it, and the earlier event is replaced without being set.
        /// </summary>
        internal ManualResetEventSlim Expect(string line, AsciiResponder responder)
        {
            lock (sync)
            {
                commandLine = line;
                target = responder;
                capturing = false;
                done = new ManualResetEventSlim(false);
                return done;
            }
        }

        public bool ProcessReceivedLine(string line)
        {
            lock (sync)
            {
                if (target == null)
                {
                    return false;
                }
                string header = line.Length >= 3 && line[2] == ':' ? line.Substring(0, 2) : string.Empty;
                string value = line.Length > 3 ? line.Substring(3).Trim() : string.Empty;
                if (!capturing)
                {
                    // Only an echo equal to the sent line starts capture, so unsolicited blocks
                    // such as a trigger's "CS: .iv SP" pass to other responders unless that exact
                    // line was sent.
                    if (header == "CS" && value == commandLine)
                    {
                        capturing = true;
                        return true;
                    }
                    return false;
                }
                // Lines after the echo go straight to the target, bypassing its own CS matching;
                // OK or ER then disarms the dispatcher and wakes the waiting ExecuteCommand.
                target.Consume(header, value);
                if (header == "OK" || header == "ER")
                {
                    capturing = false;
                    target = null;
                    done.Set();
                }
                return true;
            }
        }
    }

    public enum SwitchState { Released, SinglePress, DoublePress }

    public class SwitchStateEventArgs : EventArgs
    {
        public SwitchStateEventArgs(SwitchState state) { this.State = state; }
        public SwitchState State { get; }
    }

    /// <summary>Raises SwitchStateChanged on "SW: single|double|released" lines.</summary>
    public class SwitchAsynchronousResponder : IAsciiCommandResponder
    {
        public event EventHandler<SwitchStateEventArgs> SwitchStateChanged;

        public bool ProcessReceivedLine(string line)
        {
            if (!line.StartsWith("SW:"))
            {
                return false;
            }
            string value = line.Substring(3).Trim();
            // Any value other than "single" or "double", including an empty one, is reported as
            // Released.
            var state = value == "single" ? SwitchState.SinglePress : value == "double" ? SwitchState.DoublePress : SwitchState.Released;
            SwitchStateChanged?.Invoke(this, new SwitchStateEventArgs(state));
            return true;
        }
    }
}
