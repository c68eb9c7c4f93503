namespace ObleMex.Rfid
{
	/// <summary>
	///	Operation to read transponders.
	/// </summary>
	public interface IReaderOperationTransponders : IReaderOperation, ITriggerSource, IOutputPowerBounds
	{
		/// <summary>
		/// Tags reported by inventory.
		/// </summary>
		event System.EventHandler<TranspondersEventArgs> TranspondersReceived;

		/// <summary>
		/// The tag filter for access.
		/// </summary>
		TagFilter Filter { get; set; }

		/// <summary>
		/// The tag fields to report.
		/// </summary>
		TagFields Report { get; set; }

		/// <summary>
		/// The transponders found with this operation.
		/// </summary>
		System.Collections.Generic.IEnumerable<ObleMex.Rfid.AsciiProtocol.TransponderData> Transponders { get; }
	}
}
