/*
 * Reader commands as objects whose properties become switches on one command line. CommandLine
 * starts from the command name and lets BuildParameters append switches. In the transponder
 * hierarchy each override first calls its base, so shared options come before the command's own,
 * and unset values or false flags add nothing. Replies flow the other way: the responder made in
 * the base constructor forwards each data line of a block to OnLine, where a command keeps the
 * values it needs. Commands that report tags use AsciiTransponderResponder, whose
 * TransponderReceived callback carries each tag.
 */
namespace ObleMex.Rfid.AsciiProtocol.Commands
{
    using System;
    using System.Collections.Generic;
    using System.Text;
    using ObleMex.Rfid.AsciiProtocol.Parameters;

    public enum SwitchAction { None, PostEventOnPress, InitiateContinuousInventory }

    public enum StartStop { Start, Stop }

    /// <summary>A command builds its line from the parameters set; its responder parses the reply into properties.</summary>
    public abstract class AsciiCommandBase
    {
        /// <summary>
        /// Set once at construction; Response and Responder both read from it, so a command's
        /// result lives here and ExecuteCommand replaces it through ClearLastResponse before each
        /// send.
        /// </summary>
        private readonly AsciiResponder responder;

        protected AsciiCommandBase(string commandName) : this(commandName, new AsciiResponder(commandName)) { }

        protected AsciiCommandBase(string commandName, AsciiResponder responder)
        {
            this.CommandName = commandName;
            this.responder = responder;
            // Routing the responder's lines into the virtual OnLine lets subclasses parse replies
            // without touching the responder; OnLine only runs later, when reply lines arrive.
            this.responder.LineReceived = (h, v) => this.OnLine(h, v);
            // How long ExecuteCommand waits for OK or ER when a dispatcher is in the chain.
            this.MaxSynchronousWait = TimeSpan.FromSeconds(5);
        }

        public string CommandName { get; }

        public IAsciiCommandSynchronousResponder Responder { get { return responder; } }

        public AsciiResponse Response { get { return responder.Response; } }

        public TimeSpan MaxSynchronousWait { get; set; }

        /// <summary>
        /// An InventoryCommand with ResetParameters true, IncludeTransponderRssi On and OutputPower
        /// 20 gives ".iv -x -r on -o 20".
        /// </summary>
        public string CommandLine()
        {
            var sb = new StringBuilder(CommandName);
            BuildParameters(sb);
            return sb.ToString();
        }

        protected virtual void BuildParameters(StringBuilder sb) { }

        protected virtual void OnLine(string header, string value) { }

        /// <summary>
        /// Appends " key value" using the value's ToString, so enums appear by member name
        /// (QueryTarget.B gives " -qt B"); an unset nullable boxes to null and adds nothing.
        /// </summary>
        protected static void Add(StringBuilder sb, string key, object value)
        {
            if (value != null)
            {
                sb.Append(' ').Append(key).Append(' ').Append(value);
            }
        }

        /// <summary>
        /// Chosen over the object overload for TriState values: On, Enabled and Yes become "on",
        /// Off, Disabled and No become "off", and null adds nothing.
        /// </summary>
        protected static void Add(StringBuilder sb, string key, TriState? value)
        {
            if (value.HasValue)
            {
                bool on = value == TriState.On || value == TriState.Enabled || value == TriState.Yes;
                Add(sb, key, on ? "on" : "off");
            }
        }

        /// <summary>
        /// Appends a bare switch only when true; false and absent look the same on the wire.
        /// </summary>
        protected static void Flag(StringBuilder sb, string key, bool value)
        {
            if (value)
            {
                sb.Append(' ').Append(key);
            }
        }

        protected static string Bank(Databank? bank)
        {
            // Lower-cases the member name, so Databank.Tid gives "tid"; null yields null, so Add
            // skips the switch.
            return bank.HasValue ? bank.Value.ToString().ToLowerInvariant() : null;
        }
    }

    public abstract class TranspondersCommandBase : AsciiCommandBase, ITransponderParameters, IAntennaParameters, IAntennaParameterCommandBounds
    {
        /// <summary>
        /// The transponder responder turns EP blocks in the reply into TransponderData for
        /// TransponderReceived.
        /// </summary>
        protected TranspondersCommandBase(string commandName) : base(commandName, new AsciiTransponderResponder(commandName)) { }

        public bool ResetParameters { get; set; }
        public TriState? IncludeChecksum { get; set; }
        public TriState? IncludeIndex { get; set; }
        public TriState? IncludePC { get; set; }
        public TriState? IncludeTransponderRssi { get; set; }
        public int? OutputPower { get; set; }
        /// <summary>
        /// Clamp bounds for OutputPower, 2 to 30 unless changed; they are never sent themselves.
        /// </summary>
        public int MaximumOutputPower { get; set; } = 30;
        public int MinimumOutputPower { get; set; } = 2;

        protected override void BuildParameters(StringBuilder sb)
        {
            Flag(sb, "-x", ResetParameters);
            Add(sb, "-c", IncludeChecksum);
            Add(sb, "-ix", IncludeIndex);
            Add(sb, "-ip", IncludePC);
            Add(sb, "-r", IncludeTransponderRssi);
            if (OutputPower.HasValue)
            {
                // Clamps into the bounds: with the defaults, 35 is sent as "-o 30" and 0 as "-o
                // 2"; if Minimum exceeds Maximum, Minimum wins.
                Add(sb, "-o", Math.Max(MinimumOutputPower, Math.Min(MaximumOutputPower, OutputPower.Value)));
            }
        }
    }

    public abstract class SelectQueryCommandBase : TranspondersCommandBase, ISelectParameters, IQueryParameters
    {
        protected SelectQueryCommandBase(string commandName) : base(commandName) { }

        public TriState? InventoryOnly { get; set; }
        public SelectAction? SelectAction { get; set; }
        public Databank? SelectBank { get; set; }
        public string SelectData { get; set; }
        public int? SelectLength { get; set; }
        public int? SelectOffset { get; set; }
        public SelectTarget? SelectTarget { get; set; }
        public QuerySelect? QuerySelect { get; set; }
        public QuerySession? QuerySession { get; set; }
        public QueryTarget? QueryTarget { get; set; }

        protected override void BuildParameters(StringBuilder sb)
        {
            base.BuildParameters(sb);
            Add(sb, "-io", InventoryOnly);
            Add(sb, "-sa", SelectAction);
            Add(sb, "-sb", Bank(SelectBank));
            // An empty SelectData counts as unset, so no bare "-sd" is written.
            Add(sb, "-sd", string.IsNullOrEmpty(SelectData) ? null : SelectData);
            Add(sb, "-sl", SelectLength);
            Add(sb, "-so", SelectOffset);
            Add(sb, "-st", SelectTarget);
            Add(sb, "-qs", QuerySelect);
            Add(sb, "-qn", QuerySession);
            Add(sb, "-qt", QueryTarget);
        }
    }

    public abstract class TransponderAccessCommandBase : SelectQueryCommandBase
    {
        protected TransponderAccessCommandBase(string commandName) : base(commandName) { }

        public string AccessPassword { get; set; }

        protected override void BuildParameters(StringBuilder sb)
        {
            base.BuildParameters(sb);
            // Comes after all select and query switches and before any data switches that
            // subclasses append.
            Add(sb, "-ap", AccessPassword);
        }
    }

    public class ReadTransponderCommand : TransponderAccessCommandBase
    {
        public ReadTransponderCommand() : base(".rd") { }
        public Databank? Bank { get; set; }
        public int? Length { get; set; }
        public int? Offset { get; set; }

        protected override void BuildParameters(StringBuilder sb)
        {
            base.BuildParameters(sb);
            Add(sb, "-db", AsciiCommandBase.Bank(Bank));
            Add(sb, "-dl", Length);
            Add(sb, "-do", Offset);
        }
    }

    public class WriteTransponderCommand : TransponderAccessCommandBase
    {
        public WriteTransponderCommand() : base(".wr") { }
        public Databank? Bank { get; set; }
        public int? Length { get; set; }
        public int? Offset { get; set; }
        public string Data { get; set; }

        protected override void BuildParameters(StringBuilder sb)
        {
            base.BuildParameters(sb);
            Add(sb, "-db", AsciiCommandBase.Bank(Bank));
            Add(sb, "-dl", Length);
            Add(sb, "-do", Offset);
            Add(sb, "-da", Data);
        }
    }

    public class LockTransponderCommand : TransponderAccessCommandBase
    {
        public LockTransponderCommand() : base(".lk") { }
        public int? LockPayload { get; set; }

        protected override void BuildParameters(StringBuilder sb)
        {
            base.BuildParameters(sb);
            // Written as at least five lowercase hex digits, so 0x3F gives "-lp 0003f".
            Add(sb, "-lp", LockPayload.HasValue ? LockPayload.Value.ToString("x5") : null);
        }
    }

    public class KillTransponderCommand : TransponderAccessCommandBase
    {
        public KillTransponderCommand() : base(".kl") { }
        public string KillPassword { get; set; }

        protected override void BuildParameters(StringBuilder sb)
        {
            base.BuildParameters(sb);
            Add(sb, "-kp", KillPassword);
        }
    }

    public class BlockPermalockTransponderCommand : TransponderAccessCommandBase
    {
        public BlockPermalockTransponderCommand() : base(".bp") { }
        public int? DataLength { get; set; }
        public int? DataOffset { get; set; }
        public string DataMask { get; set; }
        public PermalockMode? PermalockMode { get; set; }

        protected override void BuildParameters(StringBuilder sb)
        {
            base.BuildParameters(sb);
            Add(sb, "-dl", DataLength);
            Add(sb, "-do", DataOffset);
            Add(sb, "-pk", DataMask);
            Add(sb, "-pm", PermalockMode);
        }
    }

    /// <summary>
    /// Derives from TranspondersCommandBase rather than the select/query base, so it declares its
    /// own select fields; its line gives select switches, then the access password, then the data
    /// switches.
    /// </summary>
    public class WriteSingleTransponderCommand : TranspondersCommandBase
    {
        public WriteSingleTransponderCommand() : base(".ws") { }
        public string AccessPassword { get; set; }
        public Databank? Bank { get; set; }
        public int? Length { get; set; }
        public int? Offset { get; set; }
        public string Data { get; set; }
        public Databank? SelectBank { get; set; }
        public string SelectData { get; set; }
        public int? SelectLength { get; set; }
        public int? SelectOffset { get; set; }

        protected override void BuildParameters(StringBuilder sb)
        {
            base.BuildParameters(sb);
            Add(sb, "-sb", AsciiCommandBase.Bank(SelectBank));
            Add(sb, "-sd", string.IsNullOrEmpty(SelectData) ? null : SelectData);
            Add(sb, "-sl", SelectLength);
            Add(sb, "-so", SelectOffset);
            Add(sb, "-ap", AccessPassword);
            Add(sb, "-db", AsciiCommandBase.Bank(Bank));
            Add(sb, "-dl", Length);
            Add(sb, "-do", Offset);
            Add(sb, "-da", Data);
        }
    }

    public class InventoryCommand : SelectQueryCommandBase
    {
        public InventoryCommand() : base(".iv") { }
        public TriState? IncludeEpc { get; set; }
        public TriState? IncludeChannelFrequency { get; set; }
        public TriState? IncludePhase { get; set; }
        public TriState? TagFocus { get; set; }
        public TriState? FastIdentifier { get; set; }
        public TriState? UseAlert { get; set; }
        public bool TakeNoAction { get; set; }

        protected override void BuildParameters(StringBuilder sb)
        {
            base.BuildParameters(sb);
            Add(sb, "-e", IncludeEpc);
            Add(sb, "-fr", IncludeChannelFrequency);
            Add(sb, "-ph", IncludePhase);
            Add(sb, "-tf", TagFocus);
            Add(sb, "-fi", FastIdentifier);
            Add(sb, "-al", UseAlert);
            Flag(sb, "-n", TakeNoAction);
        }
    }

    public class FindTagCommand : AsciiCommandBase, IAntennaParameterCommandBounds
    {
        /// <summary>
        /// Uses a transponder responder under its own name ".ft" so matched blocks report tags;
        /// only trigger and select switches are built.
        /// </summary>
        public FindTagCommand() : base(".ft", new AsciiTransponderResponder(".ft")) { }
        public StartStop? ByTrigger { get; set; }
        public Databank? SelectBank { get; set; }
        public string SelectData { get; set; }
        public int? SelectLength { get; set; }
        public int? SelectOffset { get; set; }
        public int MaximumOutputPower { get; set; } = 30;
        public int MinimumOutputPower { get; set; } = 2;

        protected override void BuildParameters(StringBuilder sb)
        {
            // Writes "-bt start" or "-bt stop" from the enum member name.
            Add(sb, "-bt", ByTrigger.HasValue ? ByTrigger.Value.ToString().ToLowerInvariant() : null);
            Add(sb, "-sb", Bank(SelectBank));
            Add(sb, "-sd", string.IsNullOrEmpty(SelectData) ? null : SelectData);
            Add(sb, "-sl", SelectLength);
            Add(sb, "-so", SelectOffset);
        }
    }

    public class BarcodeCommand : AsciiCommandBase
    {
        public BarcodeCommand() : base(".bc") { }
        public event EventHandler<BarcodeEventArgs> BarcodeReceived;
        public bool TakeNoAction { get; set; }
        public bool ReadParameters { get; set; }

        protected override void BuildParameters(StringBuilder sb)
        {
            Flag(sb, "-n", TakeNoAction);
            Flag(sb, "-p", ReadParameters);
        }

        protected override void OnLine(string header, string value)
        {
            if (header == "BC")
            {
                // The timestamp is the local time this line was handled, not a time taken from the
                // reader.
                BarcodeReceived?.Invoke(this, new BarcodeEventArgs(value, DateTime.Now));
            }
        }
    }

    public class AbortCommand : AsciiCommandBase
    {
        public AbortCommand() : base(".ab") { }
    }

    public class BatteryStatusCommand : AsciiCommandBase
    {
        public BatteryStatusCommand() : base(".bl") { }
        public bool ReportBatteryHealth { get; set; }
        public int BatteryLevel { get; private set; }
        public ChargeStatus ChargeStatus { get; private set; }

        protected override void BuildParameters(StringBuilder sb)
        {
            Flag(sb, "-bh", ReportBatteryHealth);
        }

        protected override void OnLine(string header, string value)
        {
            if (header == "BP")
            {
                // Strips a trailing percent sign, so "BP: 85%" gives 85; int.Parse throws on any
                // other non-numeric text.
                BatteryLevel = int.Parse(value.TrimEnd('%'));
            }
            else if (header == "CH")
            {
                // Any word other than charging, discharging or complete maps to Unknown.
                ChargeStatus = value == "charging" ? ChargeStatus.Charging : value == "discharging" ? ChargeStatus.Discharging : value == "complete" ? ChargeStatus.Complete : ChargeStatus.Unknown;
            }
        }
    }

    public class VersionInformationCommand : AsciiCommandBase
    {
        public VersionInformationCommand() : base(".vr") { }
        public string SerialNumber { get; private set; }
        public string FirmwareVersion { get; private set; }

        protected override void OnLine(string header, string value)
        {
            // US gives the serial number and AP the firmware version; the other lines of the block
            // are ignored.
            if (header == "US")
            {
                SerialNumber = value;
            }
            else if (header == "AP")
            {
                FirmwareVersion = value;
            }
        }
    }

    public class ShowRegionCommand : AsciiCommandBase
    {
        public ShowRegionCommand() : base(".rg") { }
        public bool ReadParameters { get; set; }
        public string Region { get; private set; }

        protected override void BuildParameters(StringBuilder sb)
        {
            Flag(sb, "-p", ReadParameters);
        }

        protected override void OnLine(string header, string value)
        {
            if (header == "RG")
            {
                Region = value;
            }
        }
    }

    public class SwitchActionCommand : AsciiCommandBase
    {
        public SwitchActionCommand() : base(".sa") { }
        public SwitchAction? SinglePressAction { get; set; }
        public SwitchAction? DoublePressAction { get; set; }
        public TriState? AsynchronousReportingEnabled { get; set; }

        protected override void BuildParameters(StringBuilder sb)
        {
            Add(sb, "-s", SinglePressAction.HasValue ? Name(SinglePressAction.Value) : null);
            Add(sb, "-d", DoublePressAction.HasValue ? Name(DoublePressAction.Value) : null);
            Add(sb, "-as", AsynchronousReportingEnabled);
        }

        private static string Name(SwitchAction action)
        {
            // PostEventOnPress is sent as "post" and InitiateContinuousInventory as "inv".
            return action == SwitchAction.None ? "none" : action == SwitchAction.PostEventOnPress ? "post" : "inv";
        }
    }

    public class SwitchSinglePressUserActionCommand : AsciiCommandBase
    {
        public SwitchSinglePressUserActionCommand() : base(".su") { }
        public string SinglePressUserAction { get; set; }

        protected override void BuildParameters(StringBuilder sb)
        {
            Add(sb, "-s", SinglePressUserAction);
        }
    }

    public class SwitchDoublePressUserActionCommand : AsciiCommandBase
    {
        /// <summary>
        /// Sends the same ".su" name as the single-press command, with -d in place of -s.
        /// </summary>
        public SwitchDoublePressUserActionCommand() : base(".su") { }
        public string DoublePressUserAction { get; set; }

        protected override void BuildParameters(StringBuilder sb)
        {
            Add(sb, "-d", DoublePressUserAction);
        }
    }
}
