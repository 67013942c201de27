namespace Braroro.Elvovia.TC.Omnia.FluxAdapter.Config
{
    /// <summary>
    /// Settings for the media task. The members match the events management settings.
    /// </summary>
    public interface ITaskMediaConfig : ITaskConfig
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
    }
}
