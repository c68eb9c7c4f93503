/*
 * Gathers transponders from a responder into batches, fills RssiPercent from Rssi when a
 * SignalNormalize is set, and passes each batch to RaiseTranspondersReceived. A batch is sent at
 * the end of a pass, when it grows past UpdateCountLimit, or when UpdateIntervalLimit has passed
 * since the last send.
 */
namespace ObleMex.Rfid.AsciiOperations
{
    using AsciiProtocol;
    using AsciiProtocol.Commands;
    using AsciiProtocol.Parameters;
    using System;
    using System.Collections.Generic;
    using System.Linq;

    public class TransponderForwarder
    {
        private List<TransponderData> transpondersCache;
        /// <summary>
        /// Shared empty array sent when a pass ends with nothing cached.
        /// </summary>
        private readonly static IEnumerable<TransponderData> EmptyCache = new TransponderData[0];
        /// <summary>
        /// Set at construction, so the first interval is measured from there.
        /// </summary>
        private DateTime lastTimeSent;

        public TransponderForwarder()
        {
            this.transpondersCache = new List<TransponderData>(10);
            this.lastTimeSent = DateTime.Now;
            this.UpdateIntervalLimit = TimeSpan.FromMilliseconds(300);
            this.UpdateCountLimit = 7;
        }

        public Action<IEnumerable<TransponderData>, bool> RaiseTranspondersReceived { get; set; }
        public TimeSpan UpdateIntervalLimit { get; set; }
        public int UpdateCountLimit { get; set; }

        public ISignalNormalize SignalNormalize { get; set; }

        public void TransponderReceived(TransponderData transponder, bool moreToFollow)
        {
            this.transpondersCache.Add(transponder);
            if (this.SignalNormalize != null)
            {
                // A percentage already present is kept; a transponder with no Rssi is left without
                // one.
                if (!transponder.RssiPercent.HasValue)
                {   if (transponder.Rssi.HasValue)
                    {
                        transponder.RssiPercent = this.SignalNormalize.Normalize(transponder.Rssi.Value);
                    }
                }
            }
            
            // The check runs after the add, so with the defaults the eighth cached transponder
            // triggers a send, since 8 > 7. A gap longer than 300 ms since the last send also
            // triggers one.
            if ( !moreToFollow ||
                this.transpondersCache.Count > this.UpdateCountLimit || 
                DateTime.Now.Subtract(lastTimeSent) > UpdateIntervalLimit)
            {
                this.SendCache(!moreToFollow);
            }
        }

        public void ReceiveTranspondersFrom(IAsciiCommandSynchronousResponder responder)
        {
            (responder as AsciiTransponderResponder).TransponderReceived = this.TransponderReceived;
        }
        
        private void SendCache(bool endOfPass)
        {
            var fullSet = this.transpondersCache;

            if (fullSet.Count() > 0)
            {
                // A new list replaces the cache before the callback runs, so the callback owns the
                // sent list and later adds cannot change it.
                this.transpondersCache = new List<TransponderData>(this.UpdateCountLimit * 2);
                RaiseTranspondersReceived(fullSet, endOfPass);
            }
            else
            {
                // The end of a pass is still reported when no transponders are waiting.
                // RaiseTranspondersReceived must be set before any send.
                RaiseTranspondersReceived(EmptyCache, endOfPass);
            }

            this.lastTimeSent = DateTime.Now;
        }
    }
}
