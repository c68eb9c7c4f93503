namespace ObleMex.Rfid
{
	/// <summary>
	/// Tag finder state.
	/// </summary>
	public enum TagFinderState
	{
		/// <summary>
		/// Disconnected.
		/// </summary>
		Disconnected,

		/// <summary>
		/// Ready to scan.
		/// </summary>
		Ready,

		/// <summary>
		/// Configuring the tag.
		/// </summary>
		Configuring,

		/// <summary>
		/// Executing a scan.
		/// </summary>
		Scanning
	};
}
