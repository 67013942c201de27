/*
 * Collects the zone-integrated and zone-flow responses that the base class parses from the Flux
 * stream, keyed by device and zone, and publishes them once per tick. OnFluxResponse fills
 * zoneData and OnTimerElapsed empties it, and the two can run on different threads, so both lock
 * it. On each tick, Aggregate folds each zone's messages into one DataHistory. The zones are then
 * grouped by device, and the base class's BuildMeasurements turns each group into lane
 * measurements, which go out as one MeasurementCollection.
 */
using Braroro.Elvovia.TC.Libs.Abstractions;
using Braroro.Elvovia.TC.Libs.Abstractions.TcpClient;
using Braroro.Elvovia.TC.Libs.DataModels;
using Braroro.Elvovia.TC.Libs.Messaging;
using Braroro.Elvovia.TC.Libs.StatusMap;
using Braroro.Elvovia.TC.Omnia.FluxAdapter.Abstractions.Data;
using Braroro.Elvovia.TC.Omnia.FluxAdapter.Config;
using Braroro.Elvovia.TC.Omnia.FluxAdapter.Data;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Braroro.Elvovia.TC.Omnia.FluxAdapter.Tasks
{
    /// <summary>
    /// Task that gathers the live zone data of the Flux server and publishes, each tick, one
    /// measurement per lane aggregated over the tick
    /// </summary>
    public class TaskLiveTraffic : TaskServiceBase<ITaskLiveTrafficConfig>
    {
        /// <summary>
        /// Live zone data gathered since the last tick, by device and zone
        /// </summary>
        private readonly Dictionary<(int DeviceId, int ZoneId), List<FluxResponse>> zoneData = new Dictionary<(int DeviceId, int ZoneId), List<FluxResponse>>();

        public TaskLiveTraffic(ITaskLiveTrafficConfig config, ITcpClient tcpClient, IMessageBroker messageBroker, IStatusMap statusMap,
            IAssetDbRepository assetDbRepository)
            : base(config, tcpClient, messageBroker, statusMap, assetDbRepository)
        {
        }

        protected override void OnFluxResponse(FluxResponse fluxResponse)
        {
            // Only the two zone data types are kept, and only when they name a zone; every other
            // response is ignored here.
            if ((fluxResponse.ResponseType != FluxResponseType.ZoneIntegratedData && fluxResponse.ResponseType != FluxResponseType.ZoneFlowData)
                || !fluxResponse.ZoneId.HasValue)
            {
                return;
            }

            lock (zoneData)
            {
                var key = (fluxResponse.DeviceId, fluxResponse.ZoneId.Value);
                if (!zoneData.TryGetValue(key, out var messages))
                {
                    // A zone's list is created together with its first message, so no list in
                    // zoneData is ever empty.
                    zoneData[key] = messages = new List<FluxResponse>();
                }

                messages.Add(fluxResponse);
            }
        }

        /// <summary>
        /// Publishes the data gathered since the last tick and starts gathering anew.
        /// </summary>
        protected override void OnTimerElapsed(object state)
        {
            List<KeyValuePair<(int DeviceId, int ZoneId), List<FluxResponse>>> gathered;
            lock (zoneData)
            {
                // The entries are copied and the dictionary is cleared inside the lock. Messages
                // that arrive during the slower aggregation then land in the next tick, neither
                // lost nor counted twice.
                gathered = zoneData.ToList();
                zoneData.Clear();
            }

            var now = Clock.Now;
            // The zones are grouped by device because BuildMeasurements looks up the
            // classifications once per device.
            var measures = gathered
                .GroupBy(zone => zone.Key.DeviceId)
                .SelectMany(device => BuildMeasurements(device.Key, now, config.IntervalAggregateData,
                    device.Select(zone => Aggregate(zone.Key.DeviceId, zone.Key.ZoneId, zone.Value))))
                .ToList();

            // A tick with no lane measurements sends nothing.
            if (measures.Any())
            {
                messageBroker.Send(config.QueueMeasures, new MeasurementCollection(measures));
            }
        }

        /// <summary>
        /// One record of a zone over its messages: each class's vehicles summed, its speed and gap
        /// time weighted by vehicles, then the classes aggregated as history records are.
        /// </summary>
        private static DataHistory Aggregate(int deviceId, int zoneId, List<FluxResponse> messages)
        {
            var classes = new List<DataHistoryClass>();
            foreach (var message in messages)
            {
                for (var i = 0; i < message.Classes.Count; i++)
                {
                    // The index grows by one, so this appends a class whenever a message has more
                    // classes than seen so far. A shorter message leaves the higher classes
                    // untouched.
                    if (i == classes.Count)
                    {
                        classes.Add(new DataHistoryClass());
                    }

                    var sum = classes[i];
                    var data = message.Classes[i];
                    var vehicles = sum.NumVehicles + (uint)data.NumVehicles;
                    // When both counts are zero, the speed and gap time keep their values instead
                    // of dividing by zero.
                    if (vehicles > 0)
                    {
                        // This is a running mean weighted by vehicles. For example, 10 vehicles at
                        // 50 and then 30 at 70 give (500 + 2100) / 40 = 65.
                        sum.Speed = (sum.Speed * sum.NumVehicles + (double)data.Speed * data.NumVehicles) / vehicles;
                        sum.GapTime = (sum.GapTime * sum.NumVehicles + (double)data.GapTime * data.NumVehicles) / vehicles;
                    }

                    sum.NumVehicles = vehicles;
                    // The squared terms are summed plainly, not weighted.
                    sum.SpeedSq += data.SpeedSq;
                    sum.GapSq += data.GapSq;
                }
            }

            // Last() cannot fail because each list holds at least one message. A missing
            // confidence counts as 0, so 8, 7 and null average to 5.
            var dataHistory = new DataHistory
            {
                DeviceId = deviceId,
                ZoneId = zoneId,
                TimeStamp = messages.Last().Timestamp,
                Confidence = (int)Math.Round(messages.Average(m => m.Confidence ?? 0)),
                NumClasses = classes.Count,
                DataHistoryClasses = classes
            };
            // This must come after the class list is complete, since it aggregates the filled
            // record.
            dataHistory.AggregatedHistory = FluxResponse.CalcAggregateDataHistory(dataHistory);
            return dataHistory;
        }
    }
}
