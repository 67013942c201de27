/*
 * Buffers alarms for one reporting window and sends them to the alarm manager in per-asset
 * batches. SetAlarm queues an alarm only when no queued alarm has the same associated asset and
 * code, so the first alarm of each pair is kept and later ones are only logged. Flush groups the
 * queued alarms by asset, sends one AssetAlarms snapshot per asset to the named outgoing queue,
 * then empties the window. SetAlarm and Flush share one lock, so no alarm is added between the
 * snapshot and the clear.
 */
using Braroro.Elvovia.TC.Libs.Abstractions.Logging;
using Braroro.Elvovia.TC.Libs.DataModels;
using Braroro.Elvovia.TC.Omnia.AlarmManagerClient;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace Braroro.Elvovia.TC.Omnia.FluxAdapter.WorkerCache
{
    public class AlarmCache : IAlarmCache
    {
        private readonly IAlarmManagerClient alarmManagerClient;
        private readonly object locker = new object();

        /// <summary>
        /// The queue keeps arrival order, and GroupBy in Flush keeps source order inside each asset
        /// group, so alarms are sent in the order they were set.
        /// </summary>
        private readonly ConcurrentQueue<Alarm> alarmsInCurrentWindow = new ConcurrentQueue<Alarm>();

        public AlarmCache(IAlarmManagerClient alarmManagerClient)
        {
            this.alarmManagerClient = alarmManagerClient ?? throw new ArgumentNullException(nameof(alarmManagerClient));
        }

        public void SetAlarm(Alarm newAlarm)
        {
            lock (locker)
            {
                // The check and the enqueue sit under one lock, so two threads cannot both pass
                // the check and queue the same asset and code pair.
                var hasSameAlarmGroup = this.HasSameAlarmGroup(newAlarm);
                if (!hasSameAlarmGroup)
                {
                    alarmsInCurrentWindow.Enqueue(newAlarm);
                    Logger.Info("Alarm set on cache successfully", nameof(SetAlarm));
                }
                else
                {
                    Logger.Info("Alarm duplicated - cannot set on cache, merging with existing alarm", nameof(SetAlarm));
                }
            }
        }

        /// <summary>
        /// Check for same alarm group
        /// </summary>
        /// <param name="newAlarm"></param>
        /// <returns>True for same alarm group in the cache (AssociatedAsset and Code)</returns>
        public bool HasSameAlarmGroup(Alarm newAlarm)
        {
            // A linear scan of the whole window; AssociatedAsset is a string, as Flush uses it as
            // one, so assets match by exact, case-sensitive value.
            return alarmsInCurrentWindow
                .Any(existingAlarm => existingAlarm.AssociatedAsset == newAlarm.AssociatedAsset && existingAlarm.Code == newAlarm.Code);
        }

        /// <summary>
        /// For every queued alarm with the same asset and code, it folds in the new alarm's
        /// parameters: a key already present gets its values joined, e.g. A=1 then A=2 gives A=1;
        /// 2. An unknown key is added as is, and StartTime takes the newer alarm's value.
        /// </summary>
        private void MergeAlarms(ConcurrentQueue<Alarm> alarmsInCurrentWindow, Alarm newAlarm)
        {
            foreach (var alarm in alarmsInCurrentWindow)
            {
                if (alarm.AssociatedAsset == newAlarm.AssociatedAsset && alarm.Code == newAlarm.Code)
                {
                    foreach (var newParameter in newAlarm.Parameters)
                    {
                        var existingParameter = alarm.Parameters.FirstOrDefault(p => p.Key == newParameter.Key);
                        if (existingParameter != null)
                        {
                            alarm.Parameters.Remove(existingParameter);
                            alarm.Parameters.Add(new Parameter(newParameter.Key, $"{existingParameter.Value}; {newParameter.Value}"));
                        }
                        else
                        {
                            alarm.Parameters.Add(newParameter);
                        }
                    }

                    alarm.StartTime = newAlarm.StartTime;
                }
            }
        }

        public void SetAlarms(IEnumerable<Alarm> alarms)
        {
            foreach (var alarm in alarms)
            {
                SetAlarm(alarm);
            }
        }

        public void Clear()
        {
            while (alarmsInCurrentWindow.TryDequeue(out _)) { }
        }

        public IEnumerable<Alarm> GetAllCurrentAlarms()
        {
            // Returns a copied list, so callers can iterate it while the queue keeps changing.
            return alarmsInCurrentWindow.ToList();
        }

        /// <summary>
        /// Any exception is logged and not rethrown. The window is emptied only after every send
        /// succeeded, so after a failed send the next flush sends its alarms again.
        /// </summary>
        public void Flush(string alarmsOutgoingQueue)
        {
            try
            {
                lock (locker)
                {
                    // Taken under the lock, so the alarms sent and the alarms cleared below are
                    // the same set.
                    List<Alarm> currentAlarms = GetAllCurrentAlarms().ToList();

                    if (currentAlarms.Any())
                    {
                        // E.g. alarms for assets X, Y, X give two batches, X with two alarms and Y
                        // with one, each sent in its own SendSnapshots call.
                        var alarmsGroupedByAsset = currentAlarms.GroupBy(alarm => alarm.AssociatedAsset);

                        foreach (var assetAlarms in alarmsGroupedByAsset)
                        {
                            string assetUid = assetAlarms.Key;
                            List<Alarm> alarms = assetAlarms.ToList();

                            Logger.Info($"Asset: {assetUid}, Alarms: {alarms.Count}", nameof(Flush));

                            foreach (var alarm in alarms)
                            {
                                Logger.Info($"Alarm Details for Asset {assetUid}: {GetAlarmDetails(alarm)}", nameof(Flush));
                            }

                            var assetAlarmModel = new AssetAlarms()
                            {
                                AssetUid = assetUid,
                                Alarms = alarms
                            };

                            // If a send throws, assets sent earlier in this loop have already gone
                            // out, and they are sent again with the rest on the next Flush.
                            alarmManagerClient.SendSnapshots(assetAlarmModel, alarmsOutgoingQueue);
                        }

                        Logger.Info($"{currentAlarms.Count} Alarms flushed.", nameof(Flush));
                    }

                    Clear();
                }
            }
            catch (Exception e)
            {
                Logger.Error($"Flush - error: {e.Message}", e, nameof(Flush));
            }
        }

        private string GetAlarmDetails(Alarm alarm)
        {
            var details = new StringBuilder();
            foreach (var parameter in alarm.Parameters)
            {
                details.Append($"{parameter.Key}: {parameter.Value}, ");
            }

            // With no parameters nothing was appended, so the trim is skipped and the details are
            // an empty string.
            if (details.Length > 0)
            {
                details.Length -= 2; // Remove trailing ", "
            }

            return details.ToString();
        }
    }
}
