namespace ObleMex.Rfid
{
	/// <summary>
	/// Operation to perform.
	/// </summary>
	public enum TagAccessOperation
	{
		/// <summary>
		/// Read a tag.
		/// </summary>
		Read = 0,

		/// <summary>
		/// Write a tag.
		/// </summary>
		Write = 1,

		/// <summary>
		/// Lock a tag.
		/// </summary>
		Lock = 2,

		/// <summary>
		/// Kill a tag.
		/// </summary>
		Kill = 3,

		/// <summary>
		/// Lock a block permanently.
		/// </summary>
		BlockPermalock = 4,
	}
}
