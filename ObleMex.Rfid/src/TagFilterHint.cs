namespace ObleMex.Rfid
{
	/// <summary>
	/// Indicates the reader operation for which the filter will be used.
	/// This enables the filter to selection appropriate values.
	/// </summary>
	public enum TagFilterHint
	{
		/// <summary>
		/// No hint.
		/// </summary>
		None = 0,

		/// <summary>
		/// Inventory.
		/// </summary>
		Inventory,

		/// <summary>
		/// Access to tags.
		/// </summary>
		TagAccess,

		/// <summary>
		/// Tag finding.
		/// </summary>
		TagFinding
	};
}
