namespace Braroro.Elvovia.TC.Omnia.FluxAdapter.Config
{
    /// <summary>
    /// Settings for the diagnostic task, which requests state and reports alarms and status.
    /// </summary>
    public interface ITaskDiagnosticConfig : ITaskConfig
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
        /// Use local time from application machine.
        /// </summary>
        public bool UseLocalTime { get; }
    }
}
