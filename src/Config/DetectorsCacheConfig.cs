using Braroro.Elvovia.TC.Libs.Abstractions.Config;

namespace Braroro.Elvovia.TC.Omnia.FluxAdapter.Config
{
    /// <summary>
    /// Settings of the detectors cache.
    /// </summary>
    [ConfigSection("DetectorsCache")]
    public class DetectorsCacheConfig : IDetectorsCacheConfig
    {
        /// <summary>
        /// The system UID
        /// </summary>
        public string SystemUID { get; set; }

        /// <summary>
        /// Enables the loading of assets related to the adapter from configuration.
        /// </summary>
        public bool EnableAdapterCache { get; set; }

        /// <summary>
        /// Type of asset.
        /// </summary>
        public string DeviceType { get; set; }
    }
}
