namespace Braroro.Elvovia.TC.Omnia.FluxAdapter.WorkerCache
{
    using Braroro.Elvovia.TC.Libs.DataModels;
    using System.Collections.Generic;

    /// <summary>
    /// Lookup cache of detection units, detectors and cameras, keyed by IP address, external id or
    /// id. The Get methods read cached data and the Load methods build the dictionaries.
    /// </summary>
    public interface IDetectorsCache
    {
        /// <summary>
        /// Gets the detection unit associated with the provided IP.
        /// </summary>
        /// <param name="ipAddress">Detector unit IP address</param>
        /// <returns>An IDetectionUnit instance or null if no detection unit is provided as IP address</returns>
        Asset GetDetectorUnit(string ipAddress);

        /// <summary>
        /// Gets all cached camera Assets
        /// </summary>
        /// <returns>Camera Asset collection</returns>
        List<Asset> GetAllAssets();

        /// <summary>
        /// Gets a DetectionUnit by ExternalId
        /// </summary>
        /// <param name="externalId">The ExternalId of the DetectionUnit</param>
        /// <returns>An instance of the IDetectionUnit class if any detection unit with the provided ExternalId exists or null otherwise</returns>
        Asset GetDetectionUnitByExternalId(string externalId);

        /// <summary>
        /// Gets a list of DetectorUnit associated detectors
        /// </summary>
        /// <returns>Associated detectors dictionary with key detector unit ip associated detector exists or empty dictionary instance otherwise</returns>
        Dictionary<string, Asset[]> GetFluxDetectors();

        /// <summary>
        /// Gets a Detector by ExternalId
        /// </summary>
        /// <param name="externalId">The ExternalId of the Detector</param>
        /// <returns>An instance of the IEquipment class if any detection with the provided ExternalId exists or null otherwise</returns>
        Asset GetDetectorByExternalId(string externalId);

        /// <summary>
        /// Gets a VideoBasedIncident Detector by ExternalId
        /// </summary>
        /// <param name="externalId">The ExternalId of the Detector</param>
        /// <returns>An instance of the IEquipment class if any detection with the provided ExternalId exists or null otherwise</returns>
        Asset GetVideoBasedIncidentDetectorByExternalId(string externalId);

        /// <summary>
        /// Gets a Camera by ExternalId
        /// </summary>
        /// <param name="externalId">The ExternalId of the Detector</param>
        /// <returns>An instance of the IEquipment class if any detection with the provided ExternalId exists or null otherwise</returns>
        Asset GetCameraByExternalId(string externalId);

        /// <summary>
        /// Get the Detection Units.
        /// </summary>
        /// <returns> a tuple array of ip adress and detector assets.</returns>
        (string, Asset)[] GetDetectorUnits();

        /// <summary>
        /// Get the Detection Units.
        /// </summary>
        /// <returns> a tuple array of ip adress and detector assets.</returns>
        (string, Asset)[] GetDetectionUnits();

        /// <summary>
        /// Get the DetectorUnits by Id.
        /// </summary>
        /// <param name="Id">Id.</param>
        /// <returns> a Detector Asset or null.</returns>
        public Asset GetDetectorUnitById(int Id);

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

        /// <summary>
        /// Retrieves from the internal Detection Units cache, if exists, detectors associated to the detection unit with id <param name="detectionUnitId"/>
        /// </summary>
        /// <param name="detectionUnitId">Detection unit cache identifier</param>
        /// <returns>Currently loaded detectors associated with key detection unit cache identifier</returns>
        List<Asset> GetDetectionUnitDetectors(int detectionUnitId);

        /// <summary>
        /// Retrieves from the internal Detection Units cache, the detectors identified by id <param name="id"/> and code <param name="code"/>
        /// </summary>
        /// <param name="id">Detector identifier</param>
        /// <param name="code">Detector code</param>
        /// <returns>Currently loaded associated detector or empty array if not exists</returns>
        Asset GetAssociatedDetector(int id, string code);

        /// <summary>
        /// Retrieves from the internal Detection Units cache, if exists, an array of detectors identifier related with the detection unit and detector identifiers
        /// </summary>
        /// <param name="id">Detection unit external id key</param>
        /// <returns>True if has detector identifiers stored in internal DetectorUnits cache and false otherwise</returns>
        bool HasDetectorsAssociated(int id);

        /// <summary>
        /// Retrieves from the internal Detection Units cache, if exists an array of detectors associated to the detection unit related with the external id key identified by the <param name="id"/> paramter.
        /// </summary>
        /// <param name="id">Detection unit key finding</param>
        /// <returns>Currently loaded associated detectors of a detector group or empty array if not exists</returns>
        Asset[] GetAssociatedDetectors(int id);
        /// <summary>
        /// Gets a Device by UID
        /// </summary>
        /// <param name="UID">UID of the Device</param>
        /// <returns>An instance of the IEquipment class if any detection with the provided ExternalId exists or null otherwise</returns>
        Asset GetDeviceByUID(string UID);

       
    }
}
