namespace ObleMex.Rfid.AsciiProtocol.Platforms
{
    using System.Text;

    public interface ILineRingBuffer : IRingBuffer
    {
        Encoding Encoding { get; }

        /// <summary>
        /// Set by Enqueue when a line completes. Only the consumer clears it.
        /// </summary>
        bool LinesAdded { get; set; }

        int NumberOfLines { get; }

        /// <summary>
        /// Get the next available line from the buffer.
        /// </summary>
        /// <returns>Null if no complete lines are available.</returns>
        string ReadLine();

        /// <summary>
        /// Appends one delimiter after the text. Null throws.
        /// </summary>
        void WriteLine(string line);
    }
}
