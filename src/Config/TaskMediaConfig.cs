using Braroro.Elvovia.TC.Libs.Abstractions.Config;

namespace Braroro.Elvovia.TC.Omnia.FluxAdapter.Config
{
    /// <summary>
    /// Settings of the media task.
    /// </summary>
    [ConfigSection("TaskMedia")]
    public class TaskMediaConfig : TaskConfigBase, ITaskMediaConfig
    {
        /// <summary>
        /// Queue for requests of type Alarm.
        /// </summary>
        public string QueueAlarm { get; set; }

        /// <summary>
        /// Queue for requests of type Status.
        /// </summary>
        public string QueueStatus { get; set; }

        /// <summary>
        /// Maximuns minutes to request a status.
        /// </summary>
        public int MaxMinutesNoInfo { get; set; }

        /// <summary>
        /// Enable or not the loading of camera to the assets cache.
        /// </summary>
        public bool EnableCameraAssets { get; set; }

        /// <summary>
        /// Delay between a state request and the next request.
        /// </summary>
        public int DelayBetweenStateRequests { get; set; }
    }
}
