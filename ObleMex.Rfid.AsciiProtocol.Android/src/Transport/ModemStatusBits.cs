/*
 * Flag values for the FTDI modem status lines; they can be combined bitwise.
 */
using System;

namespace ObleMex.Rfid.AsciiProtocol.Transport
{
    [Flags]
    internal enum ModemStatusBits : int
    {
        None = 0x00000000,
        FT_CTS = 0x00000010,
        FT_DSR = 0x00000020,
        FT_RI = 0x00000040,
        FT_DCD = 0x00000080,
    }
}
