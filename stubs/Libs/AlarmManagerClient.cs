// Stand-in for the maker's alarm-manager client: snapshots are published on their queue through
// the broker, and the asset's open alarms are kept for GetAlarmsToCloseCurrentOpenedAlarms. Not
// the real library.
using Braroro.Elvovia.Libs.DependencyInjection;
using Braroro.Elvovia.TC.Libs.DataModels;
using Braroro.Elvovia.TC.Libs.Messaging;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Braroro.Elvovia.TC.Omnia.AlarmManagerClient
{
    public interface IAlarmManagerClient
    {
        /// <summary>
        /// Publishes the asset's alarms on <paramref name="queue"/>: open ones are kept, ones with
        /// an end time are closed, and an empty list closes every alarm of the asset.
        /// </summary>
        void SendSnapshots(AssetAlarms snapshot, string queue);

        /// <summary>
        /// Copies of the asset's open alarms, their end time set to <paramref name="endTime"/>
        /// (now when null) unless <paramref name="setEndTime"/> is false.
        /// </summary>
        IEnumerable<Alarm> GetAlarmsToCloseCurrentOpenedAlarms(string assetUid, DateTime? endTime, bool setEndTime = true);
    }

    public class AlarmManagerClient : IAlarmManagerClient
    {
        private readonly IMessageBroker messageBroker;
        private readonly Dictionary<string, List<Alarm>> openAlarms = new Dictionary<string, List<Alarm>>();

        public AlarmManagerClient(IMessageBroker messageBroker)
        {
            this.messageBroker = messageBroker ?? throw new ArgumentNullException(nameof(messageBroker));
            messageBroker.Name = nameof(AlarmManagerClient);
        }

        public void SendSnapshots(AssetAlarms snapshot, string queue)
        {
            messageBroker.Send(queue, snapshot);
            lock (openAlarms)
            {
                if (!openAlarms.TryGetValue(snapshot.AssetUid, out var open))
                {
                    openAlarms[snapshot.AssetUid] = open = new List<Alarm>();
                }

                if (snapshot.Alarms == null || snapshot.Alarms.Count == 0)
                {
                    open.Clear();
                    return;
                }

                foreach (var alarm in snapshot.Alarms)
                {
                    if (alarm.EndTime.HasValue)
                    {
                        open.RemoveAll(a => a.Uid == alarm.Uid);
                    }
                    else
                    {
                        open.RemoveAll(a => a.Code == alarm.Code);
                        open.Add(alarm);
                    }
                }
            }
        }

        public IEnumerable<Alarm> GetAlarmsToCloseCurrentOpenedAlarms(string assetUid, DateTime? endTime, bool setEndTime = true)
        {
            lock (openAlarms)
            {
                if (!openAlarms.TryGetValue(assetUid, out var open))
                {
                    return new List<Alarm>();
                }

                return open.Select(a => new Alarm
                {
                    Uid = a.Uid,
                    AssociatedAsset = a.AssociatedAsset,
                    ExternalId = a.ExternalId,
                    Code = a.Code,
                    Description = a.Description,
                    StartTime = a.StartTime,
                    EndTime = setEndTime ? endTime ?? DateTime.UtcNow : null,
                    Parameters = a.Parameters.ToList()
                }).ToList();
            }
        }
    }

    public static class AlarmManagerClientExtensions
    {
        public static IDependencyRegistrar UseAlarmManagerClient(this IDependencyRegistrar registrar)
        {
            registrar.RegisterTypeAsSingleton<IAlarmManagerClient, AlarmManagerClient>();
            return registrar;
        }
    }
}
