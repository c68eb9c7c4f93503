namespace ObleMex.Rfid.AsciiProtocol.Platforms
{
    public interface IRingBuffer
    {
        int Free { get; }

        int Size { get; }

        int Used { get; }

        /// <summary>
        /// Enqueue and Dequeue return the byte count actually moved, which can be less than count.
        /// </summary>
        int Dequeue(byte[] destination, int offset, int count);

        int Enqueue(byte[] source, int offset, int count);

        void EnsureSpace(int count);

        /// <summary>
        /// Returns -1 for an offset outside the stored data.
        /// </summary>
        int Peek(int offset);

        /// <summary>
        /// Clears all content from the buffer and associated resources.
        /// </summary>
        void Reset();
    }
}
