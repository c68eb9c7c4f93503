namespace ObleMex.Rfid.AsciiOperations
{
	/// <summary>
	/// Maps an RSSI in dBm onto 0 to 100 percent over the weakest and strongest values seen
	/// since the last Reset.
	/// </summary>
	public class SignalNormalize : ISignalNormalize
	{
		private int? weakest;
		private int? strongest;

		public void Reset()
		{
			this.weakest = null;
			this.strongest = null;
		}

		public int Normalize(int? rssi)
		{
			if (!rssi.HasValue)
			{
				return 0;
			}
			int value = rssi.Value;
			this.weakest = System.Math.Min(this.weakest ?? -80, value);
			this.strongest = System.Math.Max(this.strongest ?? -30, value);
			int range = this.strongest.Value - this.weakest.Value;
			return range <= 0 ? 100 : 1 + (99 * (value - this.weakest.Value)) / range;
		}
	}
}
