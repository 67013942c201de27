namespace Braroro.Elvovia.TC.Omnia.FluxAdapter.WorkerCache
{
    using Braroro.Elvovia.TC.Libs.DataModels;
    using System.Collections.Generic;

    /// <summary>
    /// Lookup cache of detection units, detectors and cameras, keyed by IP address, external id or
    /// id. The Get methods read cached data and the Load methods build the dictionaries.
    /// </summary>
    public partial interface IDetectorsCache
    {
        /// <summary>
        /// Loads related DetectionUnits
        /// </summary>
        /// <returns>A dictionary with associations between a DetectionUnit ip and an asset</returns>
        /// <remarks>By default the key is prefixed by 'DetectionUnits'</remarks>
        Dictionary<string, Asset> LoadDetectionUnits();

        /// <summary>
        /// Loads traffic detectors from the DetectionUnit association.
        /// </summary>
        /// <returns>Associated detectors dictionary with key DetectionUnit Id and value of detectors or empty dictionary if no detectors are associated to the DetectionUnits</returns>
        /// <remarks>Reads all properties of the UnitPip collection keys as separated values</remarks>
        Dictionary<int, Asset[]> LoadTrafficDetectors();

        /// <summary>
        /// Loads video based incident detectors
        /// </summary>
        /// <returns>Video based incident detector dictionary with key external id and value of detector or empty dictionary if no camera are available</returns>
        Dictionary<string, Asset> LoadVideoBasedIncidentDetectors();

        /// <summary>
        /// Loads Cameras
        /// </summary>
        /// <returns>Camera dictionary with key external id and value of camera or empty dictionary if no camera are available</returns>
        Dictionary<string, Asset> LoadCameras();
    }
}
