/*
 * Holds two event stores: a queue of adapter events waiting to be sent through the synchronizer
 * agent, and a window of active server events fetched for the configured source. SetEvent queues
 * an event and starts a background drain that sends the whole queue as one batch. The drain puts
 * the batch back on failure; on success it marks each UID processed in the terminator, so later
 * SetEvent calls drop it. Timers started in the constructor refresh the window every 30 seconds
 * and run the terminator every 60 seconds. Each refresh asks the terminator to end window events
 * running past their type's timeout, and one lock ties the drain, re-queue, clear and window
 * reload together.
 */
using OmniaServer.DataLayer.V3.Events;
using OmniaServer.DataLayer.V5.Events;
using Braroro.Elvovia.TC.Libs.Abstractions.Logging;
using Braroro.Elvovia.TC.Omnia.EventsSynchronization;
using Braroro.Elvovia.TC.Omnia.FluxAdapter.Config;
using Braroro.Elvovia.TC.Omnia.OmniaServerGateway.Events.DataModel;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using TimeBase = OmniaServer.DataLayer.V3.Events.TimeBase;

namespace Braroro.Elvovia.TC.Omnia.FluxAdapter.WorkerCache
{
    public class EventsCache : IEventsCache
    {
        /// <summary>
        /// Kept in fields so the timers stay referenced for the life of the cache.
        /// </summary>
        private readonly Timer updateTimer;
        private readonly Timer terminationTimer;
        /// <summary>
        /// Guards the drain's snapshot and clear, the re-queuing of a failed batch, Clear,
        /// SetEvent's enqueue, and the server window's reload and read.
        /// </summary>
        private readonly object locker = new object();
        private readonly IFluxEventConfig config;
        private readonly ISynchronizerAgent agent;
        private readonly IEventTerminator eventTerminator;
        private readonly IMemoryManager memoryManager;
        /// <summary>
        /// Adapter events waiting to be sent; each drain empties it and puts back a failed batch.
        /// </summary>
        private readonly ConcurrentQueue<Event> adapterEventsToInsert = new ConcurrentQueue<Event>();
        /// <summary>
        /// Active server events for the configured source, replaced on each non-empty refresh.
        /// </summary>
        private readonly ConcurrentQueue<Event> serverEvents = new ConcurrentQueue<Event>();

        public EventsCache(
            IFluxEventConfig config,
            ISynchronizerAgent agent,
            IEventTerminator eventTerminator,
            IMemoryManager memoryManager)
        {
            this.config = config ?? throw new ArgumentNullException(nameof(config));
            this.agent = agent ?? throw new ArgumentNullException(nameof(agent));
            this.eventTerminator = eventTerminator ?? throw new ArgumentNullException(nameof(eventTerminator));
            this.memoryManager = memoryManager ?? throw new ArgumentNullException(nameof(memoryManager));

            // A due time of 0 starts the first refresh and the first termination run at once; they
            // then repeat every 30 s and 60 s.
            updateTimer = new Timer(async _ => { await UpdateServerEventsCacheAsync(); }, null, 0, 30000);
            terminationTimer = new Timer(async _ => { await eventTerminator.TerminatePendingEventsAsync(); }, null, 0, 60000);

            memoryManager.StartCleanup();
        }

        public void Clear()
        {
            lock (locker)
            {
                adapterEventsToInsert.Clear();
                Logger.Info("Adapter events cache cleared.");
            }
        }

        public IEnumerable<Event> GetAllCurrentCacheEvents()
        {
            // A copy of the queue taken without the lock, unlike the server window read.
            return adapterEventsToInsert.ToList();
        }

        public IEnumerable<Event> GetAllCurrentServerCacheEvents()
        {
            // Takes the reload's lock, so a reader never sees a window half refilled.
            lock (locker)
            {
                return serverEvents.ToList();
            }
        }

        public void SetEvent(Event eventToSet)
        {
            if (eventToSet == null)
            {
                throw new ArgumentNullException(nameof(eventToSet));
            }

            // The UID comes from the parameter keyed Uuid; a null parameter list or no matching
            // entry gives no UID, and the event is dropped.
            var uid = eventToSet.Parameters?.FirstOrDefault(x => x.Key == "Uuid")?.Value;
            if (string.IsNullOrWhiteSpace(uid))
            {
                Logger.Error("SetEvent - error: event UUID is null or empty.");
                return;
            }

            // Dropped when the terminator reports the UID as processed, which a successful drain
            // records.
            if (eventTerminator.IsEventProcessed(uid))
            {
                Logger.Warn("Duplicate event detected and ignored: UID " + uid);
                return;
            }

            // Under the drain's lock, so a drain between its snapshot and Clear cannot wipe it.
            lock (locker)
            {
                adapterEventsToInsert.Enqueue(eventToSet);
            }
            // After this log an unawaited drain starts. Each drain snapshots and clears under the
            // lock, so a queued event goes into one batch at a time, and a drain that finds the
            // queue empty returns at once.
            Logger.Info("Event enqueued for processing: UID " + uid);

            // Processa eventi in background in modo asincrono
            Task.Run(async () => await ProcessEventsInBackgroundWithRetryAsync());
        }

        public void Flush()
        {
            // Blocks the caller until one drain returns, retry waits included; events that still
            // fail stay queued.
            ProcessEventsInBackgroundWithRetryAsync().GetAwaiter().GetResult();
        }

        /// <summary>
        /// Drains the whole queue as one batch and sends it. Up to 3 attempts are made, 2000 ms
        /// apart, so at most 4000 ms of waiting is added. A failed batch goes back in the queue for
        /// the next attempt. Returns early when the queue is empty.
        /// </summary>
        private async Task ProcessEventsInBackgroundWithRetryAsync()
        {
            const int maxRetries = 3;
            const int retryDelayMs = 2000;
            int attempt = 1;

            while (attempt <= maxRetries)
            {
                List<Event> eventsToProcess = null;
                try
                {
                    lock (locker)
                    {
                        eventsToProcess = adapterEventsToInsert.ToList();
                        if (!eventsToProcess.Any())
                        {
                            Logger.Info("No events found in cache to process.");
                            return;
                        }
                        adapterEventsToInsert.Clear();
                        Logger.Info($"Processing {eventsToProcess.Count} events from the cache.");
                    }

                    // Sent outside the lock, so SetEvent can queue events during the call; they
                    // join a later batch.
                    var results = agent.AddOrUpdate(eventsToProcess.ToArray());

                    // Every result must be error-free; then each NewEvent UID is marked processed
                    // so SetEvent drops it later. One error sends the whole batch back, error-free
                    // events included.
                    if (results.All(r => !r.HasErrors))
                    {
                        foreach (var result in results)
                        {
                            eventTerminator.MarkEventAsProcessed(result.NewEvent.Uuid);
                        }
                        Logger.Info("All events were successfully processed.");
                        return;
                    }
                    else
                    {
                        foreach (var result in results.Where(r => r.HasErrors))
                        {
                            Logger.Error($"⚠️ Failed to process event with UID: {result.NewEvent.Uuid}. " +
                                         $"Error details: {string.Join(", ", result.Errors)}");
                        }
                    }
                }
                catch (Exception ex)
                {
                    Logger.Error($"Exception occurred on attempt {attempt} while processing events: {ex.Message}", ex);
                }

                lock (locker)
                {
                    // Put back behind any events queued during the send. This also runs after the
                    // third attempt, so the batch waits for the next SetEvent or Flush. The list
                    // is null only when the snapshot itself threw.
                    eventsToProcess?.ForEach(adapterEventsToInsert.Enqueue);
                }

                // No wait after the last attempt.
                if (attempt < maxRetries)
                {
                    Logger.Warn($"Retrying attempt {attempt + 1} in {retryDelayMs} ms...");
                    await Task.Delay(retryDelayMs);
                }

                attempt++;
            }

            Logger.Error("Failed to process some or all events after maximum retry attempts.");
        }

        public async Task UpdateServerEventsCacheAsync()
        {
            try
            {
                var retrievalStartTime = DateTime.UtcNow;

                // Call the asynchronous method to get all server events
                var events = await agent.GetServerEvents();

                var retrievalEndTime = DateTime.UtcNow;

                // Check if events is null
                if (events == null)
                {
                    Logger.Error("UpdateServerEventsCacheAsync - Retrieved server events array is null.");
                    return;
                }

                var eventCount = events.Length;

                // Log how many events were retrieved and the time taken
                Logger.Info($"Retrieved {eventCount} events from the Mistic DB at {retrievalEndTime}. " +
                            $"Retrieval took {(retrievalEndTime - retrievalStartTime).TotalMilliseconds} ms.");

                // An empty fetch keeps the previous window and sends no termination requests.
                if (eventCount > 0)
                {
                    // Lazy filter: the processor must match config.Source ignoring case, with two
                    // nulls also matching, and the event must be active with status id A.
                    var filteredEvents = events.Where(e =>
                        e?.Source != null &&
                        e.Source.Processor?.ToLower() == config.Source?.ToLower() &&
                        e.IsActive &&
                        e.Status?.Id == "A");

                    lock (locker)
                    {
                        serverEvents.Clear();

                        foreach (var serverEvent in filteredEvents)
                        {
                            // Deduplicated by UID string: of two fetched events sharing a UID,
                            // only the first enters the window.
                            if (!serverEvents.Any(e => e?.Uuid?.ToString() == serverEvent?.Uuid?.ToString()))
                            {
                                serverEvents.Enqueue(serverEvent);
                            }
                        }

                        // Count() re-runs the filter over the fetched array, so duplicates skipped
                        // above are counted too.
                        Logger.Info($"Enqueued {filteredEvents.Count()} events to the current window.");
                    }

                    // Reads a snapshot of the window after the lock is released. Each refresh
                    // requests termination again for expired events the server still lists,
                    // leaving repeats to the terminator.
                    foreach (var serverEvent in serverEvents.Where(e => ShouldTerminate(e)))
                    {
                        eventTerminator.RequestTermination(
                            new EventTerminateOrCloseRequest(string.Empty, serverEvent?.Uuid?.ToString())
                        );
                    }
                }
                else
                {
                    Logger.Info("No server events added to the queue to process.");
                }
            }
            catch (NullReferenceException nre)
            {
                Logger.Error($"NullReferenceException in UpdateServerEventsCacheAsync: {nre.Message}. Check for null values in the retrieved server events.");
            }
            catch (Exception ex)
            {
                Logger.Error($"UpdateServerEventsCache - error: {ex.Message}", ex);
            }
        }

        public void CloseEventFromField(string closedEventId)
        {
            try
            {
                if (string.IsNullOrWhiteSpace(closedEventId))
                {
                    Logger.Warn("CloseEventFromField - closedEventId is null or empty.");
                    return;
                }

                // Checked here too, so an already processed ID is skipped with its own log line
                // before any request is built.
                if (eventTerminator.IsEventProcessed(closedEventId))
                {
                    Logger.Warn($"Event {closedEventId} is already processed. Skipping.");
                    return;
                }

                eventTerminator.RequestTermination(
                    new EventTerminateOrCloseRequest(string.Empty, closedEventId)
                );
                Logger.Info($"Termination requested for event with ID {closedEventId}.");
            }
            catch (Exception ex)
            {
                // Errors are logged, not thrown to the caller.
                Logger.Error($"CloseEventFromField - error while processing event ID {closedEventId}: {ex.Message}", ex);
            }
        }

        private bool ShouldTerminate(Event serverEvent)
        {
            const int DefaultTimeoutMinutes = 10;
            DateTime now = DateTime.UtcNow;

            // The timeout is the EventTimeOut of the config entry whose Type equals the event's
            // category type id; with no such entry it is 10 minutes.
            int timeoutMinutes = config.EventTypeConfig.FirstOrDefault(x => x.Type == serverEvent.Category?.Type?.Id)
                                      ?.EventTimeOut ?? DefaultTimeoutMinutes;

            if (serverEvent.IsActive)
            {
                // Strict comparison: with a 10-minute timeout, an event started 12 minutes ago is
                // terminated, and one started exactly 10 minutes ago is not. A missing start time
                // yields null, so the result is false.
                return (now - ((TimeBase)serverEvent.StartTime)?.Value)?.TotalMinutes > timeoutMinutes;
            }

            // Inactive events never time out here.
            return false;
        }
    }
}
