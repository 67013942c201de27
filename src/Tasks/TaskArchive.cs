/*
 * Each timer tick records a history request per detection unit in the database and sends it to
 * Flux over TCP, and the TCP response handler matches each history reply to a recorded, unanswered
 * request before publishing it. The request repository is the state both paths share, and they
 * take turns on it by locking the repository object itself. A reply can only be published after
 * its request has been recorded, because replies with no matching unreplied record are dropped.
 */
using Braroro.Elvovia.TC.Libs.Abstractions;
using Braroro.Elvovia.TC.Libs.Abstractions.Logging;
using Braroro.Elvovia.TC.Libs.Abstractions.TcpClient;
using Braroro.Elvovia.TC.Libs.DataModels;
using Braroro.Elvovia.TC.Libs.Messaging;
using Braroro.Elvovia.TC.Libs.StatusMap;
using Braroro.Elvovia.TC.Omnia.FluxAdapter.Abstractions.Data;
using Braroro.Elvovia.TC.Omnia.FluxAdapter.Config;
using Braroro.Elvovia.TC.Omnia.FluxAdapter.Data;
using Braroro.Elvovia.TC.Omnia.FluxAdapter.Data.Models;
using Braroro.Elvovia.TC.Omnia.FluxAdapter.WorkerCache;
using System;
using System.Linq;
using System.Threading;

namespace Braroro.Elvovia.TC.Omnia.FluxAdapter.Tasks
{
    /// <summary>
    /// Task that requests, each slot, the integrated data history of every detection unit of the
    /// Flux system and publishes the replies on the archive queue
    /// </summary>
    public class TaskArchive : TaskServiceBase<ITaskArchiveConfig>
    {
        /// <summary>
        /// Requests history DB repository, shared with the TCP response handler
        /// </summary>
        protected readonly IRequestHistoryDataDbRepository requestHistoryDataDbRepository;

        /// <summary>
        /// Gives the aggregation interval in seconds that sets both the slot bounds and the Flux
        /// interval type of each request.
        /// </summary>
        private readonly IFluxAdapterConfig fluxAdapterConfig;
        private readonly IDetectorsCache detectorsCache;

        public TaskArchive(ITaskArchiveConfig config, ITcpClient tcpClient, IMessageBroker messageBroker, IStatusMap statusMap,
            IAssetDbRepository assetDbRepository, IRequestHistoryDataDbRepository requestHistoryDataDbRepository,
            IFluxAdapterConfig fluxAdapterConfig, IDetectorsCache detectorsCache)
            : base(config, tcpClient, messageBroker, statusMap, assetDbRepository)
        {
            this.requestHistoryDataDbRepository = requestHistoryDataDbRepository ?? throw new ArgumentNullException(nameof(requestHistoryDataDbRepository));
            this.fluxAdapterConfig = fluxAdapterConfig ?? throw new ArgumentNullException(nameof(fluxAdapterConfig));
            this.detectorsCache = detectorsCache ?? throw new ArgumentNullException(nameof(detectorsCache));
        }

        /// <summary>
        /// Requests the last whole slot of every detection unit, recording each request so that
        /// TaskRecover sends it again while it stays unanswered.
        /// </summary>
        protected override void OnTimerElapsed(object state)
        {
            // The interval is read on every tick, so a change made between ticks applies to the
            // next batch of requests.
            var interval = fluxAdapterConfig.IntervalAggregateData;
            var (startTimeStamp, endTimeStamp) = Utils.GetTimeSlot(Clock.Now, interval);

            foreach (var (_, detectionUnit) in detectorsCache.GetDetectionUnits())
            {
                // The Flux device id is the unit's ExternalId parsed as an integer, so "12"
                // becomes 12; a unit whose id does not parse gets no request recorded and none
                // sent.
                if (!int.TryParse(detectionUnit.ExternalId, out var deviceId))
                {
                    Logger.Warn($"Detection unit {detectionUnit.Uid} has no Flux device id: {detectionUnit.ExternalId}");
                    continue;
                }

                // The timer callback and the response handler both use this repository, so every
                // access takes the same lock.
                lock (requestHistoryDataDbRepository)
                {
                    // The record is written before the request is sent, so a fast reply always
                    // finds it waiting.
                    requestHistoryDataDbRepository.Create(new RequestHistoryDataDb
                    {
                        DetectionUnitId = deviceId,
                        StartTimestamp = startTimeStamp,
                        EndTimestamp = endTimeStamp,
                        IntervalAggregateData = interval,
                        Replied = 0
                    });
                }

                Logger.Info($"Request {deviceId} from {startTimeStamp} to {endTimeStamp}");
                tcpClient.Send(new FluxRequest(
                    FluxRequestType.IntegratedDataHistory,
                    FluxDeviceType.Detector,
                    Utils.ConvertIntervalType(interval),
                    startTimeStamp,
                    endTimeStamp,
                    deviceId).Bytes);
                // The pause runs after every request, so each tick lasts about units × delay; for
                // example, 50 units at 200 ms take 10 s.
                Thread.Sleep(config.DelayBetweenRequests);
            }
        }

        /// <summary>
        /// Publishes a history reply that answers a recorded request and marks the request replied.
        /// </summary>
        protected override void OnFluxResponse(FluxResponse fluxResponse)
        {
            if (fluxResponse.ResponseType != FluxResponseType.IntegratedDataHistory)
            {
                return;
            }

            RequestHistoryDataDb request;
            lock (requestHistoryDataDbRepository)
            {
                // A reply matches on device id and begin time, and only among requests with
                // Replied equal to 0; if there are duplicates for one slot, the first one is
                // answered.
                request = requestHistoryDataDbRepository.GetAll().FirstOrDefault(r =>
                    r.DetectionUnitId == fluxResponse.DeviceId && r.StartTimestamp == fluxResponse.BeginTimestamp && r.Replied == 0);
            }

            if (request == null)
            {
                Logger.Warn($"No request of device {fluxResponse.DeviceId} from {fluxResponse.BeginTimestamp} waits for this reply; dropped");
                return;
            }

            Logger.Info($"Flux says {fluxResponse.ResponseType}, {fluxResponse.NumRecords} records");
            // The interval comes from the stored request, so the measures match the slot that was
            // requested even if the configured interval has changed since.
            var measures = BuildMeasurements(fluxResponse.DeviceId, fluxResponse.EndTimestamp, request.IntervalAggregateData, fluxResponse.DataHistory);

            // Once a request is marked replied, a later reply for the same slot finds no waiting
            // request and is dropped.
            request.Replied = 1;
            lock (requestHistoryDataDbRepository)
            {
                requestHistoryDataDbRepository.Update(request);
            }

            messageBroker.Send(config.QueueArchive, new MeasurementCollection(measures));
        }
    }
}
