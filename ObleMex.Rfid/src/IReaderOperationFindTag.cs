namespace ObleMex.Rfid
{
	/// <summary>
	/// Operation to find a tag.
	/// </summary>
	public interface IReaderOperationFindTag : IReaderOperation, ITriggerSource, IOutputPowerBounds
	{
		/// <summary>
		/// Signal meter value.
		/// </summary>
		event System.EventHandler<TagFoundEventArgs> TagFindUpdate;

		/// <summary>
		/// Tag find with state.
		/// </summary>
		event System.EventHandler TagFindStateChanged;

		/// <summary>
		/// Tags reported by inventory.
		/// </summary>
		event System.EventHandler<TranspondersEventArgs> TranspondersReceived;

		/// <summary>
		/// The tag filter for access.
		/// </summary>
		TagFilter Filter { get; set; }

		/// <summary>
		/// Tag finder state.
		/// </summary>
		TagFinderState TagFindState { get; }
	}
}
