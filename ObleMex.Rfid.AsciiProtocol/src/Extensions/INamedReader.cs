namespace ObleMex.Rfid.AsciiProtocol.Extensions
{
    /// <summary>
    /// Abstracts the interface seen by our WPF and UWP apps so that we can also
    /// apply this to the reader, such as for barcode handling.
    /// </summary>
    public interface INamedReader
    {
        /// <summary>
        /// NamedReader.ToString shows this after the type name.
        /// </summary>
        string DisplayName { get; }

        string DisplayInfoLine { get; }
    }
}
