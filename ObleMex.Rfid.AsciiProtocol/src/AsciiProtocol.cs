/*
 * The shared contract between the command layer and a reader link. A line transport raises
 * Received when input arrives and ConnectionLost when the link fails, and these types sit
 * alongside it: the exceptions and event data, the tag record filled from reply lines, and the
 * enums that commands read. Base16Encoding converts between hex text and bytes with the
 * framework's Convert hex methods.
 */
namespace ObleMex.Rfid.AsciiProtocol
{
    using System;

    /// <summary>A line transport to a reader: commands go out as lines ending in "\r", replies come back as lines.</summary>
    public interface IAsciiSerialTransport : IDisposable
    {
        event EventHandler<ConnectionLostEventArgs> ConnectionLost;
        event EventHandler Received;
        bool IsDataAvailable { get; }
        /// <summary>
        /// After each Received the commander calls ReadLine while this is true, so a complete line
        /// must make it true until that line has been read.
        /// </summary>
        bool IsLineAvailable { get; }
        /// <summary>False once the connection is closed.</summary>
        bool IsConnected { get; }
        void WriteLine(string value);
        string ReadLine();
    }

    public interface IAsciiConnection : IAsciiSerialTransport
    {
    }

    public class ConnectionException : Exception
    {
        public ConnectionException(string message, Exception innerException) : base(message, innerException) { }
    }

    public class ConnectionLostEventArgs : EventArgs
    {
        public ConnectionLostEventArgs(ConnectionException exception) { this.Exception = exception; }
        public ConnectionException Exception { get; }
    }

    public class AsciiProtocolException : Exception
    {
        public AsciiProtocolException() { }
        public AsciiProtocolException(string message) : base(message) { }
        public AsciiProtocolException(string message, Exception innerException) : base(message, innerException) { }
    }

    /// <summary>One tag reported by the reader.</summary>
    public class TransponderData
    {
        public string Epc { get; set; }
        public int? Rssi { get; set; }
        public int? RssiPercent { get; set; }
        public int? Pc { get; set; }
        public int? Index { get; set; }
        public string ReadData { get; set; }
    }

    public class BarcodeEventArgs : EventArgs
    {
        public BarcodeEventArgs(string barcode, DateTime timestamp)
        {
            this.Barcode = barcode;
            this.Timestamp = timestamp;
        }

        public string Barcode { get; }
        public DateTime Timestamp { get; }
    }

    /// <summary>
    /// Command builders write On, Enabled and Yes as "on" and the other three as "off", so Off,
    /// Disabled and No act alike on the wire.
    /// </summary>
    public enum TriState { Off, On, Disabled, Enabled, No, Yes }

    public enum ChargeStatus
    {
        Unknown,
        Charging,
        Discharging,
        Complete,
    }
}

namespace ObleMex.Rfid.AsciiProtocol.DataBlock
{
    using System;

    public static class Base16Encoding
    {
        /// <summary>
        /// A null string gives an empty array; Convert.FromHexString throws FormatException on odd
        /// length or non-hex characters, and "0A1F" gives the bytes 0x0A and 0x1F.
        /// </summary>
        public static byte[] Parse(string hex)
        {
            return Convert.FromHexString(hex ?? string.Empty);
        }

        public static string ToBase16(byte[] data)
        {
            // Null gives an empty string; each byte becomes two uppercase digits, so {0x0A, 0x1F}
            // gives "0A1F".
            return Convert.ToHexString(data ?? new byte[0]);
        }
    }
}
