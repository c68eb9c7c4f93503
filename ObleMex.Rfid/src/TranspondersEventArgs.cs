/*
 * Carries one batch of transponders raised by ReaderOperationTransponders, together with the
 * end-of-pass flag that came with it.
 */
using System;
using System.Collections.Generic;
using ObleMex.Rfid.AsciiProtocol;
using ObleMex.Rfid.AsciiOperations;

namespace ObleMex.Rfid
{
    public class TranspondersEventArgs : EventArgs
    {
        public IEnumerable<TransponderData> Transponders { get; set; }
        public bool EndOfPass { get; set; }
    }
}
