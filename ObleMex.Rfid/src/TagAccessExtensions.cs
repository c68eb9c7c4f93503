/*
 * Lets a filter/report pair be extended with one tag access. Each method builds the access through
 * the matching TagAccess factory and combines it with the pair's Filter and Report into a
 * TagAccessFilterFields.
 */
namespace ObleMex.Rfid
{
    public static class TagAccessExtensions
    {
        public static TagAccessFilterFields Kill(this TagFilterFields filterFields, int killPassword, int accessPassword)
        {
            return new TagAccessFilterFields(TagAccess.Kill(killPassword, accessPassword), filterFields);
        }

        public static TagAccessFilterFields Lock(this TagFilterFields filterFields, int lockPayload, int accessPassword = TagAccess.NoPassword)
        {
            return new TagAccessFilterFields(TagAccess.Lock(lockPayload, accessPassword), filterFields);
        }

        public static TagAccessFilterFields Read(this TagFilterFields filterFields, MemoryBank memory, int wordOffset, int wordCount, int accessPassword = TagAccess.NoPassword)
        {
            return new TagAccessFilterFields(TagAccess.Read(memory, wordOffset, wordCount, accessPassword), filterFields);
        }

        /// <summary>
        /// The access word count comes from data.LengthWords, so a 5-byte block counts as 2 words.
        /// </summary>
        public static TagAccessFilterFields Write(this TagFilterFields filterFields, MemoryBank memory, int wordOffset, TagMemory data, int accessPassword = TagAccess.NoPassword)
        {
            return new TagAccessFilterFields(TagAccess.Write(memory, wordOffset, data, accessPassword), filterFields);
        }

        /// <summary>
        /// A null or empty hex string parses to empty memory, giving a write of zero words.
        /// </summary>
        public static TagAccessFilterFields Write(this TagFilterFields filterFields, MemoryBank memory, int wordOffset, string dataHex, int accessPassword = TagAccess.NoPassword)
        {
            return new TagAccessFilterFields(TagAccess.Write(memory, wordOffset, TagMemory.Parse(dataHex), accessPassword), filterFields);
        }
    }
}
