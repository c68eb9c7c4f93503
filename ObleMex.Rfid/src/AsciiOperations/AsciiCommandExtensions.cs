/*
 * Translates the library's tag filter, report-field and access settings into ASCII protocol
 * command objects. Small converters turn passwords, memory banks and session numbers into protocol
 * values. Each Apply* extension fills one group of parameters on a command and returns the
 * command, so the calls can be chained. ToInventory and ToTagAccessCommand are the entry points:
 * they create a command, run the Apply* steps over the same filter and set ResetParameters. The
 * converters throw for memory banks or sessions with no protocol counterpart, so a bad filter
 * fails while the command is being built.
 */
using System;
using System.Runtime.CompilerServices;
using ObleMex.Rfid.AsciiProtocol;
using ObleMex.Rfid.AsciiProtocol.Commands;
using ObleMex.Rfid.AsciiProtocol.Parameters;

namespace ObleMex.Rfid.AsciiOperations
{
    public static class AsciiCommandExtensions
    {
        /// <summary>
        /// Formats as exactly eight lowercase hex digits, zero padded: 255 gives "000000ff". A
        /// negative value gives its two's-complement form, so -1 gives "ffffffff".
        /// </summary>
        public static string ToPasswordHex(this int password) =>
            string.Format("{0:x8}", password);

        /// <summary>
        /// Maps each bank to the value of the same name. Any other MemoryBank value throws
        /// ArgumentOutOfRangeException, and the message names the value.
        /// </summary>
        public static Databank ToDatabank(this MemoryBank memory)
        {
            switch (memory)
            {
                case MemoryBank.Epc:
                    return Databank.Epc;
                case MemoryBank.Reserved:
                    return Databank.Reserved;
                case MemoryBank.Tid:
                    return Databank.Tid;
                case MemoryBank.User:
                    return Databank.User;
                default:
                    throw new ArgumentOutOfRangeException(nameof (memory), "No corresponding Databank for MemoryBank: " + memory.ToString());
            }
        }

        /// <summary>
        /// Only sessions 0 to 3 are accepted, and each maps to the S target with the same number.
        /// Any other number throws, and this method never yields a target other than S0 to S3.
        /// </summary>
        public static SelectTarget ToSelectTarget(this int session)
        {
            switch (session)
            {
                case 0:
                    return SelectTarget.S0;
                case 1:
                    return SelectTarget.S1;
                case 2:
                    return SelectTarget.S2;
                case 3:
                    return SelectTarget.S3;
                default:
                    throw new ArgumentOutOfRangeException(nameof (session));
            }
        }

        /// <summary>
        /// Fills the select group of any command that has select parameters. A zero-bit mask means
        /// no selection: InventoryOnly is turned on and every other select parameter is left as it
        /// was. With a mask, tags matching Mask at BitOffset in the filter's bank are asserted and
        /// the rest deasserted on the session's flag; for example, session 2 sets target S2. Bank
        /// or session values with no protocol counterpart throw.
        /// </summary>
        public static TAsciiCommand ApplySelect<TAsciiCommand>(
          this TAsciiCommand select,
          TagFilter filter)
          where TAsciiCommand : ISelectParameters
        {
            bool emptyMask = filter.Mask.LengthBits == 0;
            select.InventoryOnly = emptyMask ? TriState.On : TriState.Off;
            if (!emptyMask)
            {
                select.SelectAction = SelectAction.DeassertNonMatchAssertMatch;
                select.SelectBank = filter.Memory.ToDatabank();
                select.SelectData = filter.Mask.ToBase16();
                select.SelectLength = filter.BitLength;
                select.SelectOffset = filter.BitOffset;
                select.SelectTarget = filter.Session.ToSelectTarget();
            }
            return select;
        }

        /// <summary>
        /// FindTagCommand only takes the bank, mask, length and offset. Unlike the generic
        /// overload, it copies them even when the mask is empty, and it sets no action, target or
        /// inventory-only flag.
        /// </summary>
        public static FindTagCommand ApplySelect(this FindTagCommand select, TagFilter filter)
        {
            select.SelectBank = filter.Memory.ToDatabank();
            select.SelectData = filter.Mask.ToBase16();
            select.SelectLength = filter.BitLength;
            select.SelectOffset = filter.BitOffset;
            return select;
        }

        /// <summary>
        /// Sets which tags the query addresses and which session flag value it targets. The session
        /// number is cast straight to QuerySession and is also passed through ToSelectTarget, so a
        /// session outside 0 to 3 throws here.
        /// </summary>
        public static TAsciiCommand ApplyQuery<TAsciiCommand>(
          this TAsciiCommand query,
          TagFilter filter)
          where TAsciiCommand : IQueryParameters
        {
            query.QuerySelect = filter.Session.ToSelectTarget() != SelectTarget.SL ? QuerySelect.SelectedAll : (filter.Invert ? QuerySelect.SelectedOnlyDeasserted : QuerySelect.SelectedOnlyAsserted);
            query.QuerySession = (QuerySession) filter.Session;
            // With no mask, target A unless inverted; with a mask, the select set matching tags to
            // A and the others to B, so A is queried and inversion flips it.
            if (filter.Mask.LengthBits == 0)
            {
                query.QueryTarget = filter.Invert ? QueryTarget.B : QueryTarget.A;
            }
            else
            {
                query.QueryTarget = filter.Invert ? QueryTarget.B : QueryTarget.A;
            }
            return query;
        }

        /// <summary>
        /// Each requested field becomes an include flag through ToTriState, where a flag that
        /// matches its default stays null. Crc, Index, PC and Rssi apply to every transponder
        /// command. Epc, Channel, Phase and Tid only reach commands that are InventoryCommand
        /// instances, and Epc is the one field that is included by default.
        /// </summary>
        public static TAsciiCommand ApplyReport<TAsciiCommand>(
          this TAsciiCommand include,
          TagFields fields)
          where TAsciiCommand : ITransponderParameters
        {
            include.IncludeChecksum = (fields & TagFields.Crc).ToTriState(false);
            include.IncludeIndex = (fields & TagFields.Index).ToTriState(false);
            include.IncludePC = (fields & TagFields.PC).ToTriState(false);
            include.IncludeTransponderRssi = (fields & TagFields.Rssi).ToTriState(false);
            if (include is InventoryCommand inventoryCommand)
            {
                inventoryCommand.IncludeEpc = (fields & TagFields.Epc).ToTriState(true);
                inventoryCommand.IncludeChannelFrequency = (fields & TagFields.Channel).ToTriState(false);
                inventoryCommand.IncludePhase = (fields & TagFields.Phase).ToTriState(false);
                // A requested Tid turns on tag focus here; the ToInventory methods also set
                // FastIdentifier from the same flag.
                inventoryCommand.TagFocus = (fields & TagFields.Tid).ToTriState(false);
            }
            return include;
        }

        /// <summary>
        /// Returns null when the flag state already equals defaultValue, which leaves the parameter
        /// unset; otherwise it returns an explicit On or Off. For Epc with default true, a set flag
        /// gives null and a cleared flag gives Off. For Crc with default false, a set flag gives On
        /// and a cleared flag gives null. The masked value counts as set when its integer value is
        /// above zero.
        /// </summary>
        public static TriState? ToTriState(this TagFields flagsValue, bool defaultValue)
        {
            bool isSet = (int)flagsValue > 0;
            return isSet != defaultValue ? (isSet ? TriState.On : TriState.Off) : null;
        }

        /// <summary>
        /// Only output power comes from the filter; ApplyAntennaBounds sets the allowed range
        /// separately.
        /// </summary>
        public static TAsciiCommand ApplyAntenna<TAsciiCommand>(
          this TAsciiCommand antenna,
          TagFilter filter)
          where TAsciiCommand : IAntennaParameters
        {
            antenna.OutputPower = filter.OutputPower;
            return antenna;
        }

        /// <summary>
        /// With no bounds object, the range falls back to 2 as the minimum and 30 as the maximum.
        /// </summary>
        public static TAsciiCommand ApplyAntennaBounds<TAsciiCommand>(
          this TAsciiCommand command,
          IAntennaParameterBounds bounds)
          where TAsciiCommand : IAntennaParameterCommandBounds
        {
            command.MaximumOutputPower = bounds != null ? bounds.MaximumOutputPower : 30;
            command.MinimumOutputPower = bounds != null ? bounds.MinimumOutputPower : 2;
            return command;
        }

        /// <summary>
        /// Uses the same fallback as the other overload but takes the limits from a reader
        /// configuration.
        /// </summary>
        public static TAsciiCommand ApplyAntennaBounds<TAsciiCommand>(
          this TAsciiCommand command,
          IReaderConfiguration bounds)
          where TAsciiCommand : IAntennaParameterCommandBounds
        {
            command.MaximumOutputPower = bounds != null ? bounds.MaximumOutputPower : 30;
            command.MinimumOutputPower = bounds != null ? bounds.MinimumOutputPower : 2;
            return command;
        }

        /// <summary>
        /// Builds an inventory command in a fixed order: power range, select, query, reported
        /// fields, then output power. FastIdentifier is set explicitly On or Off from the Tid field
        /// on every call, and ResetParameters is always set. Passing no bounds gives the fallback
        /// range of 2 to 30.
        /// </summary>
        public static InventoryCommand ToInventory(
          this TagFilterFields filterFields,
          IAntennaParameterBounds bounds = null)
        {
            InventoryCommand command = new InventoryCommand();
            command.ApplyAntennaBounds(bounds);
            command.ApplySelect(filterFields.Filter);
            command.ApplyQuery(filterFields.Filter);
            command.ApplyReport(filterFields.Report);
            command.ApplyAntenna(filterFields.Filter);
            command.FastIdentifier = (filterFields.Report & TagFields.Tid) > TagFields.None ? TriState.On : TriState.Off;
            command.ResetParameters = true;
            return command;
        }

        /// <summary>
        /// Runs the same steps as the other ToInventory but takes the power range from a reader
        /// configuration.
        /// </summary>
        public static InventoryCommand ToInventory(
          this TagFilterFields filterFields,
          IReaderConfiguration bounds)
        {
            InventoryCommand command = new InventoryCommand();
            command.ApplyAntennaBounds(bounds);
            command.ApplySelect(filterFields.Filter);
            command.ApplyQuery(filterFields.Filter);
            command.ApplyReport(filterFields.Report);
            command.ApplyAntenna(filterFields.Filter);
            command.FastIdentifier = (filterFields.Report & TagFields.Tid) > TagFields.None ? TriState.On : TriState.Off;
            command.ResetParameters = true;
            return command;
        }

        /// <summary>
        /// Builds one access command for the requested operation. A write aimed at a single tag
        /// (TagPopulationTarget of 1) uses the single-tag write command, which gets only the bank,
        /// mask, length and offset select values and no ApplySelect or ApplyQuery. Every other case
        /// gets the access password, select and query settings from the filter. All paths then get
        /// the power range, reported fields, output power and ResetParameters.
        /// </summary>
        public static TranspondersCommandBase ToTagAccessCommand(
          this TagAccessFilterFields access,
          IAntennaParameterBounds bounds = null)
        {
            TranspondersCommandBase command;
            if (access.Access.Operation == TagAccessOperation.Write && access.Filter.TagPopulationTarget == 1)
            {
                command = new WriteSingleTransponderCommand()
                {
                    AccessPassword = access.Access.AccessPassword.ToPasswordHex(),
                    Bank = access.Access.Memory.ToDatabank(),
                    Length = access.Access.WordCount,
                    Offset = access.Access.WordOffset,
                    Data = access.Access.Data.ToBase16(),
                    SelectBank = access.Filter.Memory.ToDatabank(),
                    SelectData = access.Filter.Mask.ToBase16(),
                    SelectLength = access.Filter.BitLength,
                    SelectOffset = access.Filter.BitOffset
                };
            }
            else
            {
                // This stays null only when the switch throws, so the code after the switch always
                // has a command.
                TransponderAccessCommandBase accessCommandBase = null;
                switch (access.Access.Operation)
                {
                    case TagAccessOperation.Read:
                        accessCommandBase = new ReadTransponderCommand()
                        {
                            Bank = access.Access.Memory.ToDatabank(),
                            Length = access.Access.WordCount,
                            Offset = access.Access.WordOffset
                        };
                        break;
                    case TagAccessOperation.Write:
                        accessCommandBase = new WriteTransponderCommand()
                        {
                            Bank = access.Access.Memory.ToDatabank(),
                            Length = access.Access.WordCount,
                            Offset = access.Access.WordOffset,
                            Data = access.Access.Data.ToBase16()
                        };
                        break;
                    case TagAccessOperation.Lock:
                        accessCommandBase = new LockTransponderCommand()
                        {
                            LockPayload = access.Access.LockPayload
                        };
                        break;
                    case TagAccessOperation.Kill:
                        accessCommandBase = new KillTransponderCommand()
                        {
                            KillPassword = access.Access.KillPassword.ToPasswordHex()
                        };
                        break;
                    case TagAccessOperation.BlockPermalock:
                        // With no data, or data of zero words, the command asks for the current
                        // permalock status of the word range. Otherwise Data is sent as the mask
                        // of blocks to permalock.
                        accessCommandBase = access.Access.Data == null || access.Access.Data.LengthWords == 0 ? new BlockPermalockTransponderCommand()
                        {
                            DataLength = access.Access.WordCount,
                            DataOffset = access.Access.WordOffset,
                            PermalockMode = PermalockMode.ReturnBlockPermalockStatus
                        } : new BlockPermalockTransponderCommand()
                        {
                            DataLength = access.Access.WordCount,
                            DataMask = access.Access.Data.ToBase16(),
                            DataOffset = access.Access.WordOffset,
                            PermalockMode = PermalockMode.SetBlockPermalockBit
                        };
                        break;
                    default:
                        // Any operation other than the five handled here throws instead of
                        // yielding a partly built command.
                        throw new NotSupportedException("There is currently no support for this tag access operation: " + access.Access.Operation.ToString());
                }
                accessCommandBase.AccessPassword = access.Access.AccessPassword.ToPasswordHex();
                accessCommandBase.ApplySelect(access.Filter);
                accessCommandBase.ApplyQuery(access.Filter);
                command = accessCommandBase;
            }
            // These steps run for both branches, so the single-tag write command gets its power
            // range, reported fields and output power here too.
            command.ApplyAntennaBounds(bounds);
            command.ApplyReport(access.Report);
            command.ApplyAntenna(access.Filter);
            command.ResetParameters = true;
            return command;
        }
    }
}
