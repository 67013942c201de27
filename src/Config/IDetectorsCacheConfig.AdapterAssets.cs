namespace Braroro.Elvovia.TC.Omnia.FluxAdapter.Config
{
    /// <summary>
    /// Settings for loading the adapter's own assets into the detectors cache from configuration.
    /// </summary>
    public partial interface IDetectorsCacheConfig
    {
        /// <summary>
        /// Enables the loading of assets related to the adapter from configuration.
        /// </summary>
        public bool EnableAdapterCache { get; }
        /// <summary>
        /// Type of asset.
        /// </summary>
        public string DeviceType { get; }
    }
}
