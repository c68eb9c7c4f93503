/*
 * States of a transport enumeration run; Canceled is another name for Aborted, both value 5.
 */
namespace ObleMex.Rfid.AsciiProtocol.Transports
{
    public enum EnumerationState
    {
        Aborted = 5,
        Created = 0,
        EnumerationCompleted = 2,
        Started = 1,
        Stopped = 4,
        Stopping = 3,
        Canceled = Aborted,
    }
}
