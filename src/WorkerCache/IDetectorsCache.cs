using Braroro.Elvovia.TC.Libs.DataModels;
using System.Collections.Generic;

namespace Braroro.Elvovia.TC.Omnia.FluxAdapter.WorkerCache
{
    /// <summary>
    /// Interface to implement the DetectorCache, handle to get detectionUnit , traffic detectors and video based incident detectors 
    /// </summary>
    public partial interface IDetectorsCache
    {
        /// <summary>
        /// Get a unit from its IP address
        /// </summary>
        /// <param name="ipAddress"></param>
        /// <returns></returns>
        Asset GetDetectorUnit(string ipAddress);

        /// <summary>
        /// Get a detection unit by its id 
        /// </summary>
        /// <param name="id"></param>
        /// <returns></returns>
        Asset GetDetectorUnitById(int id);

        /// <summary>
        /// Get the detection unit by ext id 
        /// </summary>
        /// <param name="externalId"></param>
        /// <returns></returns>
        Asset GetDetectionUnitByExternalId(string externalId);
        /// <summary>
        /// Get the detectors assets
        /// </summary>
        /// <param name="detectionUnitId"></param>
        /// <returns></returns>
        List<Asset> GetDetectionUnitDetectors(int detectionUnitId);

        /// <summary>
        /// Get a lista of detector assets, getting the the associated detection unit Id
        /// </summary>
        /// <param name="id"></param>
        /// <returns></returns>
        Asset[] GetAssociatedDetectors(int id);

        /// <summary>
        /// Check if has the asset detector associated
        /// </summary>
        /// <param name="id"></param>
        /// <returns></returns>
        bool HasDetectorsAssociated(int id);

        /// <summary>
        /// Get a detector by the external Id 
        /// </summary>
        /// <param name="externalId"></param>
        /// <returns></returns>
        Asset GetDetectorByExternalId(string externalId);
        /// <summary>
        /// Get asset detector by the Id and the code
        /// </summary>
        Asset GetAssociatedDetector(int id, string code);
        /// <summary>
        /// Check the detector unit list first, then the detectors, and at last the video-based incidents
        /// </summary>
        /// <param name="uid"></param>
        /// <returns></returns>
        Asset GetDeviceByUID(string uid);

        /// <summary>
        /// Gets the flux <see cref="Asset"/> detectors.
        /// </summary>
        Dictionary<string, Asset[]> GetFluxDetectors();
        /// <summary>
        /// Get the detection unit externalId
        /// </summary>
        /// <returns></returns>
        (string, Asset)[] GetDetectorUnits();

        /// <summary>
        /// Gets all assets.
        /// </summary>
        List<Asset> GetAllAssets();

        /// <summary>
        /// Gets all detection units
        /// </summary>
        /// <returns></returns>
        (string, Asset)[] GetDetectionUnits();

        /// <summary>
        /// Get a video based incidents by external id
        /// </summary>
        /// <param name="externalId"></param>
        /// <returns></returns>
        Asset GetVideoBasedIncidentDetectorByExternalId(string externalId);

        /// <summary>
        /// Gets camera by external id.
        /// </summary>
        /// <param name="externalId">The external id.</param>
        /// <returns>Video based incident <see cref="Asset"/></returns>
        Asset GetCameraByExternalId(string externalId);
    }
}
