using System;

namespace ObleMex.Rfid
{
	/// <summary>
	/// Reader trigger source. This includes the source and functionality for the trigger.
	/// </summary>
	public interface ITriggerSource
	{
		/// <summary>
		/// The user trigger to associate.
		/// </summary>
		int TriggerIndex { get; set; }

		/// <summary>
		/// Indicates a hardware trigger. Software triggers are virtual.
		/// </summary>
		bool IsTriggerHardware { get; }

		/// <summary>
		/// An active recurring hardware trigger which causes repetitive inventory.
		/// </summary>
		TimeSpan TriggerInterval { get; set; }
	}
}
