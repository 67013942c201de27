using Braroro.Elvovia.TC.Libs.Abstractions.Logging;
using Braroro.Elvovia.TC.Libs.Abstractions.ServiceHosting;
using Braroro.Elvovia.TC.Libs.Abstractions.TcpClient;
using Braroro.Elvovia.TC.Libs.DataModels;
using Braroro.Elvovia.TC.Libs.Messaging;
using Braroro.Elvovia.TC.Libs.StatusMap;
using Braroro.Elvovia.TC.Omnia.FluxAdapter.Abstractions.Data;
using Braroro.Elvovia.TC.Omnia.FluxAdapter.Config;
using Braroro.Elvovia.TC.Omnia.FluxAdapter.Data;
using Braroro.Elvovia.TC.Omnia.FluxAdapter.Data.Flux;
using System;
using System.Collections.Generic;
using System.Net.Sockets;
using System.Threading;
using System.Threading.Tasks;

namespace Braroro.Elvovia.TC.Omnia.FluxAdapter.Tasks
{
    /// <summary>
    /// Base of the tasks that read a Flux server: it connects the task's TCP client, cuts the byte
    /// stream into whole messages, parses them and hands each one to the task.
    /// </summary>
    /// <typeparam name="TConfig">Settings of the task</typeparam>
    public abstract class TaskServiceBase<TConfig> : HostedServiceBase where TConfig : ITaskConfig
    {
        /// <summary>
        /// Settings of the task
        /// </summary>
        protected readonly TConfig config;

        /// <summary>
        /// Connection of the task to the Flux server
        /// </summary>
        protected readonly ITcpClient tcpClient;

        /// <summary>
        /// Broker that the task publishes to
        /// </summary>
        protected readonly IMessageBroker messageBroker;

        /// <summary>
        /// Platform assets
        /// </summary>
        protected readonly IStatusMap statusMap;

        /// <summary>
        /// Bytes received that do not make a whole message yet
        /// </summary>
        private readonly List<byte> received = new List<byte>();

        /// <summary>
        /// Media notices waiting, at most VideoMergeTimeOut seconds, for the other notice of their
        /// event, by device and event id
        /// </summary>
        private readonly Dictionary<(int, long?), EventImage> pendingMedia = new Dictionary<(int, long?), EventImage>();

        protected TaskServiceBase(TConfig config, ITcpClient tcpClient, IMessageBroker messageBroker, IStatusMap statusMap,
            IAssetDbRepository assetDbRepository)
        {
            this.config = config ?? throw new ArgumentNullException(nameof(config));
            this.tcpClient = tcpClient ?? throw new ArgumentNullException(nameof(tcpClient));
            this.messageBroker = messageBroker ?? throw new ArgumentNullException(nameof(messageBroker));
            this.statusMap = statusMap ?? throw new ArgumentNullException(nameof(statusMap));
        }

        protected TaskServiceBase(TConfig config, ITcpClient tcpClient, IMessageBroker messageBroker, IStatusMap statusMap,
            IAssetDbRepository assetDbRepository, IFluxEventConfig adapterConfig)
            : this(config, tcpClient, messageBroker, statusMap, assetDbRepository)
        {
        }

        /// <summary>
        /// Unless the task is disabled, subscribes to the task's queues, connects to the Flux
        /// server and starts the timer.
        /// </summary>
        protected override Task ExecuteAsync(CancellationToken cancellationToken)
        {
            if (!config.Enabled)
            {
                return Task.CompletedTask;
            }

            if (config.Queues != null && config.Queues.Count > 0)
            {
                messageBroker.Name = GetType().Name;
                messageBroker.MessageReceived += MessageBrokerMessageReceived;
                messageBroker.Subscribe(config.Queues);
            }

            tcpClient.MessageReceived += TcpMessageReceived;
            tcpClient.SocketError += TcpSocketError;
            tcpClient.Connect();
            Logger.Info($"{GetType().Name} started, {(tcpClient.IsConnected ? "connected" : "not connected")} to the Flux server");

            StartTimer(config.Timer);
            return Task.CompletedTask;
        }

        /// <summary>
        /// Handles a parsed Flux message
        /// </summary>
        protected virtual void OnFluxResponse(FluxResponse fluxResponse)
        {
        }

        /// <summary>
        /// Handles a media notice, joined with the other notice of its event when that came in time
        /// </summary>
        protected virtual void OnMediaReceivedResponse(EventImage eventImage)
        {
        }

        /// <summary>
        /// Cuts the received bytes into whole messages, whatever the reads are, and handles each.
        /// </summary>
        protected void TcpMessageReceived(object sender, byte[] bytes)
        {
            var messages = new List<byte[]>();
            lock (received)
            {
                received.AddRange(bytes);
                while (received.Count >= 4)
                {
                    long length;
                    try
                    {
                        length = Utils.ComputeResponseLength(received.GetRange(0, 4).ToArray()) + 2;
                    }
                    catch (FormatException ex)
                    {
                        // Without a length the stream cannot be cut again, so what is held is dropped.
                        Logger.Error($"{GetType().Name}: dropping {received.Count} received bytes: {ex.Message}");
                        received.Clear();
                        break;
                    }

                    if (received.Count < length)
                    {
                        break;
                    }

                    messages.Add(received.GetRange(0, (int)length).ToArray());
                    received.RemoveRange(0, (int)length);
                }
            }

            foreach (var message in messages)
            {
                HandleMessage(message);
            }
        }

        protected void TcpSocketError(object sender, SocketError error)
        {
            Logger.Error($"{GetType().Name}: socket error {error}");
        }

        protected void MessageBrokerMessageReceived(object sender, BrokerMessage message)
        {
            Logger.Info($"{GetType().Name}: message received on {message.Queue}: {message.Body}");
        }

        /// <summary>
        /// One measurement per record whose zone is a lane of the Flux system, with the records'
        /// aggregate and one classification per class of the device.
        /// </summary>
        /// <param name="deviceId">Flux device whose detector asset holds the classifications</param>
        /// <param name="endTimestamp">Time of the measurements and their samples</param>
        /// <param name="period">Aggregation period of the samples, in seconds</param>
        /// <param name="dataHistories">Records, one per zone</param>
        protected List<Measurement> BuildMeasurements(int deviceId, DateTime endTimestamp, int period, IEnumerable<DataHistory> dataHistories)
        {
            var measures = new List<Measurement>();

            // The device is expected to be a known detector asset; the lookup result is used
            // without a null check, unlike the lane lookup below.
            var measurementClassifications = statusMap.Asset.Get(new AssetExternalKey(deviceId.ToString(), config.FluxSystemUID, AssetType.Detector)).MeasurementClassifications;

            foreach (var dataHistory in dataHistories)
            {
                var lane = statusMap.Asset.Get(new AssetExternalKey(dataHistory.ZoneId.ToString(), config.FluxSystemUID, AssetType.Lane));
                // Zones without a matching lane asset are logged and left out, so the
                // published collection can hold fewer measurements than the reply has records.
                if (lane == null)
                {
                    Logger.Warn($"Unknown device {dataHistory}");
                    continue;
                }

                // Creiamo una misura per ogni UApdator della LANE
                var measurement = new Measurement
                {
                    Type = MeasurementType.Sensor,
                    DataType = MeasurementDataType.Averaged,
                    MeasurementTime = endTimestamp,
                    AssociatedAsset = lane.Uid,
                    Samples = new List<Sample>
                    {
                        SampleFactory( endTimestamp, dataHistory.Confidence, period, SampleType.NumberOfVehicles, SampleUnitType.None,dataHistory.AggregatedHistory.NumVehicles),
                        SampleFactory(endTimestamp,  dataHistory.Confidence, period, SampleType.Speed, SampleUnitType.KilometresPerHour,dataHistory.AggregatedHistory.Speed),
                        SampleFactory(endTimestamp,  dataHistory.Confidence, period, SampleType.Headway,  SampleUnitType.Seconds,dataHistory.AggregatedHistory.GapTime)
                    }
                };

                // Create a measurement-classification item for each class


                measurement.Classifications = new List<MeasurementClassificationData>();

                // Classes are matched by position: the n-th entry of DataHistoryClasses maps
                // to the n-th configured MeasurementClassification UID for the detector, so
                // the detector's class order and the asset configuration must agree.
                int classIndex = 0;
                foreach (var classData in dataHistory.DataHistoryClasses)
                {
                    // Once the index passes the configured list, every later class is also
                    // skipped, because classIndex is only advanced after a class is added.
                    if (classIndex >= measurementClassifications.Count)
                    {
                        Logger.Warn($"MeasurementClassification #{classIndex} not available for device {lane.Uid}, skipping class!");
                        continue;
                    }
                    var measurementClassification = new MeasurementClassificationData
                    {
                        UId = measurementClassifications[classIndex],
                        Samples = new List<Sample>
                        {
                            SampleFactory( endTimestamp, dataHistory.Confidence, period, SampleType.NumberOfVehicles, SampleUnitType.None,classData.NumVehicles),
                            SampleFactory(endTimestamp,  dataHistory.Confidence, period, SampleType.Speed, SampleUnitType.KilometresPerHour,classData.Speed),
                            SampleFactory(endTimestamp,  dataHistory.Confidence, period, SampleType.Headway,  SampleUnitType.Seconds,classData.GapTime)
                        }
                    };
                    measurement.Classifications.Add(measurementClassification);
                    ++classIndex;
                }


                measures.Add(measurement);
            }

            return measures;
        }

        private static Sample SampleFactory(DateTime endTimestamp, int confidence, int period, SampleType sampleType, SampleUnitType sampleUnit, object value)
        {
            return new Sample
            {
                SampleTime = endTimestamp,
                Period = period,
                Accuracy = confidence * 10,
                Type = new SampleTypeInfo { Type = sampleType, Unit = sampleUnit },
                Value = value.ToString()
            };
        }

        private void HandleMessage(byte[] message)
        {
            if (!config.ProcessMessages)
            {
                return;
            }

            try
            {
                var fluxResponse = new FluxResponse(message);
                OnFluxResponse(fluxResponse);
                if (fluxResponse.ResponseType == FluxResponseType.MediaReady)
                {
                    MergeMedia(new EventImage(message, new Header(message)));
                }
            }
            catch (Exception ex)
            {
                Logger.Error($"{GetType().Name}: message of {message.Length} bytes dropped", ex);
            }
        }

        /// <summary>
        /// Holds a media notice until the other notice of its event comes, or until
        /// VideoMergeTimeOut seconds have passed, so the task sees the event once.
        /// </summary>
        private void MergeMedia(EventImage eventImage)
        {
            if (config.VideoMergeTimeOut <= 0)
            {
                OnMediaReceivedResponse(eventImage);
                return;
            }

            var key = (eventImage.Header.DeviceId, eventImage.EventId);
            EventImage merged = null;
            lock (pendingMedia)
            {
                if (pendingMedia.Remove(key, out var pending))
                {
                    merged = new EventImage(pending);
                    merged.Merge(eventImage);
                }
                else
                {
                    pendingMedia[key] = eventImage;
                }
            }

            if (merged != null)
            {
                OnMediaReceivedResponse(merged);
                return;
            }

            Task.Delay(TimeSpan.FromSeconds(config.VideoMergeTimeOut)).ContinueWith(_ =>
            {
                lock (pendingMedia)
                {
                    // Gone when the other notice came in time; a later notice of the event is another entry.
                    if (!pendingMedia.TryGetValue(key, out var pending) || pending != eventImage)
                    {
                        return;
                    }

                    pendingMedia.Remove(key);
                }

                try
                {
                    OnMediaReceivedResponse(eventImage);
                }
                catch (Exception ex)
                {
                    Logger.Error($"{GetType().Name}: media notice of event {eventImage.EventId} dropped", ex);
                }
            });
        }
    }
}
