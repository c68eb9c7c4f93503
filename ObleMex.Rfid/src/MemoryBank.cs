namespace ObleMex.Rfid
{
	/// <summary>
	/// Tag memory bank.
	/// </summary>
	public enum MemoryBank
	{
		/// <summary>
		/// Lock and access passwords.
		/// </summary>
		Reserved = 0x00,

		/// <summary>
		/// Electronic product code.
		/// </summary>
		Epc = 0x01,

		/// <summary>
		/// Tag and manufacturer IDs.
		/// </summary>
		Tid = 0x02,

		/// <summary>
		/// User programmable storage.
		/// </summary>
		User = 0x03
	}
}
