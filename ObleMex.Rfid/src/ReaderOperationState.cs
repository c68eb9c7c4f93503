namespace ObleMex.Rfid
{
	/// <summary>
	/// Reader operation state.
	/// </summary>
	public enum ReaderOperationState
	{
		/// <summary>
		/// Disabled, e.g. not possible to use.
		/// </summary>
		Disabled,

		/// <summary>
		/// Enabled but not currently performing an operation.
		/// </summary>
		Inactive,

		/// <summary>
		/// Enabled and currently performing an operation.
		/// </summary>
		Active,
	}
}
