/*
 * Exposes the minimum and maximum output power as read-only integers.
 */
namespace ObleMex.Rfid
{
    public interface IOutputPowerBounds
    {
        int MaximumOutputPower { get; }

        int MinimumOutputPower { get; }
    }
}
