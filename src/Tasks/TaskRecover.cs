using Braroro.Elvovia.TC.Libs.Abstractions;
using Braroro.Elvovia.TC.Libs.Abstractions.Logging;
using Braroro.Elvovia.TC.Libs.Abstractions.TcpClient;
using Braroro.Elvovia.TC.Libs.Abstractions.Util;
using Braroro.Elvovia.TC.Libs.DataModels;
using Braroro.Elvovia.TC.Libs.Messaging;
using Braroro.Elvovia.TC.Libs.StatusMap;
using Braroro.Elvovia.TC.Omnia.FluxAdapter.Abstractions.Data;
using Braroro.Elvovia.TC.Omnia.FluxAdapter.Config;
using Braroro.Elvovia.TC.Omnia.FluxAdapter.Data;
using Braroro.Elvovia.TC.Omnia.FluxAdapter.Data.Models;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace Braroro.Elvovia.TC.Omnia.FluxAdapter.Tasks
{
    /// <summary>
    /// Task used to recover the collected data from the Flux detector to the messages broker
    /// </summary>
    public class TaskRecover : TaskServiceBase<ITaskRecoverConfig>
    {
        /// <summary>
        /// Requests history DB repository
        /// </summary>
        protected readonly IRequestHistoryDataDbRepository requestHistoryDataDbRepository;

        /// <summary>
        /// Flux adapter configuration
        /// </summary>
        private readonly IFluxEventConfig adapterConfig;

        /// <summary>
        /// Task recover measures
        /// </summary>
        /// <param name="config"></param>
        /// <param name="tcpClient"></param>
        /// <param name="messageBroker"></param>
        /// <param name="statusMap"></param>
        /// <param name="assetDbRepository"></param>
        /// <param name="requestHistoryDataDbRepository"></param>
        /// <param name="adapterConfig"></param>
        public TaskRecover(ITaskRecoverConfig config, ITcpClient tcpClient, IMessageBroker messageBroker, IStatusMap statusMap,
            IAssetDbRepository assetDbRepository, IRequestHistoryDataDbRepository requestHistoryDataDbRepository, IFluxEventConfig adapterConfig) 
            : base(config, tcpClient, messageBroker, statusMap, assetDbRepository,adapterConfig)
        {
            this.requestHistoryDataDbRepository = requestHistoryDataDbRepository ?? throw new ArgumentNullException(nameof(requestHistoryDataDbRepository));
        }

        /// <summary>
        /// Executes the asynchronous task
        /// </summary>
        /// <param name="cancellationToken">Cancellation token</param>
        /// <returns>Task</returns>
        protected override Task ExecuteAsync(CancellationToken cancellationToken)
        {
            // When disabled the task returns without subscribing, connecting or starting the
            // timer.
            if (!config.Enabled)
            {
                return Task.CompletedTask;
            }

            Logger.Info("Starting TaskRecover");

            // Subscribe to message broker
            if (config.Queues != null && config.Queues.Count > 0)
            {
                messageBroker.Name = GetType().Name;
                messageBroker.MessageReceived += MessageBrokerMessageReceived;
                messageBroker.Subscribe(config.Queues);
            }

            // Connect to TCP server
            tcpClient.MessageReceived += TcpMessageReceived;
            tcpClient.SocketError += TcpSocketError;
            tcpClient.Connect();

            // Start timer
            StartTimer(config.Timer);

            return Task.CompletedTask;
        }

        /// <summary>
        /// Sets the context/state of the task to processing new events
        /// </summary>
        /// <param name="state">State</param>
        protected override void OnTimerElapsed(object state)
        {
            List<RequestHistoryDataDb> requests;
            // Only requests whose window ended before the start of the current aggregation slot
            // are handled, so a slot still being collected is never deleted or re-requested.
            var (startTimeStamp, _) = Utils.GetTimeSlot(Clock.Now, config.IntervalAggregateData);

            // The repository is shared with the TCP response handler, which reads and deletes
            // entries from another thread; every access takes the same lock on the repository
            // instance.
            lock (requestHistoryDataDbRepository)
            {
                requests = requestHistoryDataDbRepository.GetAll()
                    .Where(r => r.EndTimestamp < startTimeStamp)
                    .ToList();
            }

            Logger.Info($"Recovering {requests.Where(r => r.Replied == 0).Count()} measures");
            Logger.Info($"Deleting {requests.Where(r => r.Replied == 1).Count()} old requests");

            // First delete old requests
            lock (requestHistoryDataDbRepository)
                requestHistoryDataDbRepository.Delete(requests.Where(r => r.Replied == 1));

            // Unanswered requests are kept in the store and sent again, so they are re-requested
            // on each timer tick until a reply deletes them.
            foreach (var request in requests.Where(r => r.Replied == 0))
            {
                Logger.Info($"Recover {request.DetectionUnitId} from {request.StartTimestamp} to {request.EndTimestamp}");
                tcpClient.Send(new FluxRequest(
                    FluxRequestType.IntegratedDataHistory,
                    FluxDeviceType.Detector,
                    Utils.ConvertIntervalType(request.IntervalAggregateData),
                    request.StartTimestamp,
                    request.EndTimestamp,
                    request.DetectionUnitId
                    ).Bytes);
                // Requests are paced 100 ms apart, holding the timer thread; for example 50
                // pending requests take at least 5 seconds per tick.
                Thread.Sleep(100);
            }
        }

        /// <summary>
        /// Handles Flux observations request
        /// </summary>
        /// <param name="fluxResponse">Flux observation response</param>
        protected override void OnFluxResponse(FluxResponse fluxResponse)
        {
            HandleResponse(fluxResponse);
        }

        /// <summary>
        /// Handles the Flux data history response
        /// </summary>
        /// <param name="fluxResponse"></param>
        public void HandleResponse(FluxResponse fluxResponse)
        {
            // Only integrated data history replies are processed here; other response types are
            // ignored.
            if (fluxResponse.ResponseType == FluxResponseType.IntegratedDataHistory)
            {
                Logger.Info($"Flux says {fluxResponse.ResponseType}, {fluxResponse.NumRecords} records");
                RequestHistoryDataDb request = null;
                lock (requestHistoryDataDbRepository)
                {
                    // A reply is matched to its request only by detector id and start timestamp;
                    // if none matches, the measures are still published and nothing is deleted.
                    request = requestHistoryDataDbRepository.GetAll().Where(r =>
                    r.DetectionUnitId == fluxResponse.DeviceId && r.StartTimestamp == fluxResponse.BeginTimestamp).FirstOrDefault();
                }

                var measures = BuildMeasurements(fluxResponse.DeviceId, fluxResponse.EndTimestamp, config.IntervalAggregateData, fluxResponse.DataHistory);

                // The collection is sent even when it is empty, for example when no zone maps to a
                // lane.
                messageBroker.Send(config.QueueRecoverMeasures, new MeasurementCollection(measures));

                // The request is deleted only after the measures are published, so if the send
                // fails the data is requested again.
                lock (requestHistoryDataDbRepository)
                    if (request != null)
                        requestHistoryDataDbRepository.Delete(request);

            }
        }


    }
}
