/*
 * A reader operation that exposes the battery level, charge status and last update time, and
 * signals Updated.
 */
namespace ObleMex.Rfid
{
    using System;

    public interface IReaderOperationBatteryStatus : IReaderOperation
    {
        event EventHandler Updated;

        int BatteryLevel { get; }

        AsciiProtocol.ChargeStatus Status { get; }

        DateTime LastUpdated { get; }
    }
}
