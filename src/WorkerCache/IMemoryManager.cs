namespace Braroro.Elvovia.TC.Omnia.FluxAdapter.WorkerCache
{
    /// <summary>
    /// Starts the memory cleanup.
    /// </summary>
    public interface IMemoryManager
    {
        void StartCleanup();

        /// <summary>
        /// Records an event id as processed; false if it already is.
        /// </summary>
        bool TryAddProcessedEvent(string eventUid);
    }
}
