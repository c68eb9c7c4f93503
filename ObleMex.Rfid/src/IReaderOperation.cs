/*
 * A reader task with an identifier and a state that signals changes, can be enabled, disabled,
 * started and stopped asynchronously, and acts as a trigger source.
 */
namespace ObleMex.Rfid
{
    using System;
    using System.Threading.Tasks;

    public interface IReaderOperation : ITriggerSource
    {
        event EventHandler<ReaderOperationEventArgs> StateChanged;

        string Identifier { get; }

        ReaderOperationState State { get; }

        Task EnableAsync();

        Task DisableAsync();

        Task StartAsync();

        Task StopAsync();
    }
}
