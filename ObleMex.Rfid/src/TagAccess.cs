namespace ObleMex.Rfid
{
    /// <summary>
    /// Tag access operation.
    /// </summary>
    public class TagAccess
    {
        /// <summary>
        /// Zero is the default wherever a command needs no access password.
        /// </summary>
        public const int NoPassword = 0;

        /// <summary>
        /// Uses the BlockPermalock operation with no mask. The block pointer and block range are
        /// stored in WordOffset and WordCount, which here count blocks, not a word position.
        /// </summary>
        public static TagAccess BlockPermalockRead(int blockPtr, int blockRange, int accessPassword = NoPassword)
        {
            return new TagAccess()
            {
                AccessPassword = accessPassword,
                Data = null,
                Operation = TagAccessOperation.BlockPermalock,
                WordCount = blockRange,
                WordOffset = blockPtr,
            };
        }

        /// <summary>
        /// Same operation as BlockPermalockRead, with Data holding the mask. A non-null Data is the
        /// only thing that sets the lock form apart from the read form.
        /// </summary>
        public static TagAccess BlockPermalockLock(TagMemory mask, int blockPtr, int blockRange, int accessPassword = NoPassword)
        {
            return new TagAccess()
            {
                AccessPassword = accessPassword,
                Data = mask,
                Operation = TagAccessOperation.BlockPermalock,
                WordCount = blockRange,
                WordOffset = blockPtr,
            };
        }

        /// <summary>
        /// Gets the access password.
        /// </summary>
        public int AccessPassword { get; private set; }

        /// <summary>
        /// Gets the data.
        /// </summary>
        public TagMemory Data { get; private set; }

        /// <summary>
        /// Gets the kill password.
        /// </summary>
        public int KillPassword { get; private set; }

        /// <summary>
        /// Gets the lock configuration.
        /// </summary>
        public int LockPayload { get; private set; }

        /// <summary>
        /// Gets the memory bank for access.
        /// </summary>
        public MemoryBank Memory { get; private set; }

        /// <summary>
        /// Gets the operation.
        /// </summary>
        public TagAccessOperation Operation { get; private set; }

        /// <summary>
        /// Gets the word count of the access (i.e. the number of words being accessed).
        /// </summary>
        public int WordCount { get; private set; }

        /// <summary>
        /// Gets the word offset of the access (i.e. the word starting address).
        /// </summary>
        public int WordOffset { get; private set; }

        /// <summary>
        /// Creates a kill operation.
        /// </summary>
        /// <param name="killPassword">Kill password.</param>
        /// <param name="accessPassword">Access password.</param>
        /// <returns>Kill operation.</returns>
        public static TagAccess Kill(int killPassword, int accessPassword)
        {
            // Memory, Data and the word fields keep their defaults. Unlike the read and write
            // factories, the access password has no default here.
            return new TagAccess()
            {
                AccessPassword = accessPassword,
                KillPassword = killPassword,
                Operation = TagAccessOperation.Kill,
            };
        }

        /// <summary>
        /// Creates a lock operation.
        /// </summary>
        /// <param name="lockPayload">Lock configuration.</param>
        /// <param name="accessPassword">Access password.</param>
        /// <returns>Lock operation.</returns>
        public static TagAccess Lock(int lockPayload, int accessPassword)
        {
            // lockPayload is stored as given, without checks.
            return new TagAccess()
            {
                AccessPassword = accessPassword,
                LockPayload = lockPayload,
                Operation = TagAccessOperation.Lock,
            };
        }

        /// <summary>
        /// Creates a read operation.
        /// </summary>
        /// <param name="memory">Memory bank.</param>
        /// <param name="wordOffset">Word offset.</param>
        /// <param name="wordCount">The number of words to read.</param>
        /// <param name="accessPassword">Access password.</param>
        /// <returns>Read operation.</returns>
        public static TagAccess Read(MemoryBank memory, int wordOffset, int wordCount, int accessPassword = NoPassword)
        {
            // wordOffset and wordCount are not checked here.
            return new TagAccess()
            {
                AccessPassword = accessPassword,
                Memory = memory,
                Operation = TagAccessOperation.Read,
                WordCount = wordCount,
                WordOffset = wordOffset,
            };
        }

        /// <summary>
        /// Creates a write operation.
        /// </summary>
        /// <param name="memory">Memory bank.</param>
        /// <param name="wordOffset">Word offset.</param>
        /// <param name="data">Data to be written.</param>
        /// <param name="accessPassword">Access password.</param>
        /// <returns>Write operation.</returns>
        public static TagAccess Write(MemoryBank memory, int wordOffset, TagMemory data, int accessPassword = NoPassword)
        {
            // WordCount is taken from the data: 6 bytes give 3 words, and 5 bytes give 2 because
            // LengthWords rounds down. A null data throws NullReferenceException on that read.
            return new TagAccess()
            {
                AccessPassword = accessPassword,
                Memory = memory,
                Data = data,
                Operation = TagAccessOperation.Write,
                WordOffset = wordOffset,
                WordCount = data.LengthWords,
            };
        }
    }
}
