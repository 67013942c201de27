/*
 * Turns device responses into per-asset diagnostic statuses and alarm updates. OnFluxResponse
 * queues each response on a bounded channel. A background loop, started in the constructor, reads
 * the responses one at a time. For each one it resolves the detection unit, derives Up or Down
 * statuses for the unit, its managed assets and its detectors, and then opens or closes alarms.
 * Statuses are kept per asset Uid in a concurrent dictionary; OnTimerElapsed publishes them to the
 * status queue, removes the sent entries and flushes the alarm cache to the alarm queue. When
 * configuration disables the task, incoming responses are not queued and base execution is
 * skipped.
 */
using System.Data.SqlClient;
using Microsoft.EntityFrameworkCore;
using Braroro.Elvovia.TC.Libs.Abstractions;
using Braroro.Elvovia.TC.Libs.Abstractions.Logging;
using Braroro.Elvovia.TC.Libs.Abstractions.TcpClient;
using Braroro.Elvovia.TC.Libs.DataModels;
using Braroro.Elvovia.TC.Libs.Messaging;
using Braroro.Elvovia.TC.Libs.StatusMap;
using Braroro.Elvovia.TC.Omnia.AlarmManagerClient;
using Braroro.Elvovia.TC.Omnia.FluxAdapter.Abstractions.Data;
using Braroro.Elvovia.TC.Omnia.FluxAdapter.Config;
using Braroro.Elvovia.TC.Omnia.FluxAdapter.Data;
using Braroro.Elvovia.TC.Omnia.FluxAdapter.WorkerCache;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Channels;
using System.Threading.Tasks;

namespace Braroro.Elvovia.TC.Omnia.FluxAdapter.Tasks
{
    /// <summary>
    /// Work runs on two paths: the channel reader loop, which fills _assetDiagnostics and the alarm
    /// cache, and OnTimerElapsed, which drains them. That is why the status store is a
    /// ConcurrentDictionary.
    /// </summary>
    public class TaskDiagnostic : TaskServiceBase<ITaskDiagnosticConfig>
    {
        private readonly IDetectorsCache _detectorsCache;
        private readonly IAlarmCache _alarmCache;
        private readonly IDbContextFactory<FluxAdapterDbContext> _dbContextFactory;
        private readonly IAlarmManagerClient _alarmManagerClient;
        private readonly IFluxEventConfig _adapterConfig;
        private readonly List<AssetType> _assetsTypeToManage;
        /// <summary>
        /// Holds the latest status per asset Uid until the next timer cycle publishes it. A newer
        /// status for the same asset overwrites the older one, so only the last one stored before a
        /// cycle is sent.
        /// </summary>
        private readonly ConcurrentDictionary<string, DiagnosticStatus> _assetDiagnostics = new ConcurrentDictionary<string, DiagnosticStatus>();
        /// <summary>
        /// Holds at most 1000 pending responses. SingleReader matches the one ProcessFluxLoopAsync
        /// loop, and SingleWriter false lets OnFluxResponse write from more than one thread.
        /// </summary>
        private readonly Channel<FluxResponse> _fluxResponseChannel;

        public TaskDiagnostic(
            IMessageBroker messageBroker,
            IAlarmManagerClient alarmManagerClient,
            ITcpClient tcpClient,
            IDbContextFactory<FluxAdapterDbContext> dbContextFactory,
            ITaskDiagnosticConfig configuration,
            IStatusMap statusMap,
            IAlarmCache alarmCache,
            IDetectorsCache detectorsCache,
            IAssetDbRepository assetDbRepository,
            IAlarmDbRepository alarmRepository,
            IFluxEventConfig adapterConfig) : base(configuration, tcpClient, messageBroker, statusMap, assetDbRepository, adapterConfig)
        {
            _alarmCache = alarmCache ?? throw new ArgumentNullException(nameof(alarmCache));
            _alarmManagerClient = alarmManagerClient ?? throw new ArgumentNullException(nameof(alarmManagerClient));
            _detectorsCache = detectorsCache ?? throw new ArgumentNullException(nameof(detectorsCache));
            _dbContextFactory = dbContextFactory ?? throw new ArgumentNullException(nameof(dbContextFactory));
            _adapterConfig = adapterConfig;

            // DetectionUnit and VideoBasedIncidentDetector are always managed, and CCTV only when
            // EnableCameraAssets is set. This list drives the per-type loops in the handlers and
            // decides which alarm asset types HandleAlarmsSafe acts on.
            _assetsTypeToManage = new() { AssetType.DetectionUnit,AssetType.VideoBasedIncidentDetector };
            if (configuration.EnableCameraAssets)
                _assetsTypeToManage.Add(AssetType.CCTV);

            _fluxResponseChannel = Channel.CreateBounded<FluxResponse>(
                new BoundedChannelOptions(1000) { SingleReader = true, SingleWriter = false });

            // Starts the single reader loop without awaiting it. The loop runs independently of
            // ExecuteAsync and does not check the Enabled flag itself.
            ProcessFluxLoopAsync();
        }

        protected override Task ExecuteAsync(CancellationToken cancellationToken)
        {
            // When disabled, base execution is skipped; OnFluxResponse applies the same check, so
            // nothing reaches the channel.
            if (!config.Enabled)
                return Task.CompletedTask;

            // The base task is started but not awaited, so this method returns a completed task
            // either way.
            base.ExecuteAsync(cancellationToken);
            return Task.CompletedTask;
        }

        protected override void OnTimerElapsed(object? state)
        {
            // Statuses are published before the alarm cache is flushed, and each goes to the queue
            // named in config.
            SendAllCachedStatuses();
            _alarmCache.Flush(config.QueueAlarm);
            Logger.Info("Status update cycle completed.");
        }

        protected override void OnFluxResponse(FluxResponse fluxResponse)
        {
            if (!config.Enabled)
                return;

            // With the default bounded options, TryWrite returns false instead of waiting once
            // 1000 responses are queued. A slow reader therefore causes responses to be dropped
            // and logged, and the caller is never blocked.
            if (!_fluxResponseChannel.Writer.TryWrite(fluxResponse))
                Logger.Warn($"Dropped FluxResponse for Device {fluxResponse.DeviceId}: queue is full.");
        }

        private async Task ProcessFluxLoopAsync()
        {
            // Each response is handled fully before the next one is read, so the handlers never
            // run in parallel with each other. The try/catch keeps one failing response from
            // ending the loop.
            await foreach (var fluxResponse in _fluxResponseChannel.Reader.ReadAllAsync())
            {
                try
                {
                    ProcessFluxResponseSafe(fluxResponse);
                }
                catch (Exception ex)
                {
                    Logger.Error(ex, $"Unexpected error processing Device {fluxResponse.DeviceId}");
                }
            }
        }

        private void ProcessFluxResponseSafe(FluxResponse fluxResponse)
        {
            // A response is skipped early when its DeviceId does not resolve to a cached detection
            // unit with a Uid. Each handler below repeats this lookup on its own.
            var deviceIdStr = fluxResponse.DeviceId.ToString();
            var parent = _detectorsCache.GetDetectionUnitByExternalId(deviceIdStr);
            if (parent == null || string.IsNullOrWhiteSpace(parent.Uid))
            {
                Logger.Warn($"No asset found for DeviceId {deviceIdStr}. Skipping.");
                return;
            }

            Logger.Info(
                $"🛠️ Handling FluxResponse - ResponseType: {fluxResponse.ResponseType}" +
                (fluxResponse.EventType.HasValue ? $" - EventType: {fluxResponse.EventType}" : "") +
                $" - DeviceId: {fluxResponse.DeviceId}");

            // This list is shared by the three handlers for this one response, so
            // BuildDiagnosticStatus can reuse one object per asset and mapped status instead of
            // building duplicates.
            var collectedStatuses = new List<DiagnosticStatus>();

            // Each step is isolated: a failure in one handler is logged, and the remaining steps,
            // including alarm handling, still run.
            try { HandleDetectorEvent(fluxResponse, collectedStatuses); }
            catch (Exception ex) { Logger.Error(ex, $"HandleDetectorEvent failed for {deviceIdStr}"); }

            try { HandleZoneData(fluxResponse, collectedStatuses); }
            catch (Exception ex) { Logger.Error(ex, $"HandleZoneData failed for {deviceIdStr}"); }

            try { HandleIntegratedDataHistory(fluxResponse, collectedStatuses); }
            catch (Exception ex) { Logger.Error(ex, $"HandleIntegratedDataHistory failed for {deviceIdStr}"); }

            // Runs after all handlers, so every status collected for this response is reconciled
            // with the dictionary in one pass.
            try { UpdateAssetDiagnostics(collectedStatuses); }
            catch (Exception ex) { Logger.Error(ex, $"UpdateAssetDiagnostics failed for {deviceIdStr}"); }


            try { HandleAlarmsSafe(fluxResponse); }
            catch (Exception ex) { Logger.Error(ex, $"HandleAlarms failed for {deviceIdStr}"); }

            Logger.Info($"Completed processing for Device {fluxResponse.DeviceId}");
        }
        private void SendAllCachedStatuses()
        {
            if (!_assetDiagnostics.Any())
                return;

            // The collection is built from a snapshot of the current values.
            var collection = new DiagnosticStatusCollection(_assetDiagnostics.Values);
            messageBroker.Send(config.QueueStatus, collection);
            Logger.Info($"Sent {collection.Count()} diagnostic statuses.");

            // Each timer cycle publishes only the statuses gathered since the previous cycle. If
            // nothing arrived, nothing is sent. Only the sent entries are removed, so a status
            // stored by the reader loop meanwhile waits for the next cycle.
            foreach (var sent in collection)
                _assetDiagnostics.TryRemove(new KeyValuePair<string, DiagnosticStatus>(sent.AssociatedAsset, sent));
        }

        /// <summary>
        /// Adds a status whose asset has no entry, which happens when SendAllCachedStatuses removed
        /// it after a handler stored it. An existing entry is replaced only when its mapped Status
        /// value differs; an equal status leaves the stored object in place.
        /// </summary>
        private void UpdateAssetDiagnostics(List<DiagnosticStatus> collectedStatuses)
        {
            foreach (var newStatus in collectedStatuses)
            {
                if (_assetDiagnostics.TryGetValue(newStatus.AssociatedAsset, out var existingStatus))
                {
                    if (existingStatus.Status != newStatus.Status)
                        _assetDiagnostics[newStatus.AssociatedAsset] = newStatus;
                }
                else
                {
                    _assetDiagnostics.TryAdd(newStatus.AssociatedAsset, newStatus);
                }
            }
        }

        private bool IsDown(DiagnosticStatus? status) => status != null && status.Status == 2;

        /// <summary>
        /// Applies one status, derived from the event type and Active flag, to every managed asset
        /// resolved from the response. When that status is Down, it is also applied to each
        /// detector of the unit.
        /// </summary>
        private void HandleDetectorEvent(FluxResponse fluxResponse, List<DiagnosticStatus> collectedStatuses)
        {
            // Only NoVideo and CommunicationError can produce "Down", and only when Active is
            // exactly true. A null or false Active, or any other event type, gives "Up".
            var activityStatus = fluxResponse.EventType switch
            {
                FluxEventType.NoVideo or FluxEventType.CommunicationError => fluxResponse.Active == true ? "Down" : "Up",
                _ => "Up"
            };

            // DetectionUnit and VideoBasedIncidentDetector assets are looked up by DeviceId and
            // CCTV by ZoneId. Types with no cached asset, or with a blank Uid, are skipped.
            foreach (var assetType in _assetsTypeToManage)
            {
                var asset = GetCachedAssetByType(fluxResponse, assetType);
                if (asset == null || string.IsNullOrWhiteSpace(asset.Uid))
                    continue;

                var status = BuildDiagnosticStatus(asset, activityStatus, collectedStatuses);
                _assetDiagnostics[status.AssociatedAsset] = status;

                Logger.Info($"Collected status for {assetType}/{asset.Uid}: {activityStatus}");
            }

            // Example: EventType NoVideo with Active true gives Down. Besides the managed assets,
            // every detector of the unit whose DetectionUnitId parameter equals the unit's Id is
            // then stored as Down. An Up status never reaches the detectors in this method.
            if (activityStatus == "Down")
            {
                var parent = _detectorsCache.GetDetectionUnitByExternalId(fluxResponse.DeviceId.ToString());
                if (parent == null || string.IsNullOrWhiteSpace(parent.Uid))
                    return;

                var allDetectors = _detectorsCache.GetDetectionUnitDetectors(parent.Id);
                if (allDetectors == null)
                    return;

                // A detector without a DetectionUnitId parameter is left out.
                var unitDetectors = allDetectors.Where(d =>
                {
                    var param = d.Parameters.FirstOrDefault(p => p.Key == "DetectionUnitId");
                    return param != null && (int)param.Value == parent.Id;
                }).ToList();

                foreach (var detector in unitDetectors)
                {
                    var detectorStatus = BuildDiagnosticStatus(detector, activityStatus, collectedStatuses);
                    _assetDiagnostics[detectorStatus.AssociatedAsset] = detectorStatus;

                    Logger.Info($"Collected detector-level status for detector {detector.Id} under unit {parent.Uid}: {activityStatus}");
                }
            }
        }

        /// <summary>
        /// Any response received from the device other than a detector event counts as evidence
        /// that the unit and its managed assets are reachable, so all of them are marked "Up". A
        /// detector event sets its own status in HandleDetectorEvent, which this pass leaves as it
        /// is.
        /// </summary>
        private void HandleZoneData(FluxResponse fluxResponse, List<DiagnosticStatus> collectedStatuses)
        {
            if (fluxResponse.ResponseType == FluxResponseType.DetectorEvent)
                return;

            var parent = _detectorsCache.GetDetectionUnitByExternalId(fluxResponse.DeviceId.ToString());
            if (parent == null || string.IsNullOrWhiteSpace(parent.Uid))
                return;

            // The unit itself is marked Up. When DetectionUnit is also managed, the loop below
            // resolves the same unit, and BuildDiagnosticStatus returns the object built here
            // because the Uid and mapped status match.
            var parentStatus = BuildDiagnosticStatus(parent, "Up", collectedStatuses);
            _assetDiagnostics[parentStatus.AssociatedAsset] = parentStatus;

            foreach (var assetType in _assetsTypeToManage)
            {
                var asset = GetCachedAssetByType(fluxResponse, assetType);
                if (asset == null || string.IsNullOrWhiteSpace(asset.Uid))
                    continue;

                var status = BuildDiagnosticStatus(asset, "Up", collectedStatuses);
                _assetDiagnostics[status.AssociatedAsset] = status;
            }
        }

        /// <summary>
        /// For each history record, the unit named by the record's DeviceId and all of its
        /// detectors are marked Up. The managed-asset loop resolves assets from the response's own
        /// DeviceId and ZoneId, so with several records BuildDiagnosticStatus hands back the same
        /// objects on each pass.
        /// </summary>
        private void HandleIntegratedDataHistory(FluxResponse fluxResponse, List<DiagnosticStatus> collectedStatuses)
        {
            Logger.Info($"Flux says {fluxResponse.ResponseType}, {fluxResponse.NumRecords} records");

            var dataHistory = fluxResponse.DataHistory;
            // A null DataHistory is treated as no records.
            foreach (var dh in dataHistory ?? Enumerable.Empty<DataHistory>())
            {
                var parent = _detectorsCache.GetDetectionUnitByExternalId(dh.DeviceId.ToString());
                if (parent == null || string.IsNullOrWhiteSpace(parent.Uid))
                    continue;

                var parentStatus = BuildDiagnosticStatus(parent, "Up", collectedStatuses);
                _assetDiagnostics[parentStatus.AssociatedAsset] = parentStatus;

                foreach (var detector in _detectorsCache.GetDetectionUnitDetectors(parent.Id))
                {
                    var status = BuildDiagnosticStatus(detector, "Up", collectedStatuses);
                    _assetDiagnostics[status.AssociatedAsset] = status;
                }

                foreach (var assetType in _assetsTypeToManage)
                {
                    var asset = GetCachedAssetByType(fluxResponse, assetType);
                    if (asset == null || string.IsNullOrWhiteSpace(asset.Uid))
                        continue;

                    var assetStatus = BuildDiagnosticStatus(asset, "Up", collectedStatuses);
                    _assetDiagnostics[assetStatus.AssociatedAsset] = assetStatus;
                }
            }
        }

        /// <summary>
        /// Maps the text status through Utils.MapOmniaStatus for the asset's type, then reuses an
        /// entry already collected for the same Uid with the same mapped value. This keeps at most
        /// one entry per asset and mapped value in the list.
        /// </summary>
        private DiagnosticStatus BuildDiagnosticStatus(Asset asset, string status, List<DiagnosticStatus> collected)
        {
            var mapped = Utils.MapOmniaStatus(asset.Type, status);
            var existing = collected.FirstOrDefault(s => s.AssociatedAsset == asset.Uid && s.Status == mapped);
            if (existing == null)
            {
                // StatusTime and LastUpdateTime both come from Clock.Now in UTC when the status is
                // first built; a reused status keeps its original times.
                var newStatus = new DiagnosticStatus
                {
                    AssociatedAsset = asset.Uid,
                    LastUpdateTime = Clock.Now.ToUniversalTime(),
                    StatusTime = Clock.Now.ToUniversalTime(),
                    Status = mapped,
                    Parameters = new List<Parameter>()
                };
                collected.Add(newStatus);
                return newStatus;
            }
            return existing;
        }

        /// <summary>
        /// These fourteen event types are treated as alarm-bearing by HandleAlarmsSafe.
        /// </summary>
        private bool IsAlarmEventType(FluxEventType? type) =>
            type is FluxEventType.NoVideo or FluxEventType.CommunicationError or
                     FluxEventType.BadVideo or FluxEventType.RebootEvent or
                     FluxEventType.NoRedundantPwr or FluxEventType.RedundantError or
                     FluxEventType.IoExpansionError or FluxEventType.DbSyncError or
                     FluxEventType.BadPresenceQuality or FluxEventType.Temperature or
                     FluxEventType.RecordingError or FluxEventType.PowerDrop or
                     FluxEventType.RadarError or FluxEventType.RadarInterference;

        /// <summary>
        /// Returns null for any type other than the three handled, which callers treat as nothing
        /// to update.
        /// </summary>
        private Asset? GetCachedAssetByType(FluxResponse fluxResponse, AssetType assetType) =>
            assetType switch
            {
                AssetType.DetectionUnit => _detectorsCache.GetDetectionUnitByExternalId(fluxResponse.DeviceId.ToString()),
                AssetType.VideoBasedIncidentDetector => _detectorsCache.GetVideoBasedIncidentDetectorByExternalId(fluxResponse.DeviceId.ToString()),
                AssetType.CCTV => _detectorsCache.GetCameraByExternalId(fluxResponse.ZoneId.ToString()),
                _ => null
            };

        /// <summary>
        /// Eleven of the alarm events map to DetectionUnit. NoVideo, CommunicationError and
        /// RadarInterference fall to Undefined, which is never in _assetsTypeToManage, so
        /// HandleAlarmsSafe logs them as unsupported and neither opens nor closes an alarm for
        /// them.
        /// </summary>
        private AssetType GetAlarmAssetTypeFromFluxEventType(FluxEventType? type) =>
            type switch
            {
                FluxEventType.BadVideo or FluxEventType.RebootEvent or
                FluxEventType.NoRedundantPwr or FluxEventType.RedundantError or
                FluxEventType.IoExpansionError or FluxEventType.DbSyncError or
                FluxEventType.BadPresenceQuality or FluxEventType.Temperature or
                FluxEventType.RecordingError or FluxEventType.PowerDrop or
                FluxEventType.RadarError => AssetType.DetectionUnit,
                _ => AssetType.Undefined
            };

        /// <summary>
        /// Makes the alarm decisions for one response in three steps: a device-time check, then an
        /// event alarm, then a clearing snapshot for the unit when neither step opened an alarm.
        /// </summary>
        private void HandleAlarmsSafe(FluxResponse fluxResponse)
        {
            var deviceIdStr = fluxResponse.DeviceId.ToString();
            var parent = _detectorsCache.GetDetectionUnitByExternalId(deviceIdStr);
            if (parent == null || string.IsNullOrWhiteSpace(parent.Uid))
            {
                Logger.Warn("HandleAlarms: no asset for " + deviceIdStr);
                return;
            }

            var useLocal = config.UseLocalTime;
            // With UseLocalTime, both the device timestamp and the clock are converted to local
            // time before comparing; otherwise both are used as they are.
            var deviceTime = useLocal ? fluxResponse.Timestamp.ToLocalTime() : fluxResponse.Timestamp;
            var now = useLocal ? Clock.Now.ToLocalTime() : Clock.Now;

            var hasMismatch = false;
            // Example: with now at 12:00:00, a device time of 12:01:30 or 11:58:59 lies outside
            // the one-minute window and opens a DEVICE_TIME alarm. A device time of 12:00:45
            // instead closes matching DEVICE_TIME alarms.
            if (deviceTime > now.AddMinutes(1) || deviceTime < now.AddMinutes(-1))
            {
                OpenAlarm(parent, "DEVICE_TIME", "Device Time", "Device time out of sync");
                hasMismatch = true;
            }
            else
            {
                CloseAllDiagnosticAlarmsDifferentThanCurrent(parent, "DEVICE_TIME", "Device Time", "Device time out of sync");
            }

            if (fluxResponse.EventType.HasValue && IsAlarmEventType(fluxResponse.EventType))
            {
                var assetType = GetAlarmAssetTypeFromFluxEventType(fluxResponse.EventType);
                if (_assetsTypeToManage.Contains(assetType))
                {
                    // Active true opens the event alarm, and Active false closes DIAGNOSTIC alarms
                    // whose description is the event name. A null Active does neither and leaves
                    // hasMismatch as it was.
                    if (fluxResponse.Active == true)
                    {
                        OpenAlarm(parent, "DIAGNOSTIC", fluxResponse.EventType.ToString(), fluxResponse.ToString());
                        hasMismatch = true;
                    }
                    else if (fluxResponse.Active == false)
                    {
                        CloseAllDiagnosticAlarmsDifferentThanCurrent(parent, "DIAGNOSTIC", fluxResponse.EventType.ToString(), fluxResponse.ToString());
                    }
                }
                else
                {
                    Logger.Warn($"Unsupported asset type {assetType} for event {fluxResponse.EventType}");
                }
            }

            // hasMismatch is false when the device time is in sync and no event alarm was opened
            // in this call, including the case where an event alarm was just closed above.
            if (!hasMismatch)
                CloseAllAssetAlarms(parent);
        }
        /// <summary>
        /// Builds an open alarm, with a new Guid Uid and a null EndTime, whose Description is the
        /// event type. It goes into the alarm cache, which OnTimerElapsed flushes to the alarm
        /// queue.
        /// </summary>
        private void OpenAlarm(Asset asset, string code, string eventType, string desc)
        {
            if (asset == null || string.IsNullOrWhiteSpace(asset.Uid)) return;

            var alarm = new Alarm
            {
                Uid = Guid.NewGuid().ToString(),
                AssociatedAsset = asset.Uid,
                Code = code,
                Description = eventType,
                StartTime = Clock.Now,
                EndTime = null,
                ExternalId = asset.ExternalId,
                Parameters = new List<Parameter> { new Parameter("Details", "Type:" + eventType) }
            };

            _alarmCache.SetAlarm(alarm);
            Logger.Info($"Opened alarm {code} for {asset.Uid}");
        }
        private void CloseAllDiagnosticAlarmsDifferentThanCurrent(Asset asset, string alarmCode, string eventType, string desc)
        {
            if (asset == null || string.IsNullOrWhiteSpace(asset.Uid))
                return;

            try
            {
                // Keeps the alarms returned for the asset whose Code matches. When eventType has
                // text, the trimmed Description must also equal it; a blank eventType matches on
                // Code alone.
                var alarms = _alarmManagerClient.GetAlarmsToCloseCurrentOpenedAlarms(asset.Uid, Clock.Now);
                var toClose = string.IsNullOrWhiteSpace(eventType)
                    ? alarms.Where(a => a.Code == alarmCode).ToList()
                    : alarms.Where(a => a.Code == alarmCode && a.Description.Trim() == eventType.Trim()).ToList();

                if (toClose.Any())
                {
                    // The matching alarms are stored in the alarm cache through SetAlarms and go
                    // out with the next Flush in OnTimerElapsed.
                    _alarmCache.SetAlarms(toClose);
                    Logger.Debug($"Closed {toClose.Count} alarms for {asset.Uid}");
                }
            }
            catch (SqlException ex) when (ex.Number == -2)
            {
                // SqlException number -2 is the client timeout and is logged as a warning. Any
                // other failure is logged as an error, and neither one reaches the caller.
                Logger.Warn($"SQL timeout closing alarms for {asset.Uid}: {ex.Message}");
            }
            catch (Exception ex)
            {
                Logger.Error(ex, $"Error closing alarms for {asset.Uid}");
            }
        }
        /// <summary>
        /// Sends a snapshot for the asset with an empty alarm list directly through the alarm
        /// manager client to the alarm queue, without going through the alarm cache.
        /// </summary>
        private void CloseAllAssetAlarms(Asset asset)
        {
            if (asset == null || string.IsNullOrWhiteSpace(asset.Uid))
                return;

            var snapShot = new AssetAlarms
            {
                AssetUid = asset.Uid,
                Alarms = new List<Alarm>()
            };

            _alarmManagerClient.SendSnapshots(snapShot, config.QueueAlarm);
        }
    }
}
