/*
 * Byte ring buffer that also counts the complete delimiter-terminated lines it holds, so text can
 * be written and read back line by line. Enqueue and Dequeue scan the bytes passing in and out for
 * the delimiter pattern, each keeping its own match position, and raise or lower one shared line
 * count under a lock. ReadLine uses that count to return at once when no line is complete;
 * otherwise it peeks for the first delimiter, dequeues through it and decodes the text before it.
 * WriteLine strips trailing CR and LF from the text and appends one delimiter, growing the buffer
 * first.
 */
namespace ObleMex.Rfid.AsciiProtocol.Platforms
{
    using System;
    using System.Text;
    using System.Threading;

    public class LineRingBuffer : RingBuffer, ILineRingBuffer
    {
        /// <summary>
        /// Delimiter bytes that end a line; the constructor requires at least one byte.
        /// </summary>
        private byte[] newLinePattern;
        /// <summary>
        /// Count of complete delimiters in the buffer, held as a long so Interlocked can read and
        /// change it; raised by Enqueue and lowered by Dequeue.
        /// </summary>
        private long numberOfLines;
        /// <summary>
        /// How many delimiter bytes the incoming stream has matched so far; it is kept across
        /// Enqueue calls, so a CRLF split over two writes still counts as one line.
        /// </summary>
        private int linePatternIndexIn;
        /// <summary>
        /// The same match position for bytes leaving through Dequeue, so the count drops once for
        /// each delimiter removed.
        /// </summary>
        private int linePatternIndexOut;
        /// <summary>
        /// Scratch array reused by ReadLine, replaced only when a line is longer than it.
        /// </summary>
        private byte[] lineBuffer;
        private object syncLock = new object();

        public LineRingBuffer(int size, byte[] newLinePattern, Encoding encoding)
            : base(size)
        {
            if (newLinePattern == null)
            {
                throw new ArgumentNullException(nameof(newLinePattern));
            }

            if (newLinePattern.Length < 1)
            {
                throw new ArgumentException("newLinePattern must be at least one byte");
            }

            if (encoding == null)
            {
                throw new ArgumentNullException(nameof(encoding));
            }

            this.newLinePattern = newLinePattern;
            this.Encoding = encoding;
        }

        /// <summary>
        /// Enqueue sets this true whenever a delimiter completes; this class never clears it, so
        /// the reader of the flag must reset it.
        /// </summary>
        public bool LinesAdded { get; set; }

        public int NumberOfLines
        {
            get { return (int)Interlocked.Read(ref this.numberOfLines); }
        }

        public Encoding Encoding { get; private set; }

        /// <summary>
        /// Create a buffer of the given size for lines delimited by CRLF with
        /// Utf8 encoding intended for response lines.
        /// </summary>
        public static ILineRingBuffer LineRingBufferResponse(int size)
        {
            return new LineRingBuffer(size, new byte[] { (byte)'\r', (byte)'\n' }, Encoding.UTF8);
        }

        /// <summary>
        /// Create a buffer of the given size for lines delimited by CR with
        /// Utf8 encoding intended for passing commands.
        /// </summary>
        public static ILineRingBuffer LineRingBufferCommand(int size)
        {
            return new LineRingBuffer(size, new byte[] { (byte)'\r' }, Encoding.UTF8);
        }

        public override int Dequeue(byte[] destination, int offset, int count)
        {
            lock (this.syncLock)
            {
                // The count is corrected from the bytes actually removed, which can be fewer than
                // asked for when the buffer holds less.
                int dequeued = base.Dequeue(destination, offset, count);
                this.MaintainLineCount(destination, offset, dequeued);
                return dequeued;
            }
        }

        public override int Enqueue(byte[] source, int offset, int count)
        {
            int enqueued;
            lock (this.syncLock)
            {
                enqueued = base.Enqueue(source, offset, count);
                for (int index = 0; index < enqueued; index++)
                {
                    // With CRLF, the bytes 'a', '\r', '\n' leave the index at 0, 1, then 2;
                    // reaching the pattern length counts one line and sets the index back to 0.
                    if (this.newLinePattern[this.linePatternIndexIn] == source[offset + index])
                    {
                        this.linePatternIndexIn++;
                        if (this.linePatternIndexIn >= this.newLinePattern.Length)
                        {
                            Interlocked.Increment(ref this.numberOfLines);
                            this.linePatternIndexIn = 0;
                            this.LinesAdded = true;
                        }
                    }
                    else
                    {
                        // A broken delimiter starts over, as ReadLine's scan does.
                        this.linePatternIndexIn = 0;
                    }
                }
            }

            return enqueued;
        }

        public string ReadLine()
        {
            string line = null;
            int index = 0;
            // The line count lets ReadLine return null without scanning when no complete line is
            // held.
            if (this.NumberOfLines > 0)
            {
                // Peeks from the oldest byte and matches the delimiter the same way Enqueue does,
                // so the first full match ends the line.
                for (int offset = 0; offset < this.Used; offset++)
                {
                    if (this.newLinePattern[index] == this.Peek(offset))
                    {
                        index++;
                        if (index >= this.newLinePattern.Length)
                        {
                            // For "OK\r\n" the LF is at offset 3, so lineLength is 4, all four
                            // bytes are dequeued and the first 2 are decoded as "OK".
                            int lineLength = offset + 1;
                            if ((this.lineBuffer == null) || (this.lineBuffer.Length < lineLength))
                            {
                                // At least 128 bytes, so short lines keep reusing one array
                                // instead of allocating each time.
                                this.lineBuffer = new byte[Math.Max(128, lineLength)];
                            }

                            // Going through Dequeue also lowers the line count by the one
                            // delimiter removed.
                            this.Dequeue(this.lineBuffer, 0, lineLength);

                            if (lineLength >= this.newLinePattern.Length)
                            {
                                line = this.Encoding.GetString(this.lineBuffer, 0, lineLength - this.newLinePattern.Length);
                            }
                            else
                            {
                                // For some reason what we dequeued did not contain the line pattern
                                line = string.Empty;
                            }

                            break;
                        }
                    }
                    else
                    {
                        if (index > 0)
                        {
                            index = 0;
                        }
                    }
                }
            }

            // Null when no complete line is found; a bare "\r\n" gives lineLength 2 and decodes to
            // an empty string.
            return line;
        }

        public override void Reset()
        {
            lock (this.syncLock)
            {
                base.Reset();
                // Clearing both match positions keeps a partial delimiter from before the reset
                // from pairing with new bytes.
                this.numberOfLines = 0;
                this.linePatternIndexIn = 0;
                this.linePatternIndexOut = 0;
            }
        }

        public void WriteLine(string line)
        {
            // An empty string is allowed and writes only the delimiter; null is refused.
            if (line == null)
            {
                throw new ArgumentNullException(nameof(line), "You can only write an empty string to the buffer, null (Nothing in Visual Basic) is not valid");
            }

            if (line.Length > 0)
            {
                byte[] lineBytes = this.Encoding.GetBytes(line);
                int index = lineBytes.Length;
                // Trims trailing CR and LF bytes so the buffer's own delimiter is not doubled:
                // "AB\r\n" is stored as "AB" plus the pattern, and a line of only CR and LF leaves
                // index 0 and writes just the delimiter.
                while ((lineBytes[index - 1] == '\r') || (lineBytes[index - 1] == '\n'))
                {
                    index--;
                    if (index == 0)
                    {
                        break;
                    }
                }

                if (index > 0)
                {
                    // Enqueue stores no more than Free bytes, so space is grown first to take the
                    // whole line.
                    this.EnsureSpace(index);
                    this.Enqueue(lineBytes, 0, index);
                }
            }

            this.EnsureSpace(this.newLinePattern.Length);
            this.Enqueue(this.newLinePattern, 0, this.newLinePattern.Length);
        }

        /// <summary>
        /// Walks the removed bytes with the outgoing match position and decrements the shared count
        /// for each completed delimiter.
        /// </summary>
        private int MaintainLineCount(byte[] buffer, int offset, int count)
        {
            int dequeuedLines = 0;
            for (int index = 0; index < count; index++)
            {
                if (this.newLinePattern[this.linePatternIndexOut] == buffer[offset + index])
                {
                    this.linePatternIndexOut++;
                    if (this.linePatternIndexOut >= this.newLinePattern.Length)
                    {
                        Interlocked.Decrement(ref this.numberOfLines);
                        dequeuedLines++;
                        this.linePatternIndexOut = 0;
                    }
                }
                else
                {
                    this.linePatternIndexOut = 0;
                }
            }

            return dequeuedLines;
        }
    }
}
