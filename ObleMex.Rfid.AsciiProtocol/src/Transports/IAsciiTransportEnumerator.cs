/*
 * Source of transports found over one physical link type: it can be started and stopped, reports
 * its enumeration state through an event, and lists the transports it found asynchronously.
 */
namespace ObleMex.Rfid.AsciiProtocol.Transports
{
    using System;
    using System.Collections.Generic;
    using System.Threading.Tasks;

    public interface IAsciiTransportEnumerator
    {
        event EventHandler StateChanged;

        bool CanShowAddNew { get; }

        EnumerationState State { get; }

        PhysicalTransport Physical { get; }

        void ShowAddNew();

        void Start();

        void Stop();

        Task<IEnumerable<IAsciiTransport>> ListAsciiTransportsAsync();
    }
}
