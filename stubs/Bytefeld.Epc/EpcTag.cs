// Stands in for the Bytefeld.Epc EPC decoding library, not served here: decodes SGTIN-96 EPCs, anything else as raw.
using System;
using System.Globalization;
using System.Numerics;

namespace Bytefeld.Epc
{
	public partial class EpcTag
	{
		// SGTIN partition table: company prefix bits and digits, item reference bits and digits.
		private static readonly int[,] Partitions = { { 40, 12, 4, 1 }, { 37, 11, 7, 2 }, { 34, 10, 10, 3 }, { 30, 9, 14, 4 }, { 27, 8, 17, 5 }, { 24, 7, 20, 6 }, { 20, 6, 24, 7 } };

		public byte[] Bytes { get; private set; }
		public string Scheme { get; private set; } = "raw";
		public string CompanyPrefix { get; private set; }
		public string ItemReference { get; private set; }
		public string Serial { get; private set; }

		/// <summary>Decodes an EPC given as hex text (as a reader reports it).</summary>
		public static EpcTag FromBinary(string hex)
		{
			hex = (hex ?? string.Empty).Replace(" ", "").Replace("-", "");
			var bytes = new byte[hex.Length / 2];
			for (int i = 0; i < bytes.Length; i++)
				bytes[i] = byte.Parse(hex.Substring(i * 2, 2), NumberStyles.HexNumber, CultureInfo.InvariantCulture);
			return FromBinary(bytes);
		}

		public static EpcTag FromBinary(byte[] bytes)
		{
			var tag = new EpcTag { Bytes = bytes ?? Array.Empty<byte>() };
			if (tag.Bytes.Length == 12 && tag.Bytes[0] == 0x30)
			{
				var bits = new BigInteger(tag.Bytes, isUnsigned: true, isBigEndian: true);
				BigInteger Take(int offset, int length) => (bits >> (96 - offset - length)) & ((BigInteger.One << length) - 1);
				int partition = (int)Take(11, 3);
				if (partition <= 6)
				{
					int companyBits = Partitions[partition, 0], companyDigits = Partitions[partition, 1], itemBits = Partitions[partition, 2], itemDigits = Partitions[partition, 3];
					tag.Scheme = "sgtin";
					tag.CompanyPrefix = Take(14, companyBits).ToString().PadLeft(companyDigits, '0');
					tag.ItemReference = Take(14 + companyBits, itemBits).ToString().PadLeft(itemDigits, '0');
					tag.Serial = Take(58, 38).ToString();
				}
			}
			return tag;
		}

		/// <summary>The pure identity URI, e.g. urn:epc:id:sgtin:0614141.812345.6789, or urn:epc:raw:96.x… for others.</summary>
		public override string ToString()
		{
			if (Scheme == "sgtin")
				return "urn:epc:id:sgtin:" + CompanyPrefix + "." + ItemReference + "." + Serial;
			return "urn:epc:raw:" + (Bytes.Length * 8) + ".x" + Convert.ToHexString(Bytes);
		}
	}
}
