/*
 * Exception type for the case where Bluetooth is off, derived from AsciiProtocolException, with
 * the usual three constructors passing the message and inner exception through.
 */
namespace ObleMex.Rfid.AsciiProtocol.Extensions
{
    using System;

    public class BluetoothOffException : AsciiProtocolException
    {
        public BluetoothOffException()
        {
        }

        public BluetoothOffException(string message)
            : base(message)
        {
        }

        public BluetoothOffException(string message, Exception inner)
            : base(message, inner)
        {
        }
    }
}
