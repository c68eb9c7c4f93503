namespace ObleMex.Rfid
{
	/// <summary>
	/// Performs inventory with filters.
	/// </summary>
	public interface IReaderOperationInventory : IReaderOperation, ITriggerSource, IOutputPowerBounds
	{
		/// <summary>
		/// Tags reported by inventory.
		/// </summary>
		event System.EventHandler<TranspondersEventArgs> TranspondersReceived;

		/// <summary>
		/// Defines how inventories are configured.
		/// </summary>
		TagFilterFields Filter { get; set; }
	}
}
