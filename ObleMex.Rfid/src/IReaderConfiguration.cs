/*
 * Exposes a reader's maximum and minimum output power as integers.
 */
namespace ObleMex.Rfid
{
    public interface IReaderConfiguration
    {
        int MaximumOutputPower { get; }

        int MinimumOutputPower { get; }
    }
}
