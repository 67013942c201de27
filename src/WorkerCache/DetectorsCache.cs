using Braroro.Elvovia.TC.Libs.Abstractions.Extensions;
using Braroro.Elvovia.TC.Libs.Abstractions.Logging;
using Braroro.Elvovia.TC.Libs.DataModels;
using Braroro.Elvovia.TC.Libs.StatusMap;
using Braroro.Elvovia.TC.Omnia.FluxAdapter.Config;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Braroro.Elvovia.TC.Omnia.FluxAdapter.WorkerCache
{
    /// <summary>
    /// Cache class that have the dictionary of detectors, traffic detectors, incident detectors the loaded and cached
    /// </summary>
    public class DetectorsCache : IDetectorsCache
    {
        /// <summary>
        /// Get detection units from cache
        /// </summary>
        private Dictionary<string, Asset> DetectionUnits => detectionUnits ?? LoadDetectionUnits();

        /// <summary>
        /// Get traffic detectors from cache
        /// </summary>
        private Dictionary<int, Asset[]> TrafficDetectors => trafficDetectors ?? LoadTrafficDetectors();

        /// <summary>
        /// Get incident detectors from cache
        /// </summary>
        private Dictionary<string, Asset> VideoBasedIncidentDetectors => videoBasedIncidentDetectors ?? LoadVideoBasedIncidentDetectors();

        private Dictionary<string, Asset> Cameras => cameras ?? LoadCameras();

        /// <summary>
        /// Holds the assets as loaded and filtered to the configured system. Each collection loads
        /// on first use, and the loaded instance is kept for the lifetime of this object.
        /// </summary>
        protected readonly IStatusMap statusMap;
        protected readonly IDetectorsCacheConfig config;
        /// <summary>
        /// One lock guards every load and most lookups. Monitor locks are reentrant, so a Load
        /// method can run while the lock is already held.
        /// </summary>
        private readonly object lockObj = new object();
        /// <summary>
        /// Stays null until a load finds assets. An empty or failed load leaves it null, so the
        /// next access queries the status map again.
        /// </summary>
        private Dictionary<string, Asset> detectionUnits;
        private Dictionary<int, Asset[]> trafficDetectors;
        private Dictionary<string, Asset> videoBasedIncidentDetectors;
        private Dictionary<string, Asset> cameras;

        public DetectorsCache(IStatusMap statusMap, IDetectorsCacheConfig config)
        {
            this.statusMap = statusMap ?? throw new ArgumentNullException(nameof(statusMap));
            this.config = config ?? throw new ArgumentNullException(nameof(config));
        }

        /// <summary>
        /// Get a detector unit from its IP address
        /// </summary>
        /// <param name="ipAddress">IP address of the detection unit</param>
        /// <returns></returns>
        public Asset GetDetectorUnit(string ipAddress)
        {
            // The dictionary key is the asset Id as text, for example "12", because
            // LoadDetectionUnits builds it from $"{asset.Id}". This lookup runs outside the lock.
            return DetectionUnits.TryGetValue(ipAddress, out var value) ? value : null;
        }

        /// <summary>
        /// Get a detection unit by its Id 
        /// </summary>
        /// <param name="id"></param>
        /// <returns></returns>
        public Asset GetDetectorUnitById(int id)
        {
            lock (lockObj)
            {
                // Entries were filtered by system when loaded; the same system check is applied
                // again here, ignoring case.
                return DetectionUnits.Values.FirstOrDefault(asset => asset.Id == id && asset.SystemUid.ToLower() == config.SystemUID.ToLower());
            }
        }

        /// <summary>
        /// Get the detectionUnit by the externalId 
        /// </summary>
        /// <param name="externalId"></param>
        /// <returns></returns>
        public Asset GetDetectionUnitByExternalId(string externalId)
        {
            lock (lockObj)
            {
                return DetectionUnits.Values.FirstOrDefault(asset => asset.ExternalId == externalId && asset.SystemUid.ToLower() == config.SystemUID.ToLower());
            }
        }
        /// <summary>
        /// Get the detection unit detectors, getting the detectionUnitId
        /// </summary>
        /// <param name="detectionUnitId"></param>
        /// <returns></returns>
        public List<Asset> GetDetectionUnitDetectors(int detectionUnitId)
        {
            lock (lockObj)
            {
                if (this.TrafficDetectors.TryGetValue(detectionUnitId, out var assets))
                {
                    // Returns a new list, so callers can change it without changing the cached
                    // array.
                    return assets.ToList();
                }
                return new List<Asset>();
            }
        }

        /// <summary>
        /// Get the detectors by ExternalId
        /// </summary>
        /// <param name="externalId"></param>
        /// <returns></returns>
        public Asset GetDetectorByExternalId(string externalId)
        {
            lock (lockObj)
            {
                return this.TrafficDetectors.Values
                    .SelectMany(detectors => detectors)
                    .FirstOrDefault(detector => detector.ExternalId == externalId && detector.SystemUid.ToLower() == config.SystemUID.ToLower());
            }
        }

        /// <summary>
        /// Get the detectionUnitExternalId and all Assets (detectors, video-based incident detectors)
        /// </summary>
        /// <returns></returns>
        public (string, Asset)[] GetDetectorUnits()
        {
            lock (lockObj)
            {
                // Lists every traffic detector paired with its own ExternalId, not the external id
                // of its detection unit.
                return this.TrafficDetectors
                    .SelectMany(kvp => kvp.Value
                        .Select(asset => (asset.ExternalId, asset)))
                    .ToArray();
            }
        }
        /// <summary>
        /// Get all the detection units in the detectioUnit cache
        /// </summary>
        /// <returns></returns>
        public (string, Asset)[] GetDetectionUnits()
        {
            return DetectionUnits.Select(a => (a.Key, a.Value)).ToArray();
        }
        /// <summary>
        /// Get associated detector 
        /// </summary>
        /// <param name="id"></param>
        /// <param name="code"></param>
        /// <returns></returns>
        public Asset GetAssociatedDetector(int id, string code)
        {
            // The key is the detection unit Id. No lock is taken here, but reading the
            // TrafficDetectors property still loads under the lock when needed.
            if (!TrafficDetectors.TryGetValue(id, out var detectors))
            {
                return null;
            }

            return detectors.FirstOrDefault(d => d.Code == code);
        }

        /// <summary>
        /// Get the associated detectors, getting the Id of the associated detectionUnit
        /// </summary>
        /// <param name="id"></param>
        /// <returns></returns>
        public Asset[] GetAssociatedDetectors(int id)
        {
            if (!TrafficDetectors.TryGetValue(id, out var detectors))
            {
                return Array.Empty<Asset>();
            }

            // Returns the cached array itself, so a change made through it is seen by every later
            // caller.
            return detectors;
        }

        /// <summary>
        /// Check if has any detector associated
        /// </summary>
        /// <param name="id"></param>
        /// <returns></returns>
        public bool HasDetectorsAssociated(int id)
        {
            // Is false both for an unknown unit and for a unit whose array is empty.
            return TrafficDetectors.TryGetValue(id, out var detectors) && detectors.Any();
        }

        /// <summary>
        /// Get the video-based incident detectors by external id 
        /// </summary>
        /// <param name="externalId"></param>
        /// <returns></returns>
        public Asset GetVideoBasedIncidentDetectorByExternalId(string externalId)
        {
            lock (lockObj)
            {
                return VideoBasedIncidentDetectors.Values.FirstOrDefault(detector => detector.ExternalId == externalId && detector.SystemUid.ToLower() == config.SystemUID.ToLower());
            }
        }

        public Asset GetCameraByExternalId(string externalId)
        {
            lock (lockObj)
            {
                return Cameras.Values.FirstOrDefault(camera => camera.ExternalId == externalId && camera.SystemUid.ToLower() == config.SystemUID.ToLower());
            }
        }
        /// <summary>
        /// Get dictionary of flux Detectors excluding detectors, and all video - based incident detectors of each flux detection unit.
        /// </summary>
        /// <returns></returns>
        public Dictionary<string, Asset[]> GetFluxDetectors()
        {
            lock (lockObj)
            {
                // Rebuilds the grouping on every call, keyed by the unit Id as text. int.Parse
                // expects each key to be numeric, which holds because the keys come from asset
                // Ids.
                return DetectionUnits.ToDictionary(du => du.Key, du => TrafficDetectors.Values.SelectMany(td => td)
                        .Where(td => td.Parameters.Any(p => p.Key.ToLower() == "detectionunitid" && p.Value != null && int.TryParse(p.Value.ToString(), out var detId) && detId == int.Parse(du.Key))).ToArray());
            }
        }

        /// <summary>
        /// Load detection units
        /// </summary>
        /// <exception cref="ArgumentException"></exception>
        public Dictionary<string, Asset> LoadDetectionUnits()
        {
            lock (lockObj)
            {
                if (detectionUnits != null)
                {
                    return detectionUnits;
                }

                try
                {
                    // Requests the "Flux" detection units, then keeps only those whose SystemUid
                    // matches the configuration, ignoring case.
                    var detectors = statusMap.Asset.GetAll(new DeviceKey(AssetType.DetectionUnit, "Flux")).Where(x => x.SystemUid.ToLower() == config.SystemUID.ToLower()).ToList();
                    if (!detectors.Any())
                    {
                        // The empty result is not stored, so a later access reloads from the
                        // status map.
                        Logger.Info("empty detectionUnitList in statusmap");
                        return new Dictionary<string, Asset>();
                    }

                    // ToDictionary throws on a duplicate Id. The catch below turns that into an
                    // empty, uncached result.
                    var dic = detectors.ToDictionary(asset => $"{asset.Id}", asset => asset);

                    Logger.Info($"Total {AssetType.DetectionUnit} new loaded: {dic.Count}");
                    detectionUnits = dic;
                    return dic;
                }
                catch (Exception ex)
                {
                    Logger.Error("Unable to handle get devices", ex);
                    return new Dictionary<string, Asset>();
                }
            }
        }
        /// <summary>
        /// Load DetectorsCache
        /// </summary>
        /// <exception cref="ArgumentException"></exception>
        public Dictionary<int, Asset[]> LoadTrafficDetectors()
        {
            lock (lockObj)
            {
                if (trafficDetectors != null)
                {
                    return trafficDetectors;
                }

                try
                {
                    // Each traffic detector is linked to its unit only through a "detectionunitid"
                    // parameter. The parameter key is compared ignoring case, and its value must
                    // parse as an integer.
                    var detectors = statusMap.Asset.GetAll(AssetType.TrafficDetector).Where(x => x.SystemUid.ToLower() == config.SystemUID.ToLower()).ToList();
                    if (!detectors.Any())
                    {
                        Logger.Info("empty TrafficDetectors in statusmap");
                        return new Dictionary<int, Asset[]>();
                    }
                    // Uses DetectionUnits, which loads the units first when needed, so only units
                    // that are already known get a key. Example: a unit with Id 12 and two
                    // detectors whose DetectionUnitId parameter is "12" gives 12 → [d1, d2]. A
                    // detector pointing at an unknown unit is left out. A unit with no detectors
                    // gets an empty array.
                    var dic = DetectionUnits.ToDictionary(du => int.Parse(du.Key), du => detectors.Where(td => td.Parameters
                            .Any(param => param.Key.ToLower() == "detectionunitid" && param.Value != null && int.TryParse(param.Value.ToString(), out var detId) && detId == int.Parse(du.Key))).ToArray());

                    // Counts detectors across all units, not the number of units.
                    var count = dic.SelectMany(p => p.Value).Count();
                    Logger.Info($"Total {AssetType.TrafficDetector} loaded: {count}");
                    // With no units loaded yet the grouping is empty, and it is not cached.
                    if (dic.Any())
                        trafficDetectors = dic;
                    return dic;
                }
                catch (Exception ex)
                {
                    // Any failure while grouping, including an int.Parse error, ends here. The
                    // result is empty and is not cached.
                    Logger.Error($"empty TrafficDetectors in statusmap", ex);
                    return new Dictionary<int, Asset[]>();
                }
            }
        }

        /// <summary>
        /// Load video based incident detectors loaded and cached
        /// </summary>
        /// <exception cref="ArgumentException"></exception>
        public Dictionary<string, Asset> LoadVideoBasedIncidentDetectors()
        {
            lock (lockObj)
            {
                if (videoBasedIncidentDetectors != null)
                {
                    return videoBasedIncidentDetectors;
                }

                try
                {
                    // NotNullOrEmpty raises the given ArgumentException when nothing matches. That
                    // exception is caught below, so an empty list is logged as an error and the
                    // load is retried on the next access.
                    var detectors = statusMap.Asset.GetAll(new SystemKey(AssetType.VideoBasedIncidentDetector, config.SystemUID)).Where(x => x.SystemUid.ToLower() == config.SystemUID.ToLower()).NotNullOrEmpty(() => new ArgumentException($"Empty {AssetType.VideoBasedIncidentDetector} list in StatusMap"));

                    // Keyed by the asset Id as text. Lookups by external id scan the values
                    // instead of using this key.
                    var dic = detectors.ToDictionary(asset => $"{asset.Id}", asset => asset);

                    Logger.Info($"Total {AssetType.VideoBasedIncidentDetector}  new loaded: {dic.Count}");
                    videoBasedIncidentDetectors = dic;
                    return dic;
                }
                catch (Exception ex)
                {
                    Logger.Error("unable to handle get devices", ex);
                    return new Dictionary<string, Asset>();
                }
            }
        }

        /// <summary>
        /// Gets all assets loaded (DetectionUnits, Traffic Detectors, Incident Detectors)
        /// </summary>
        /// <returns></returns>
        public List<Asset> GetAllAssets()
        {
            lock (lockObj)
            {
                // Loads every collection that has not been loaded yet, in this order: units, then
                // traffic detectors, then video detectors, then cameras.
                var allAssets = new List<Asset>();
                allAssets.AddRange(DetectionUnits.Values);
                allAssets.AddRange(TrafficDetectors.Values.SelectMany(detectors => detectors));
                allAssets.AddRange(VideoBasedIncidentDetectors.Values);
                allAssets.AddRange(Cameras.Values);
                return allAssets;
            }
        }

        public Dictionary<string, Asset> LoadCameras()
        {
            lock (lockObj)
            {
                if (cameras != null)
                {
                    return cameras;
                }

                try
                {
                    // Loads cameras the same way as video-based incident detectors: filtered by
                    // system key, an empty result raises an error, and the error yields an
                    // uncached empty dictionary.
                    var assets = statusMap.Asset.GetAll(new SystemKey(AssetType.Camera, config.SystemUID)).Where(x => x.SystemUid.ToLower() == config.SystemUID.ToLower()).NotNullOrEmpty(() => new ArgumentException($"Empty {AssetType.Camera} list in StatusMap"));

                    var dic = assets.ToDictionary(asset => $"{asset.Id}", asset => asset);

                    Logger.Info($"Total {AssetType.Camera} loaded: {dic.Count}");
                    cameras = dic;
                    return dic;
                }
                catch (Exception ex)
                {
                    Logger.Error("unable to handle get devices", ex);
                    return new Dictionary<string, Asset>();
                }
            }
        }
        /// <summary>
        /// Gets Asset from it's UID.
        /// </summary>
        /// <param name="uid"></param>
        /// <returns></returns>
        public Asset GetDeviceByUID(string uid)
        {
            // A null, empty or blank UID returns null without searching.
            if (!String.IsNullOrWhiteSpace(uid))
            {
                // Reads the lazy properties, so a collection not loaded yet is loaded first.
                if (DetectionUnits != null)
                {
                    // Searches units first, then traffic detectors, then video detectors, then
                    // cameras; the first match wins. When nothing matches, FirstOrDefault gives a
                    // default pair whose Value is null.
                    var unit = this.DetectionUnits.Where(x => x.Value.Uid == uid).FirstOrDefault().Value;
                    if (unit != null)
                    {
                        return unit;
                    }
                }
                if (TrafficDetectors != null)
                {
                    // The UID comparison here is case-sensitive, unlike the system checks
                    // elsewhere.
                    var detector = this.TrafficDetectors.SelectMany(x => x.Value).FirstOrDefault(asset => asset.Uid == uid);
                    if (detector != null)
                    {
                        return detector;
                    }
                }
                if (VideoBasedIncidentDetectors != null)
                {
                    var videoIncident = this.VideoBasedIncidentDetectors.Where(x => x.Value.Uid == uid).FirstOrDefault().Value;
                    if (videoIncident != null)
                    {
                        return videoIncident;
                    }
                }
                var camera = this.Cameras.Values.FirstOrDefault(asset => asset.Uid == uid);
                if (camera != null)
                {
                    return camera;
                }
            }
            return null;
        }
    }
}
