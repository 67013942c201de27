namespace Braroro.Elvovia.TC.Omnia.FluxAdapter.Config
{
    /// <summary>
    /// Names the one system whose assets the detectors cache keeps; comparisons ignore case.
    /// </summary>
    public partial interface IDetectorsCacheConfig
    {
        /// <summary>
        /// The system UID
        /// </summary>
        string SystemUID { get; }
    }
}
