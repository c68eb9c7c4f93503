using System;
using System.Globalization;

namespace ObleMex.Rfid.AsciiProtocol.Extensions
{
    /// <summary>
    /// Bluetooth MAC Address.
    /// </summary>
    public sealed class BluetoothAddress
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="BluetoothAddress" /> class.
        /// </summary>
        /// <param name="macAddress">MAC address as unsigned 64 bit integer.</param>
        public BluetoothAddress(ulong macAddress)
        {
            this.MacAddress = macAddress;
        }

        /// <summary>
        /// Gets the address.
        /// </summary>
        public ulong MacAddress { get; private set; }

        /// <summary>
        /// Parse to a new Bluetooth address a hexadecimal string format with or without colon separators 01:23:45:67:89:AB or 0123456789AB.
        /// </summary>
        /// <param name="value">String Bluetooth address with or without colon separators.</param>
        /// <exception cref="FormatException">if the value cannot be parsed to a Bluetooth address.</exception>
        /// <returns>A new Bluetooth address that represents the value.</returns>
        public static BluetoothAddress Parse(string value)
        {
            BluetoothAddress result;
            if (!TryParse(value, out result))
            {
                // TryParse reports every failure the same way, so one message covers both bad
                // characters and overflow.
                throw new FormatException("Bluetooth MAC address is 6 hex bytes 00:11:22:33:44:55 or 001122334455");
            }

            return result;
        }

        /// <summary>
        /// Try to parse to a new Bluetooth address from hexadecimal string format with or without colon separators 01:23:45:67:89:AB or 0123456789AB.
        /// </summary>
        /// <param name="value">String Bluetooth address with or without colon separators.</param>
        /// <param name="result">A new Bluetooth address that represents the value or null if value could not be parsed.</param>
        /// <returns>true if the Bluetooth address has been successfully parsed.</returns>
        public static bool TryParse(string value, out BluetoothAddress result)
        {
            result = null;

            ulong number;
            // Colons are stripped anywhere in the string, so "0123:456789AB" parses too; a value
            // beyond 64 bits or with non-hex characters fails and leaves result null.
            if (ulong.TryParse(value.Replace(":", string.Empty), System.Globalization.NumberStyles.HexNumber, CultureInfo.InvariantCulture, out number))
            {
                result = new BluetoothAddress(number);
            }

            return result != null;
        }

        /// <summary>
        /// Gets MAC address as string in a normal hexadecimal Bluetooth format.
        /// </summary>
        /// <returns>The Bluetooth MAC address as a string in normal format.</returns>
        public override string ToString()
        {
            // GetBytes yields the eight bytes in machine order; only the low six bytes hold the
            // address and the top two are ignored.
            var bytes = BitConverter.GetBytes(this.MacAddress);

            // Flow control only affects platform dependence and will not occur for some platforms
#pragma warning disable 618, 162
            String result;
            // One branch is unreachable on any given platform, which is why warnings 618 and 162
            // are suppressed around it.
            if (BitConverter.IsLittleEndian == false)
            {
                // On big-endian machines the low six bytes sit at indices 2 to 7, already most
                // significant first.
                result = string.Format(
                    CultureInfo.InvariantCulture,
                    "{0:X2}:{1:X2}:{2:X2}:{3:X2}:{4:X2}:{5:X2}",
                    bytes[2],
                    bytes[3],
                    bytes[4],
                    bytes[5],
                    bytes[6],
                    bytes[7]);
            }
            else
            {
                // On little-endian machines the least significant byte is bytes[0], so printing
                // bytes[5] down to bytes[0] gives most significant first, e.g. 0x0123456789AB
                // becomes "01:23:45:67:89:AB".
                result = string.Format(
                    CultureInfo.InvariantCulture,
                    "{0:X2}:{1:X2}:{2:X2}:{3:X2}:{4:X2}:{5:X2}",
                    bytes[5],
                    bytes[4],
                    bytes[3],
                    bytes[2],
                    bytes[1],
                    bytes[0]);
            }
#pragma warning restore 618, 162

            return result;
        }
    }
}
