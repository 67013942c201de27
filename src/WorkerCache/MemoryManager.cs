/*
 * Remembers event uids with the UTC time each was first added, so a repeated uid is reported as a
 * duplicate. An hourly timer callback drops uids first added more than six hours earlier.
 */
using Braroro.Elvovia.TC.Libs.Abstractions.Logging;
using System;
using System.Collections.Concurrent;
using System.Linq;
using System.Threading;

namespace Braroro.Elvovia.TC.Omnia.FluxAdapter.WorkerCache
{
    public class MemoryManager : IMemoryManager
    {
        private readonly ConcurrentDictionary<string, DateTime> processedEventUids;
        private readonly Timer memoryCleanupTimer;

        public MemoryManager()
        {
            this.processedEventUids = new ConcurrentDictionary<string, DateTime>();

            // Initialize the timer to trigger cleanup every hour.
            memoryCleanupTimer = new Timer(CleanupExpiredEntries, null, TimeSpan.FromHours(1), TimeSpan.FromHours(1));
        }

        public void StartCleanup()
        {
            // Change restarts the countdown, so the next cleanup comes one hour after this call.
            memoryCleanupTimer.Change(TimeSpan.FromHours(1), TimeSpan.FromHours(1));
        }

        public bool TryAddProcessedEvent(string eventUid)
        {
            // Returns false for a uid already present and keeps its original timestamp.
            return processedEventUids.TryAdd(eventUid, DateTime.UtcNow);
        }

        private void CleanupExpiredEntries(object state)
        {
            var expiration = DateTime.UtcNow.AddHours(-6);
            // Iterating a snapshot of the keys lets adds and removals run concurrently. For
            // example, a uid added at 09:00 is removed by a 15:30 run (cutoff 09:30) but kept by a
            // 14:00 run.
            foreach (var uid in processedEventUids.Keys.ToList())
            {
                if (processedEventUids.TryGetValue(uid, out var time) && time < expiration)
                {
                    processedEventUids.TryRemove(uid, out _);
                    Logger.Info($"Removed expired entry for event {uid}.");
                }
            }
        }
    }
}
