namespace ObleMex.Rfid.AsciiProtocol.Extensions
{
    using System;
    using System.Threading.Tasks;

    /// <summary>
    /// Optional pairing support. IAsciiTransportsManager.BluetoothSecurity is null without a
    /// platform implementation. CanPair and CanUnpair tell whether PairAsync and UnpairAsync can
    /// start anything.
    /// </summary>
    public interface IBluetoothSecurity
    {
        /// <summary>
        /// Notification of remote reader pairing and unpairing.
        /// </summary>
        event EventHandler<BluetoothPairingEventArgs> PairingChanged;

        /// <summary>
        /// Can this Bluetooth engine initiate pairing.
        /// </summary>
        bool CanPair { get; }

        /// <summary>
        /// Can this Bluetooth engine initiate unpairing.
        /// </summary>
        bool CanUnpair { get; }

        /// <summary>
        /// Start the pairing engine, will prompt the end user as necessary.
        /// </summary>
        /// <param name="address">The remote reader to pair to.</param>
        /// <returns>True if the pairing was successful.</returns>
        Task<bool> PairAsync(BluetoothAddress address);

        /// <summary>
        /// Start the unpairing engine, will prompt the end user as necessary.
        /// </summary>
        /// <param name="address">The remote reader to unpair from.</param>
        /// <returns>True if the unpairing was successful.</returns>
        Task<bool> UnpairAsync(BluetoothAddress address);
    }
}
