namespace ObleMex.Rfid
{
    /// <summary>
    /// Offsets into the transponder memory banks, by memory bank.
    /// </summary>
    public struct TagMemoryOffset
    {
        /// <summary>
        /// Gets the number of words offset into the memory bank.
        /// </summary>
        public int Words { get; private set; }

        /// <summary>
        /// Gets the number of bits offset into the memory bank.
        /// </summary>
        public int Bits
        {
            // A word is 16 bits, so Epc at word 2 is bit 32 and PC at word 1 is bit 16.
            get { return Words * 16; }
        }

        /// <summary>
        /// Gets the memory bank for the offset.
        /// </summary>
        public MemoryBank Bank { get; private set; }

        /// <summary>
        /// Gets a value indicating the PC memory bank and offset.
        /// </summary>
        public static TagMemoryOffset PC
        {
            get
            {
                // Each read returns a new value. PC and Epc are in the EPC bank, and both
                // passwords are in the Reserved bank.
                return new TagMemoryOffset() { Words = 1, Bank = MemoryBank.Epc };
            }
        }

        /// <summary>
        /// Gets a value indicating the Epc memory bank and offset.
        /// </summary>
        public static TagMemoryOffset Epc
        {
            get
            {
                return new TagMemoryOffset() { Words = 2, Bank = MemoryBank.Epc };
            }
        }

        /// <summary>
        /// Gets a value indicating the AccessPassword memory bank and offset.
        /// </summary>
        public static TagMemoryOffset AccessPassword
        {
            get
            {
                // The access password is at word 2 and the kill password at word 0 of the Reserved
                // bank.
                return new TagMemoryOffset() { Words = 2, Bank = MemoryBank.Reserved };
            }
        }

        /// <summary>
        /// Gets a value indicating the KillPassword memory bank and offset.
        /// </summary>
        public static TagMemoryOffset KillPassword
        {
            get
            {
                return new TagMemoryOffset() { Words = 0, Bank = MemoryBank.Reserved };
            }
        }
    }
}
