namespace ObleMex.Rfid.AsciiOperations
{
	/// <summary>
	/// Normalize values, e.g. RSSI.
	/// </summary>
	public interface ISignalNormalize
	{
		/// <summary>
		/// Reset state relating to filtering.
		/// </summary>
		void Reset();

		/// <summary>
		/// Normalize a signal strength.
		/// </summary>
		/// <param name="rssi">Signal strength in dBm, e.g. -100. Zero indicates no value. If null, previous <paramref name="rssi"/> is returned</param>
		/// <returns>Normalized value in a range 0..999.</returns>
		int Normalize(int? rssi);
	}
}
