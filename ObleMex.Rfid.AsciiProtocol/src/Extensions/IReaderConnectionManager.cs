namespace ObleMex.Rfid.AsciiProtocol.Extensions
{
    using System;
    using System.Collections.Generic;
    using System.Threading.Tasks;
    using ObleMex.Rfid.AsciiProtocol.Transports;

    /// <summary>
    /// In ReaderConnectionManagerBase, Dispose disconnects the current reader.
    /// ConnectionStateChanged carries ConnectionStateChangedEventArgs and fires twice per
    /// ConnectAsync (Connecting, then Connected or Disconnected) and twice per Disconnect
    /// (Disconnecting, then Disconnected).
    /// </summary>
    public interface IReaderConnectionManager : IDisposable
    {
        /// <summary>
        /// Notify that the ConnectedReader has changed.
        /// </summary>
        event EventHandler ConnectionStateChanged;

        /// <summary>
        /// Gets the connection state.
        /// </summary>
        ReaderConnectionState ConnectionState { get; }

        /// <summary>
        /// Gets a value indicating whether the connection is active between the host and the reader.
        /// </summary>
        bool IsConnected { get; }

        /// <summary>
        /// Gets the reader that this host is connected to.
        /// </summary>
        INamedReader ConnectedReader { get; }

        /// <summary>
        /// Gets the active transport used for the connection between the host and the reader.
        /// </summary>
        IAsciiSerialTransport ConnectionTransport { get; }

        /// <summary>
        /// Connect to the given reader.
        /// </summary>
        /// <param name="target">The reader to connect to.</param>
        Task ConnectAsync(INamedReader target);

        /// <summary>
        /// Disconnect the current connected reader.
        /// </summary>
        void Disconnect();

        /// <summary>
        /// Register for the reader list.
        /// </summary>
        void AddNewReader();

        /// <summary>
        /// Let the user see and change the configuration.
        /// </summary>
        void ShowSettings();

        /// <summary>
        /// Get the list of readers discovered.
        /// </summary>
        /// <returns>The list of discovered readers.</returns>
        Task<IEnumerable<INamedReader>> ListAvailableReadersAsync();
    }
}
