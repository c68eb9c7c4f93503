/*
 * Ensures a string ends with a line terminator, appending a carriage return only when needed.
 */
using System;

namespace ObleMex.Rfid.AsciiProtocol.Platforms
{
    public static class Transport
    {
        public static string TerminateLine(string value)
        {
            if (value == null)
            {
                // Null yields a bare carriage return.
                value = "\r";
            }
            else if (!value.EndsWith("\r", StringComparison.OrdinalIgnoreCase) && !value.EndsWith("\n", StringComparison.OrdinalIgnoreCase))
            {
                // For example, "abc" becomes "abc\r", while "abc\n" is returned unchanged.
                value = value + "\r";
            }

            return value;
        }
    }
}
