using System;
using ObleMex.Rfid.AsciiProtocol.DataBlock;

namespace ObleMex.Rfid
{
    /// <summary>
    /// Filters transponders by memory bank, data and location within the memory. 
    /// </summary>
    public class TagFilter
    {
        /// <summary>
        /// Gets the memory bank where the filter should be applied.
        /// </summary>
        public MemoryBank Memory { get; private set; }

        /// <summary>
        /// Gets the memory data for filtering. 
        /// </summary>
        public TagMemory Mask { get; private set; }

        /// <summary>
        /// Gets the bit offset for filter based on <paramref name="Mask"/>.
        /// </summary>
        public int BitOffset { get; private set; }

        /// <summary>
        /// Gets the bit length for <paramref name="Mask"/> for filtering. 
        /// </summary>
        public int BitLength { get; private set; }

        /// <summary>
        /// Gets the hint for the filter to optimize performance.
        /// </summary>
        public TagFilterHint Hint { get; private set; }

        /// <summary>
        /// Gets a value indicating whether the filter matching semantics should be inverted (i.e. whether to report the inverse of the filter) where <c>true</c> inverts the meaning otherwise <c>false</c>.
        /// </summary>
        public bool Invert { get; private set; }

        /// <summary>
        /// Gets the output power for the filter or <c>null</c> for unspecified (i.e. default) power.
        /// </summary>
        public int? OutputPower { get; private set; }

        /// <summary>
        /// Gets the spec session.
        /// </summary>
        public int Session { get; private set; }

        /// <summary>
        /// Gets the number of tags expected to match this filter.
        /// </summary>
        public int TagPopulationTarget { get; private set; }

        /// <summary>
        /// Instances come only from the factories, and every modifier returns a copy. A TagFilter
        /// therefore never changes after it is created.
        /// </summary>
        private TagFilter()
        {
        }

        private TagFilter(TagFilter other)
        {
            // Copy for the modifier methods. Mask is shared by reference, not duplicated.
            this.BitLength = other.BitLength;
            this.BitOffset = other.BitOffset;
            this.Hint = other.Hint;
            this.Invert = other.Invert;
            this.Mask = other.Mask;
            this.Memory = other.Memory;
            this.OutputPower = other.OutputPower;
            this.Session = other.Session;
            this.TagPopulationTarget = other.TagPopulationTarget;
        }

        /// <summary>
        /// Creates a tag filter that matches to all transponders of any type in the air.
        /// </summary>
        /// <returns>Tag filter that matches all.</returns>
        public static TagFilter All()
        {
            // An empty mask on the EPC bank with offset and length 0, so there are no bits to
            // compare.
            return TagFilter.ForMemory(MemoryBank.Epc, new TagMemory(null, 0, 0), 0, 0);
        }

        /// <summary>
        /// Creates the tag filter that matches the supplied Epc data.
        /// </summary>
        /// <param name="epc">Epc data.</param>
        /// <returns>Tag filter matching the specified Epc.</returns>
        public static TagFilter ForEpc(TagMemory epc)
        {
            // The mask starts after the first two words of the EPC bank. Epc.Bits is 2 × 16 = 32,
            // so a 12-byte EPC covers bits 32 to 127.
            return TagFilter.ForMemory(MemoryBank.Epc, epc, TagMemoryOffset.Epc.Bits, epc.LengthBits);
        }

        /// <summary>
        /// Creates the tag filter that matches the supplied Epc data.
        /// </summary>
        /// <param name="epcHex">Epc data in hexadecimal.</param>
        /// <returns>Tag filter matching the specified Epc.</returns>
        public static TagFilter ForEpc(string epcHex)
        {
            return TagFilter.ForEpc(TagMemory.Parse(epcHex));
        }

        /// <summary>
        /// Creates a tag filter that matches transponders with the specified TID data.
        /// </summary>
        /// <param name="tid">TID data.</param>
        /// <returns>TagFilter matching the specified TID.</returns>
        public static TagFilter ForTid(TagMemory tid)
        {
            // TID masks start at bit 0 of the TID bank.
            return TagFilter.ForMemory(MemoryBank.Tid, tid, 0, tid.LengthBits);
        }

        /// <summary>
        /// Create a tag filter from the supplied parameters.
        /// </summary>
        /// <param name="memory">Memory bank to filter against.</param>
        /// <param name="maskHex">Mask for filtering in hexadecimal.</param>
        /// <param name="bitOffset">Bit offset for filter.</param>
        /// <param name="bitLength">Bit length for filter.</param>
        /// <returns>Tag filter.</returns>
        public static TagFilter ForMemory(MemoryBank memory, string maskHex, int bitOffset, int bitLength)
        {
            return TagFilter.ForMemory(memory, TagMemory.Parse(maskHex), bitOffset, bitLength);
        }

        /// <summary>
        /// Create a tag filter from the supplied parameters.
        /// </summary>
        /// <param name="memory">Memory bank to filter against.</param>
        /// <param name="mask">Mask for filtering.</param>
        /// <param name="bitOffset">Bit offset for filter.</param>
        /// <param name="bitLength">Bit length for filter.</param>
        /// <returns>Tag filter.</returns>
        public static TagFilter ForMemory(MemoryBank memory, TagMemory mask, int bitOffset, int bitLength)
        {
            // bitLength must fit in the mask; a 4-byte mask allows up to 32 bits. bitOffset has no
            // upper limit here.
            if (mask == null)
                throw new ArgumentNullException("mask");

            if (bitLength < 0)
                throw new ArgumentOutOfRangeException("bitLength", "bitLength cannot be less than 0");
            if (bitOffset < 0)
                throw new ArgumentOutOfRangeException("bitOffset", "bitOffset cannot be less than 0");
            if (bitLength > mask.LengthBits)
                throw new ArgumentException("bitLength too long. bitLength must be less than or equal to the length of the mask in bits.", "bitLength");

            // Defaults are the Inventory hint, session 1, a population of 16, normal matching and
            // unspecified power.
            return new TagFilter()
            {
                BitLength = bitLength,
                BitOffset = bitOffset,
                Hint = TagFilterHint.Inventory,
                Invert = false,
                Mask = mask,
                Memory = memory,
                OutputPower = null,
                Session = 1,
                TagPopulationTarget = 16
            };
        }

        /// <summary>
        /// Sets the output power for the filter.
        /// </summary>
        /// <param name="outputPower">Output power.</param>
        /// <returns>Tag filter with specified output power.</returns>
        public TagFilter AtPower(int? outputPower)
        {
            // Each modifier returns this when nothing changes and a copy otherwise, so callers
            // must use the returned filter.
            if (this.OutputPower == outputPower)
                return this;
            var updated = new TagFilter(this);
            updated.OutputPower = outputPower;
            return updated;
        }

        /// <summary>
        /// Sets the <paramref name="Invert"/> flag of the filter so that the matching semantics are as normal.
        /// </summary>
        /// <remarks>It is recommended that this call precede relevant calls to set the session flags when using TagFinding or Inventory hints - however, this is not necessary for the TagAccess hint.</remarks>
        /// <returns>Tag filter with matching semantics set.</returns>
        public TagFilter Matching()
        {
            if (this.Invert)
            {
                var updated = new TagFilter(this);
                updated.Invert = false;
                return updated;
            }
            return this;
        }

        /// <summary>
        /// Sets the <paramref name="Invert"/> flag of the filter so that the matching semantics are inverted.
        /// </summary>
        /// <returns>Tag filter with non matching semantics set.</returns>
        public TagFilter NonMatching()
        {
            if (this.Invert)
                return this;
            var updated = new TagFilter(this);
            updated.Invert = true;
            return updated;
        }

        /// <summary>
        /// Sets the filter for optimized hinting for use with inventory operations.
        /// </summary>
        /// <returns>Tag filter with an Inventory hint set.</returns>
        public TagFilter ForInventory()
        {
            return this.ForHint(TagFilterHint.Inventory);
        }

        /// <summary>
        /// Sets the filter for optimized hinting for use with tag finding operations.
        /// </summary>
        /// <returns>Tag filter with a TagFinding hint set.</returns>
        public TagFilter ForTagFinding()
        {
            return this.ForHint(TagFilterHint.TagFinding);
        }

        /// <summary>
        /// Sets the filter for optimized hinting for use with tag access operations such as Read, Write etc.
        /// </summary>
        /// <returns>Tag filter with a TagAccess hint set.</returns>
        public TagFilter ForTagAccess()
        {
            return this.ForHint(TagFilterHint.TagAccess);
        }

        /// <summary>
        /// Expect that the set of transponders to match the filter is a single transponder.
        /// </summary>
        /// <returns>Tag filter with a Session set appropriately.</returns>
        public TagFilter ExpectOne()
        {
            return this.ExpectPopulation(1);
        }

        /// <summary>
        /// Expect that the set of transponders to match the filter are many transponders.
        /// </summary>
        /// <returns>Tag filter with a Session set appropriately.</returns>
        public TagFilter ExpectMany()
        {
            // 1000 stands for many. Under TagAccess, any count other than 1 gives session 1.
            return this.ExpectPopulation(1000);
        }

        /// <summary>
        /// Expect that the set of transponders to match the filter are the specified number of transponders.
        /// </summary>
        /// <returns>Tag filter with a Session set appropriately.</returns>
        public TagFilter ExpectPopulation(int tagCount)
        {
            // Under the TagAccess hint, the session follows the population: 2 for one tag, 1
            // otherwise. Other hints keep the current session. For example,
            // ForTagAccess().ExpectOne() gives session 2.
            var session = this.Hint == TagFilterHint.TagAccess ? (tagCount == 1) ? 2 : 1 : this.Session;
            if ((this.TagPopulationTarget == tagCount) && (this.Session == session))
                return this;
            var updated = new TagFilter(this);
            updated.TagPopulationTarget = tagCount;
            updated.Session = session;
            return updated;
        }

        /// <summary>
        /// Sets a specific session to use. Default sessions will be used if not specified. Useful in multi-reader systems and where more than one methodology is being used for identifying transponders.
        /// </summary>
        /// <param name="session">Spec session to use with the filter.</param>
        /// <returns>TagFilter with session set.</returns>
        public TagFilter UseSession(int session)
        {
            // Sessions 0 to 3 are accepted. A later hint call, or a population change under
            // TagAccess, replaces the session chosen here.
            if ((session < 0) || (session > 3))
                throw new ArgumentOutOfRangeException("session");
            if (this.Session == session)
                return this;
            var updated = new TagFilter(this);
            updated.Session = session;
            return updated;
        }

        private TagFilter ForHint(TagFilterHint hint)
        {
            // Every hint sets its own session: Inventory 1, TagFinding 0, and TagAccess 2 for a
            // single-tag population, else 1. A hint call after UseSession therefore discards the
            // chosen session.
            var session = 1;
            switch (hint)
            {
                case TagFilterHint.TagAccess:
                    session = this.TagPopulationTarget == 1 ? 2 : 1;
                    break;
                case TagFilterHint.TagFinding:
                    session = 0;
                    break;
            }
            // Returns this only when both the hint and the session already match.
            if ((this.Hint == hint) && (this.Session == session))
                return this;
            var updated = new TagFilter(this);
            updated.Hint = hint;
            updated.Session = session;
            return updated;
        }
    }
}
