/*
 * Option enums and parameter-group interfaces that the command classes implement, plus
 * output-power bounds. LibraryConfiguration holds a maximum and a minimum. ConfigurationForDevice
 * returns the shared Default of 29 and 10 whatever serial number or firmware it is given.
 */
namespace ObleMex.Rfid.AsciiProtocol.Parameters
{
    using System;
    using ObleMex.Rfid.AsciiProtocol;

    public enum Databank { Epc, Reserved, Tid, User }
    public enum SelectTarget { S0, S1, S2, S3, SL }
    public enum SelectAction { DeassertNonMatchAssertMatch }
    public enum QuerySelect { SelectedAll, SelectedOnlyAsserted, SelectedOnlyDeasserted }
    /// <summary>
    /// Commands send the member name, as in " -qn S2", not these numbers.
    /// </summary>
    public enum QuerySession { S0 = 0, S1 = 1, S2 = 2, S3 = 3 }
    public enum QueryTarget { A, B }
    public enum PermalockMode { ReturnBlockPermalockStatus, SetBlockPermalockBit }

    public interface ISelectParameters
    {
        TriState? InventoryOnly { get; set; }
        SelectAction? SelectAction { get; set; }
        Databank? SelectBank { get; set; }
        string SelectData { get; set; }
        int? SelectLength { get; set; }
        int? SelectOffset { get; set; }
        SelectTarget? SelectTarget { get; set; }
    }

    public interface IQueryParameters
    {
        QuerySelect? QuerySelect { get; set; }
        QuerySession? QuerySession { get; set; }
        QueryTarget? QueryTarget { get; set; }
    }

    public interface ITransponderParameters
    {
        TriState? IncludeChecksum { get; set; }
        TriState? IncludeIndex { get; set; }
        TriState? IncludePC { get; set; }
        TriState? IncludeTransponderRssi { get; set; }
    }

    public interface IAntennaParameters
    {
        int? OutputPower { get; set; }
    }

    /// <summary>
    /// Settable bounds a command clamps OutputPower with, unlike IAntennaParameterBounds, which
    /// only exposes them for reading.
    /// </summary>
    public interface IAntennaParameterCommandBounds
    {
        int MaximumOutputPower { get; set; }
        int MinimumOutputPower { get; set; }
    }

    public interface IAntennaParameterBounds
    {
        int MaximumOutputPower { get; }
        int MinimumOutputPower { get; }
    }

    public interface ILibraryConfiguration : IAntennaParameterBounds
    {
    }

    /// <summary>Output power bounds by reader; every reader known here takes 10 to 29 dBm.</summary>
    public class LibraryConfiguration : ILibraryConfiguration
    {
        public static readonly ILibraryConfiguration Default = new LibraryConfiguration(29, 10);

        /// <summary>
        /// Maximum comes first, then minimum; the pair is stored as given, with no check of their
        /// order.
        /// </summary>
        public LibraryConfiguration(int maximum, int minimum)
        {
            this.MaximumOutputPower = maximum;
            this.MinimumOutputPower = minimum;
        }

        public int MaximumOutputPower { get; }
        public int MinimumOutputPower { get; }

        public static ILibraryConfiguration ConfigurationForDevice(string serialNumber, Version firmware)
        {
            return Default;
        }
    }
}
