using Braroro.Elvovia.TC.Libs.Abstractions.Config;

namespace Braroro.Elvovia.TC.Omnia.FluxAdapter.Config
{
    /// <summary>
    /// Queue names and timing settings shared by the adapter's tasks.
    /// </summary>
    [ConfigSection("FluxAdapter")]
    public class FluxAdapterConfig : IFluxAdapterConfig
    {
        /// <summary>
        /// Queue for requests of type Archive.
        /// </summary>
        public string QueueArchive { get; set; }

        /// <summary>
        /// Queue for requests of type Status.
        /// </summary>
        public string QueueStatus { get; set; }

        /// <summary>
        /// Queue for requests of type Alarm.
        /// </summary>
        public string QueueAlarm { get; set; }

        /// <summary>
        /// Queue for requests of type LiveTraffic.
        /// </summary>
        public string QueueMeasures { get; set; }

        /// <summary>
        /// Queue for requests of type Archive when detecting lost events.
        /// </summary>
        public string QueueRecoverMeasures { get; set; }

        /// <summary>
        /// Maximuns minutes to request a status.
        /// </summary>
        public int MaxMinutesNoInfo { get; set; }

        /// <summary>
        /// Time between status requests.
        /// </summary>
        public int IntervalSendRequestStatus { get; set; }

        /// <summary>
        /// Time, in seconds, at which the current traffic data will be aggregated.
        /// </summary>
        public int IntervalAggregateData { get; set; }
    }
}
