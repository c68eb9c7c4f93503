using System;

namespace ObleMex.Rfid
{
	/// <summary>
	/// Fields to report about a transponder found during inventory.
	/// </summary>
	[Flags]
	public enum TagFields
	{
		/// <summary>
		/// No fields.
		/// </summary>
		None = 0,

		/// <summary>
		/// Whether to report EPC.
		/// </summary>
		Epc = 0x01,

		/// <summary>
		/// Whether to report PC bits.
		/// </summary>
		PC = 0x02,

		/// <summary>
		/// Whether to report CRC.
		/// </summary>
		Crc = 0x04,

		/// <summary>
		/// Whether to report tag and manufacturer IDs.
		/// </summary>
		Tid = 0x08,

		/// <summary>
		/// Whether to report zero-based read reference for this inventory.
		/// </summary>
		Index = 0x10,

		/// <summary>
		/// Whether to report signal strength.
		/// </summary>
		Rssi = 0x20,

		/// <summary>
		/// Whether to report phase information.
		/// </summary>
		Phase = 0x40,

		/// <summary>
		/// Whether to report channel information.
		/// For use with US band only.
		/// </summary>
		Channel = 0x80,

		/// <summary>
		/// Default fields: (Epc).
		/// </summary>
		Default = Epc,
	}
}
