namespace Braroro.Elvovia.TC.Omnia.FluxAdapter.Config
{
    /// <summary>
    /// Settings for the live traffic task, which aggregates current traffic data and publishes it.
    /// </summary>
    public interface ITaskLiveTrafficConfig : ITaskConfig
    {
        /// <summary>
        /// Period defined for the aggregation of the current traffic data.
        /// </summary>
        public int IntervalAggregateData { get; }
        /// <summary>
        /// Queue for requests of type LiveTraffic. 
        /// </summary>
        string QueueMeasures { get; }
    }
}
