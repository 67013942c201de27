namespace Braroro.Elvovia.TC.Omnia.FluxAdapter.Config
{
    /// <summary>
    /// Settings for the event task. It adds data aggregation and event logging to the shared status
    /// and alarm settings.
    /// </summary>
    public interface ITaskEventConfig : ITaskConfig
    {
        /// <summary>
        /// Queue for requests of type Alarm. 
        /// </summary>
        public string QueueAlarm { get; }
        /// <summary>
        /// Queue for requests of type Status. 
        /// </summary>
        string QueueStatus { get; }
        /// <summary>
        /// Maximuns minutes to request a status. 
        /// </summary>
        int MaxMinutesNoInfo { get; }
        /// <summary>
        /// Enable or not the loading of camera to the assets cache.
        /// </summary>
        public bool EnableCameraAssets { get; }
        /// <summary>
        /// Delay between a state request and the next request.
        /// </summary>
        public int DelayBetweenStateRequests { get; }
        /// <summary>
        /// Time between aggregate data.
        /// </summary>
        int IntervalAggregateData { get; }
        /// <summary>
        /// Log event description to console.
        /// </summary>
        bool LogEvent { get; }
    }
}
