using System;
using ObleMex.Rfid.AsciiProtocol;
using ObleMex.Rfid.AsciiOperations;

namespace ObleMex.Rfid
{
    /// <summary>
    /// Tag found event arguments.
    /// </summary>
    public class TagFoundEventArgs : EventArgs
    {
        /// <summary>
        /// Gets or sets the strength of the signal for the tag (as a percentage of maximum).
        /// </summary>
        public int RssiPercent { get; set; }

        /// <summary>
        /// Gets or sets whether there were multiple tags involved in finding the current one.
        /// </summary>
        public bool MultipleTagsSeen { get; set; }
    }
}
