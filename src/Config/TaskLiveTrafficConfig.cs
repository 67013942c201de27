using Braroro.Elvovia.TC.Libs.Abstractions.Config;

namespace Braroro.Elvovia.TC.Omnia.FluxAdapter.Config
{
    /// <summary>
    /// Settings of the live traffic task.
    /// </summary>
    [ConfigSection("TaskLiveTraffic")]
    public class TaskLiveTrafficConfig : TaskConfigBase, ITaskLiveTrafficConfig
    {
        /// <summary>
        /// Period, in seconds, of the aggregation of the current traffic data.
        /// </summary>
        public int IntervalAggregateData { get; set; }

        /// <summary>
        /// Queue for requests of type LiveTraffic.
        /// </summary>
        public string QueueMeasures { get; set; }
    }
}
