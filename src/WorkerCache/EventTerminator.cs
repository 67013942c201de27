/*
 * Queues termination requests for events by UID, sends each to the synchronizer agent on its own,
 * and re-queues a failed one up to three times. RequestTermination queues a request and stamps its
 * UID in the pending map. TerminatePendingEventsAsync, guarded by a one-slot semaphore, drains the
 * requests present when it starts through ProcessTermination, then re-queues pending UIDs whose
 * stamp is over a minute old. A success puts the UID in the processed set, which both entry points
 * check to drop later requests; MarkEventAsProcessed adds UIDs to that set directly.
 */
using Braroro.Elvovia.TC.Omnia.EventsSynchronization;
using Braroro.Elvovia.TC.Omnia.FluxAdapter.Config;
using Braroro.Elvovia.TC.Omnia.OmniaServerGateway.Events.DataModel;
using System;
using System.Collections.Concurrent;
using System.Threading.Tasks;
using Braroro.Elvovia.TC.Libs.Abstractions.Logging;
using System.Linq;
using System.Threading;

namespace Braroro.Elvovia.TC.Omnia.FluxAdapter.WorkerCache
{
    public class EventTerminator : IEventTerminator
    {
        private readonly IFluxEventConfig config;
        private readonly ISynchronizerAgent agent;

        /// <summary>
        /// A UID can be queued more than once, for example by a failure retry and a timeout
        /// re-queue; copies behind a success are skipped by the processed check.
        /// </summary>
        private readonly ConcurrentQueue<EventTerminateOrCloseRequest> terminationQueue = new ConcurrentQueue<EventTerminateOrCloseRequest>();
        /// <summary>
        /// Maps a UID to the time of its last request or retry and is read by the stale scan; the
        /// entry is removed on success or once retries run out.
        /// </summary>
        private readonly ConcurrentDictionary<string, DateTime> pendingTerminations = new ConcurrentDictionary<string, DateTime>();
        /// <summary>
        /// Taken with a zero timeout, so a second caller returns at once instead of waiting.
        /// </summary>
        private readonly SemaphoreSlim terminateSemaphore = new SemaphoreSlim(1, 1);
        private readonly ConcurrentDictionary<string, int> retryCounts = new ConcurrentDictionary<string, int>();
        /// <summary>
        /// Used as a set of UIDs that are done; nothing here removes entries.
        /// </summary>
        private readonly ConcurrentDictionary<string, bool> processedEventUids = new ConcurrentDictionary<string, bool>();

        private const int MaxRetries = 3;
        /// <summary>
        /// Only the stale scan and the log text use it; ScheduleRetry re-queues at once.
        /// </summary>
        private readonly TimeSpan RetryInterval = TimeSpan.FromMinutes(1);

        public bool HasPendingTerminations => terminationQueue.Any();

        public EventTerminator(ISynchronizerAgent agent, IFluxEventConfig config)
        {
            this.agent = agent ?? throw new ArgumentNullException(nameof(agent));
            this.config = config ?? throw new ArgumentNullException(nameof(config));
        }

        public async Task TerminatePendingEventsAsync()
        {
            if (!await terminateSemaphore.WaitAsync(0))
            {
                Logger.Warn("TerminatePendingEventsAsync is already running.");
                return;
            }

            try
            {
                int processedCount = 0;
                // Only the requests queued before this run: a retry queued during it waits for
                // the next run.
                int queuedCount = terminationQueue.Count;
                while (processedCount < queuedCount && terminationQueue.TryDequeue(out var eventRequest))
                {
                    await ProcessTermination(eventRequest);
                    processedCount++;

                    // A 100 ms pause after every 20 requests adds to the 50 ms after each attempt:
                    // 40 attempts wait 2 × 100 + 40 × 50 = 2200 ms.
                    if (processedCount % 20 == 0)
                    {
                        await Task.Delay(100);
                    }
                }

                // Stale UIDs are re-queued after the drain, so they are sent on a later run.
                await ProcessPendingTerminationsAsync();
            }
            finally
            {
                terminateSemaphore.Release();
            }
        }

        public bool IsEventProcessed(string eventUid)
        {
            return processedEventUids.ContainsKey(eventUid);
        }

        public void MarkEventAsProcessed(string eventId)
        {
            if (!string.IsNullOrWhiteSpace(eventId))
            {
                processedEventUids[eventId] = true;
            }
        }

        private async Task ProcessTermination(EventTerminateOrCloseRequest eventRequest)
        {
            var eventUid = eventRequest.Uuid;
            // Already processed UIDs return here without the agent call or the 50 ms pause.
            if (processedEventUids.ContainsKey(eventUid))
            {
                return;
            }

            try
            {
                Logger.Info($"Attempting termination for event {eventUid}.");

                // The synchronous agent call runs on the thread pool with a one-element batch, so
                // only the first result is read.
                var results = await Task.Run(() => agent.Terminate(new[] { eventRequest }));

                // A null or empty result is treated as a failure.
                if (results != null && results.Any() && results[0].Success)
                {
                    processedEventUids[eventUid] = true;
                    pendingTerminations.TryRemove(eventUid, out _);
                    Logger.Info($"Event {eventUid} successfully terminated.");
                }
                else
                {
                    Logger.Error($"Event {eventUid} failed to terminate. Scheduling retry.");
                    ScheduleRetry(eventUid, eventRequest);
                }
            }
            catch (Exception ex)
            {
                Logger.Error($"Exception while terminating event {eventUid}: {ex.Message}", ex);
                ScheduleRetry(eventUid, eventRequest);
            }

            await Task.Delay(50);
        }

        public void RequestTermination(EventTerminateOrCloseRequest request)
        {
            if (request == null || string.IsNullOrWhiteSpace(request.Uuid))
            {
                Logger.Warn("Invalid termination request. Skipping.");
                return;
            }

            // Only the processed set is checked, so an already queued UID is queued again; TryAdd
            // below keeps its first stamp.
            if (processedEventUids.ContainsKey(request.Uuid))
            {
                Logger.Info($"Event {request.Uuid} is already processed. Skipping termination request.");
                return;
            }

            terminationQueue.Enqueue(request);
            pendingTerminations.TryAdd(request.Uuid, DateTime.UtcNow);
            Logger.Info($"Termination request for event {request.Uuid} added to queue.");
        }

        private void ScheduleRetry(string eventUid, EventTerminateOrCloseRequest request)
        {
            // The count is 1 on the first failure, so up to 3 re-queues are allowed. The 4th
            // failure removes the count and the pending entry, so a later request for that UID
            // starts again from zero.
            var retryCount = retryCounts.AddOrUpdate(eventUid, 1, (key, count) => count + 1);

            if (retryCount <= MaxRetries)
            {
                terminationQueue.Enqueue(request);
                // Restamped, so the stale scan waits a full minute from this failure.
                pendingTerminations[eventUid] = DateTime.UtcNow;
                Logger.Warn($"Scheduled retry {retryCount} for event {eventUid} in {RetryInterval.TotalMinutes} minute(s).");
            }
            else
            {
                Logger.Error($"Event {eventUid} exceeded max retries. Marked for manual intervention.");
                retryCounts.TryRemove(eventUid, out _);
                pendingTerminations.TryRemove(eventUid, out _);
            }
        }

        private async Task ProcessPendingTerminationsAsync()
        {
            var now = DateTime.UtcNow;

            foreach (var entry in pendingTerminations)
            {
                var eventUid = entry.Key;
                var lastRetryTime = entry.Value;

                // Needs a stamp over one minute old and fewer than 3 counted failures; GetOrAdd
                // stores 0 for UIDs that never failed. A UID stamped 90 s ago with 2 failures is
                // re-queued; with 3 it is skipped.
                if (now - lastRetryTime > RetryInterval && retryCounts.GetOrAdd(eventUid, 0) < MaxRetries)
                {
                    Logger.Warn($"Retrying termination for event {eventUid} after timeout.");
                    // A fresh request with only the UID and an empty first argument, not the
                    // original request object.
                    terminationQueue.Enqueue(new EventTerminateOrCloseRequest("", eventUid));
                }
            }

            await TerminatePendingEventsAsync();
        }
    }
}
