namespace Braroro.Elvovia.TC.Omnia.FluxAdapter.Config
{
    /// <summary>
    /// Settings for the task that requests archived data again when events are found to be lost.
    /// </summary>
    public interface ITaskRecoverConfig : ITaskConfig
    {
        /// <summary>
        /// Queue for requests of type Archive when detecting lost events. 
        /// </summary>
        string QueueRecoverMeasures { get; }
        /// <summary>
        /// Time at which the current traffic data will be aggregated. 
        /// </summary>
        int IntervalAggregateData { get; }
    }
}
