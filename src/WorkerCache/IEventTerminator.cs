using Braroro.Elvovia.TC.Omnia.OmniaServerGateway.Events.DataModel;
using System.Threading.Tasks;

namespace Braroro.Elvovia.TC.Omnia.FluxAdapter.WorkerCache
{
    /// <summary>
    /// Tracks processed event ids and queues close requests to be sent later.
    /// </summary>
    public interface IEventTerminator
    {
        /// <summary>
        /// Signals if there are any pending termination requests
        /// </summary>
        bool HasPendingTerminations { get; }

        /// <summary>
        /// Terminates pendint events asynchronously
        /// </summary>
        /// <returns>Task instance</returns>
        Task TerminatePendingEventsAsync();

        /// <summary>
        /// Determines if the provided event Id has already been processed
        /// </summary>
        /// <param name="eventUid">Event identifier</param>
        /// <returns>True if an event exists with the same id or false otherwise</returns>
        bool IsEventProcessed(string eventUid);

        /// <summary>
        /// Makes the current instance handle specific event id as processed
        /// </summary>
        /// <param name="eventId">Event identifier</param>
        void MarkEventAsProcessed(string eventId);

        /// <summary>
        /// Requests the termination of a specific event
        /// </summary>
        /// <param name="request">Request inforamtion</param>
        void RequestTermination(EventTerminateOrCloseRequest request);
    }
}
