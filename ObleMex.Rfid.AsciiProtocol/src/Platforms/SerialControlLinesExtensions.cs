using System;
using System.Threading.Tasks;

namespace ObleMex.Rfid.AsciiProtocol.Platforms
{
    /// <summary>
    /// Serial control extension methods.
    /// </summary>
    public static class SerialControlLinesExtensions
    {
        /// <summary>
        /// Pulses RTS/CTS with conservative time base to ensure the module is taken out of passthough mode.
        /// </summary>
        /// <param name="serialControl">Serial control lines.</param>
        /// <returns>Asynchronous task.</returns>
        public static async Task ExitPassthroughModeAsync(this ISerialControlLines serialControl)
        {
            if (serialControl == null)
            {
                // A null argument raises ArgumentException rather than ArgumentNullException.
                throw new ArgumentException("serialControl cannot be null", nameof(serialControl));
            }

            // The caller's RTS level is saved so the pulse train leaves the line as it found it.
            var rtsState = serialControl.IsRequestToSendEnabled;

            // Pulse RTS/CTS 32 times
            for (int i = 0; i < 32; i++)
            {
                // Each half cycle waits at least 2 ms, so the 32 pulses take at least about 128
                // ms; Task.Delay may wait longer, which only lengthens the pulses.
                await Task.Delay(2);
                serialControl.IsRequestToSendEnabled = true;
                await Task.Delay(2);
                serialControl.IsRequestToSendEnabled = false;
            }

            // Restore RTS
            serialControl.IsRequestToSendEnabled = rtsState;
        }
    }
}
