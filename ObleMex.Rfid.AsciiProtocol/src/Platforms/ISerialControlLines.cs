namespace ObleMex.Rfid.AsciiProtocol.Platforms
{
    /// <summary>
    /// Allows control over serial RS-232 RTS/CTS and DSR/DTR
    /// handshaking for flow control where it is supported by
    /// the physical serial USB or Bluetooth adapter - given that all
    /// readers support this, it can be necessary to use it, plugging
    /// a PPRS on an adapter that doesn't support this will cause
    /// bulk data transfer to fail as the reader isn't told to stop.
    /// </summary>
    public interface ISerialControlLines
    {
        /// <summary>
        /// Gets a value indicating the state of the DCD line. DCD is therefore essentially the same as RLSD.
        /// Positive voltage on DCD indicates that there is data being received. Negative voltage, or zero voltage, indicates that no data is being received.
        /// </summary>
        bool CarrierDetectState { get; }

        /// <summary>
        /// Gets a value indicating the state of the Clear To Send (CTS) line.
        /// CTS is used as a flow control mechanism. Positive voltage on CTS means that the DTE may transmit data.
        /// Negative voltage or zero voltage means that the DTE may not transmit data.
        /// </summary>
        bool ClearToSendState { get; }

        /// <summary>
        /// Gets or sets a value indicating whether the DTR (data-terminal-ready) signal is enabled during serial communication.
        /// Used for data transfer.
        /// </summary>
        bool IsDataTerminalReadyEnabled { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether the RTS (request-to-send) signal is enabled during serial communication.
        /// Used for data transfer.
        /// </summary>
        bool IsRequestToSendEnabled { get; set; }
    }
}
