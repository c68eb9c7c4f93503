/*
 * A reader's connection state, configuration and serial number, plus adding, removing and finding
 * its operations.
 */
namespace ObleMex.Rfid
{
    using System.Collections.Generic;

    public interface IReader
    {
        IReaderConfiguration Configuration { get; }

        bool IsConnected { get; }

        IEnumerable<IReaderOperation> Operations { get; }

        string SerialNumber { get; }

        void AddOperation(IReaderOperation operation);

        /// <summary>
        /// AsciiReader returns null when no operation has the identifier.
        /// </summary>
        IReaderOperation RemoveOperation(string operationIdentifier);

        TOperation OperationOfType<TOperation>()
            where TOperation : IReaderOperation;
    }
}
