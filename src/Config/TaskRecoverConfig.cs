using Braroro.Elvovia.TC.Libs.Abstractions.Config;

namespace Braroro.Elvovia.TC.Omnia.FluxAdapter.Config
{
    /// <summary>
    /// Settings of the task that requests archived data again.
    /// </summary>
    [ConfigSection("TaskRecover")]
    public class TaskRecoverConfig : TaskConfigBase, ITaskRecoverConfig
    {
        /// <summary>
        /// Queue for requests of type Archive when detecting lost events.
        /// </summary>
        public string QueueRecoverMeasures { get; set; }

        /// <summary>
        /// Time, in seconds, at which the traffic data is aggregated.
        /// </summary>
        public int IntervalAggregateData { get; set; }
    }
}
