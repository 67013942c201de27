/*
 * Exposes two event listings, the current cache and a server cache that is refreshed by the only
 * Task-returning member. Single events are set, an event is closed by its id, and the cache can be
 * cleared or flushed.
 */
using OmniaServer.DataLayer.V5.Events;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Braroro.Elvovia.TC.Omnia.FluxAdapter.WorkerCache
{
    public interface IEventsCache
    {
        void Clear();
        IEnumerable<Event> GetAllCurrentCacheEvents();
        IEnumerable<Event> GetAllCurrentServerCacheEvents();
        void SetEvent(Event eventToSet);
        void CloseEventFromField(string closedEventId);
        Task UpdateServerEventsCacheAsync();
        /// <summary>
        /// Sends the events cached now to the server.
        /// </summary>
        void Flush();
    }
}
