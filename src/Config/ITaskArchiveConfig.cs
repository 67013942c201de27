namespace Braroro.Elvovia.TC.Omnia.FluxAdapter.Config
{
    /// <summary>
    /// Settings for the archive task, including the database type ids used to select detection
    /// units, cameras, video units and detectors.
    /// </summary>
    public interface ITaskArchiveConfig : ITaskConfig
    {
        /// <summary>
        /// Enable or not the loading of camera to the assets cache.
        /// </summary>
        public bool EnableCameraAssets { get; }
        /// <summary>
        /// Queue for requests of type Archive. 
        /// </summary>
        string QueueArchive { get; }
        /// <summary>
        /// Type of DetectionUnit from database.
        /// </summary>
        public int DetectionUnitTypeId { get; }
        /// <summary>
        /// Type of DetectionUnit Class parameter.
        /// </summary>
        public int DetectionUnitClassParameterId { get; }
        /// <summary>
        /// Type of Camera from database.
        /// </summary>
        public int CameraTypeId { get; }
        /// <summary>
        /// Type of VbidUnit from database.
        /// </summary>
        public int VbidUnitTypeId { get; }
        /// <summary>
        /// Type of Detector from database.
        /// </summary>
        public int DetectorTypeId { get; }
        /// <summary>
        /// Delay between a event request and the next request.
        /// </summary>
        public int DelayBetweenRequests { get; }
        /// <summary>
        /// Characteristics associated with the <see cref="Braroro.Elvovia.TC.Libs.DataModels.Asset"/>.
        /// </summary>
        public string CharacteristicsString { get; }
    }
}
