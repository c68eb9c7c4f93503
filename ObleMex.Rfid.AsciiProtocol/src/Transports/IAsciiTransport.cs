namespace ObleMex.Rfid.AsciiProtocol.Transports
{
    using System;
    using System.Threading.Tasks;
    using ObleMex.Rfid.AsciiProtocol.Extensions;

    /// <summary>
    /// Also an INamedReader. This is how listed transports are returned as readers and how
    /// PerformConnectAsync casts them back.
    /// </summary>
    public interface IAsciiTransport : INamedReader
    {
        event EventHandler<TransportStateChangedEventArgs> StateChanged;

        /// <summary>
        /// Gets the connection.
        /// </summary>
        IAsciiConnection Connection { get; }

        /// <summary>
        /// Gets the unique id for this reader instance.
        /// </summary>
        string Id { get; }

        /// <summary>
        /// Gets the state of the connection.
        /// </summary>
        ConnectionState State { get; }

        /// <summary>
        /// Gets the physical transport.
        /// </summary>
        PhysicalTransport Physical { get; }

        Task<IAsciiConnection> ConnectAsync();

        void Disconnect();
    }
}
