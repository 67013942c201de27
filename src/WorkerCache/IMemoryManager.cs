namespace Braroro.Elvovia.TC.Omnia.FluxAdapter.WorkerCache
{
    /// <summary>
    /// Starts the memory cleanup.
    /// </summary>
    public interface IMemoryManager
    {
        void StartCleanup();
    }
}
