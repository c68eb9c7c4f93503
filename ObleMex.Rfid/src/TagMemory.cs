/*
 * Holds a block of transponder memory bytes, made either by copying a slice of an array or by
 * parsing hex, and reports its size in bits, bytes and 16-bit words. No member changes the bytes
 * after construction: ToArray hands out copies, and ToBase16 caches its hex text after the first
 * call.
 */
using System;
using ObleMex.Rfid.AsciiProtocol.DataBlock;

namespace ObleMex.Rfid
{
    public class TagMemory
    {
        private string hex;
        private byte[] data;

        /// <summary>
        /// Keeps the supplied array itself without copying; only Parse calls this constructor.
        /// </summary>
        private TagMemory(byte[] data)
        {
            if (data == null)
                throw new ArgumentNullException("data");
            this.data = data;
        }

        public TagMemory(byte[] data, int offset, int length)
        {
            // A null array counts as length 0, so only offset 0 with length 0 passes, as
            // TagFilter.All uses; for a 4-byte array, offset 1 with length 3 is accepted but
            // length 4 throws.
            var arrayLength = (data == null) ? 0 : data.Length;
            if ((offset < 0) || (offset > arrayLength))
                throw new ArgumentOutOfRangeException("offset");
            if ((length < 0) || ((offset + length) > arrayLength))
                throw new ArgumentOutOfRangeException("length");

            if (data == null)
            {
                this.data = new byte[0];
                return;
            }

            this.data = new byte[length];
            Buffer.BlockCopy(data, offset, this.data, 0, length);
        }

        public int LengthBits { get { return (this.LengthBytes * 8); } }

        public int LengthBytes { get { return (this.data != null) ? this.data.Length : 0; } }

        /// <summary>
        /// Integer division drops an odd trailing byte: 5 bytes give 40 bits but 2 words.
        /// </summary>
        public int LengthWords { get { return this.LengthBytes / 2; } }

        public static TagMemory Parse(string hex)
        {
            TagMemory tagMemory = null;
            if (string.IsNullOrEmpty(hex))
            { 
                tagMemory = new TagMemory(new byte[0]);
            }
            else
            { 
                tagMemory = new TagMemory(Base16Encoding.Parse(hex));
            }
            return tagMemory;
        }

        /// <summary>
        /// Copies the tag memory into an array.
        /// </summary>
        /// <returns>Byte array copy of the tag memory.</returns>
        public byte[] ToArray()
        {
            byte[] copy;
            if ((this.data == null) || (this.data.Length == 0))
            {
                copy = new byte[0];
            }
            else
            { 
                copy = new byte[this.data.Length];
                Buffer.BlockCopy(this.data, 0, copy, 0, this.data.Length);
            }
            return copy;
        }

        public string ToBase16()
        {
            // The cache stays valid because nothing writes data after construction.
            if (this.hex == null)
                this.hex = Base16Encoding.ToBase16(this.data);
            return this.hex;
        }
    }
}
