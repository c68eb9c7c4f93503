namespace ObleMex.Rfid
{
	/// <summary>
	/// Operation to read or write transponders.
	/// </summary>
	public interface IReaderOperationTranspondersAccess : IReaderOperationTransponders
	{
		/// <summary>
		/// The tag access operation.
		/// </summary>
		TagAccess Access { get; set; }
	}
}
