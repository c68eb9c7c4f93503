/*
 * Circular byte queue guarded by one lock: Enqueue writes at head, Dequeue reads from tail, and
 * Used counts the bytes between them, since equal head and tail alone cannot tell full from empty.
 * Both take at most what fits or what is held, return the count actually moved, and split the copy
 * in two when it passes the end of the array. EnsureSpace is the only way to grow; it copies the
 * contents into a larger array starting at index zero. Peek reads by offset from the oldest byte
 * without removing it.
 */
namespace ObleMex.Rfid.AsciiProtocol.Platforms
{
    using System;

    public class RingBuffer : IRingBuffer
    {
        private byte[] buffer;
        /// <summary>
        /// Index where the next enqueued byte goes; tail is the index of the oldest byte, and both
        /// wrap to the array start.
        /// </summary>
        private int head;
        private int tail;
        private object syncLock = new object();

        public RingBuffer(int size)
        {
            this.buffer = new byte[size];
        }

        public int Free
        {
            get { return this.Size - this.Used; }
        }

        public int Size
        {
            get { return this.buffer.Length; }
        }

        public int Used { get; protected set; }

        public virtual int Dequeue(byte[] destination, int offset, int count)
        {
            return this.InternalDequeue(destination, offset, count);
        }

        /// <summary>
        /// Shared by Dequeue and EnsureSpace; the lock is re-entrant, so EnsureSpace can call this
        /// while already holding it.
        /// </summary>
        private int InternalDequeue(byte[] destination, int offset, int count)
        {
            lock (this.syncLock)
            {
                if (count > this.Used)
                {
                    count = this.Used;
                }

                if (count > 0)
                {
                    if ((this.tail + count) > this.buffer.Length)
                    {
                        // Size 8, tail 6, count 4: bytes 6 and 7 are copied, then 0 and 1, and
                        // tail becomes (6 + 4) % 8 = 2.
                        int firstCopy = this.buffer.Length - this.tail;
                        Buffer.BlockCopy(this.buffer, this.tail, destination, offset, firstCopy);
                        Buffer.BlockCopy(this.buffer, 0, destination, offset + firstCopy, count - firstCopy);
                        this.tail = (this.tail + count) % this.buffer.Length;
                    }
                    else
                    {
                        Buffer.BlockCopy(this.buffer, this.tail, destination, offset, count);
                        this.tail += count;
                    }

                    this.Used -= count;
                }
            }

            return count;
        }

        public virtual void EnsureSpace(int count)
        {
            lock (this.syncLock)
            {
                // Size 8 with 6 used and a request for 5 bytes: the new array is max(16, 11) = 16
                // bytes, the data moves to index 0, head becomes 6 and tail 0.
                if (count > this.Free)
                {
                    // Create new larger buffer
                    byte[] newBuffer = new byte[Math.Max(this.Size * 2, this.Used + count)];

                    // Copy the existing buffer
                    int bytes = this.Used;
                    this.InternalDequeue(newBuffer, 0, bytes);

                    // Update the buffer variables, with the data positioned at the start of the buffer
                    this.buffer = newBuffer;
                    // InternalDequeue brought Used to zero, so it is restored from the saved count
                    // and head placed just past the copied data.
                    this.head = this.Used = bytes;
                    this.tail = 0;
                }
            }
        }

        public virtual int Enqueue(byte[] source, int offset, int count)
        {
            lock (this.syncLock)
            {
                // Bytes beyond Free are not stored; the returned count tells the caller how many
                // were taken, and callers needing all of them call EnsureSpace first.
                if (count > this.Free)
                {
                    count = this.Free;
                }

                if (count > 0)
                {
                    if ((this.head + count) > this.buffer.Length)
                    {
                        int firstCopy = this.buffer.Length - this.head;
                        Buffer.BlockCopy(source, offset, this.buffer, this.head, firstCopy);
                        Buffer.BlockCopy(source, offset + firstCopy, this.buffer, 0, count - firstCopy);
                        this.head = (this.head + count) % this.buffer.Length;
                    }
                    else
                    {
                        Buffer.BlockCopy(source, offset, this.buffer, this.head, count);
                        this.head += count;
                    }

                    this.Used += count;
                }

                return count;
            }
        }

        /// <summary>
        /// Peek a value from the buffer.
        /// </summary>
        /// <param name="offset">Offset from the beginning of the buffer.</param>
        /// <returns>-1 if the offset is beyond the buffer.</returns>
        public int Peek(int offset)
        {
            int value = -1;
            lock (this.syncLock)
            {
                if ((offset >= 0) && (offset < this.Used))
                {
                    // Offset 0 is the byte Dequeue would return next; the index wraps with modulo.
                    value = this.buffer[(this.tail + offset) % this.buffer.Length];
                }
            }

            return value;
        }

        public virtual void Reset()
        {
            lock (this.syncLock)
            {
                // Only the indices and count are cleared; old bytes stay in the array but can no
                // longer be read.
                this.Used = this.head = this.tail = 0;
            }
        }
    }
}
