using Braroro.Elvovia.TC.Libs.Abstractions.Config;

namespace Braroro.Elvovia.TC.Omnia.FluxAdapter.Config
{
    /// <summary>
    /// Settings of the archive task.
    /// </summary>
    [ConfigSection("TaskArchive")]
    public class TaskArchiveConfig : TaskConfigBase, ITaskArchiveConfig
    {
        /// <summary>
        /// Enable or not the loading of camera to the assets cache.
        /// </summary>
        public bool EnableCameraAssets { get; set; }

        /// <summary>
        /// Queue for requests of type Archive.
        /// </summary>
        public string QueueArchive { get; set; }

        /// <summary>
        /// Type of DetectionUnit from database.
        /// </summary>
        public int DetectionUnitTypeId { get; set; }

        /// <summary>
        /// Type of DetectionUnit Class parameter.
        /// </summary>
        public int DetectionUnitClassParameterId { get; set; }

        /// <summary>
        /// Type of Camera from database.
        /// </summary>
        public int CameraTypeId { get; set; }

        /// <summary>
        /// Type of VbidUnit from database.
        /// </summary>
        public int VbidUnitTypeId { get; set; }

        /// <summary>
        /// Type of Detector from database.
        /// </summary>
        public int DetectorTypeId { get; set; }

        /// <summary>
        /// Delay in milliseconds between a request and the next request.
        /// </summary>
        public int DelayBetweenRequests { get; set; }

        /// <summary>
        /// Characteristics associated with the asset.
        /// </summary>
        public string CharacteristicsString { get; set; }
    }
}
