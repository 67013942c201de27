using Braroro.Elvovia.TC.Omnia.EventsSynchronization;
using Braroro.Elvovia.TC.Omnia.FluxAdapter.Config;
using Braroro.Elvovia.TC.Omnia.FluxAdapter.WorkerCache;
using Braroro.Elvovia.TC.Omnia.OmniaServerGateway.Events;
using Braroro.Elvovia.TC.Omnia.OmniaServerGateway.Events.DataModel;
using OmniaServer.DataLayer.V5.Events;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text.Json;
using System.Threading.Tasks;
using Xunit;

namespace Braroro.Elvovia.TC.Omnia.FluxAdapter.Tests
{
    /// <summary>
    /// Media notices become platform events with their image, served as the Flux server does on
    /// port 8080; overlong events are terminated.
    /// </summary>
    public class MediaEventsTests : IDisposable
    {
        /// <summary>
        /// The only name the fake server answers with 200; every other name gets 404.
        /// </summary>
        private const string ImageName = "PWI_01_20261213T120000.000_0100.jpg";
        private static readonly byte[] Jpeg = { 0xFF, 0xD8, 0xFF, 0xE0, 0, 16, 0xFF, 0xD9 };
        private readonly HttpListener flux = new HttpListener();
        private readonly ConcurrentQueue<string> imageRequests = new ConcurrentQueue<string>();

        public MediaEventsTests()
        {
            // Each test gets its own instance and listener on this fixed port, and Dispose frees
            // the port for the next test.
            flux.Prefixes.Add("http://127.0.0.1:8080/");
            flux.Start();
            // Runs for the life of the listener; Dispose ends it through the exception it raises.
            _ = ServeAsync();
        }

        public void Dispose() => flux.Close();

        public static string Image(string name) => "media/eventImage.jsp?eventImageId=" + name;

        public static AdapterRun Media(int videoMergeTimeOut, params string[] tasks) =>
            new AdapterRun(tasks.Append("TaskMedia").ToArray(), $"--TaskMedia:VideoMergeTimeOut={videoMergeTimeOut}").Start();

        /// <summary>
        /// Returns an empty list while events.json is missing or only partly written, so callers
        /// can poll it.
        /// </summary>
        public static List<JsonElement> Events(AdapterRun run)
        {
            var path = Path.Combine(run.OutputFolder, "events.json");
            try
            {
                return JsonDocument.Parse(File.ReadAllText(path)).RootElement.EnumerateArray().ToList();
            }
            catch (Exception ex) when (ex is IOException || ex is JsonException)
            {
                // Not written yet, or being written.
                return new List<JsonElement>();
            }
        }

        public static JsonElement WaitForEvent(AdapterRun run, string uuid)
        {
            AdapterRun.WaitFor(() => Events(run).Any(e => Uuid(e) == uuid), $"event {uuid}");
            // Single also fails if the same event was written twice.
            return Events(run).Single(e => Uuid(e) == uuid);
        }

        public static string Uuid(JsonElement e) =>
            e.GetProperty("Parameters").EnumerateArray().Single(p => p.GetProperty("Key").GetString() == "Uuid").GetProperty("Value").GetString();

        public static string StatusOf(JsonElement e) => e.GetProperty("Status").GetProperty("Id").GetString();

        [Fact]
        public void ImageAndVideoNoticesOfAnEventBecomeOneEventWithItsImage()
        {
            using var run = Media(2);

            run.Send(
                FluxMessages.MediaReady(1, 100, 4, true, Image(ImageName)),
                FluxMessages.MediaReady(1, 100, 4, true, "media/eventVideo.jsp?eventVideoId=WI_01_100.avi"));

            // The image and video notices for the same (1, 100) must merge into this one event
            // within the merge timeout of 2.
            var e = WaitForEvent(run, "101100");
            Assert.Single(Events(run));
            Assert.Equal("A", StatusOf(e));
            Assert.Equal(16, e.GetProperty("Category").GetProperty("Type").GetProperty("Id").GetInt32());
            Assert.Equal("3", e.GetProperty("Classification").GetProperty("Id").GetString());
            Assert.Equal(new[] { 12.4964, 41.9028 }, e.GetProperty("Location").GetProperty("Geometry").GetProperty("Coordinates")[0].EnumerateArray().Select(c => c.GetDouble()));
            var attachments = e.GetProperty("Attachments").EnumerateArray().ToList();
            Assert.Equal(2, attachments.Count);
            Assert.Equal(ImageName, attachments[0].GetProperty("Name").GetString());
            // The image is fetched and embedded as base64. The video is only referenced by its
            // full server URL.
            Assert.Equal(Convert.ToBase64String(Jpeg), attachments[0].GetProperty("Content").GetString());
            Assert.Equal("http://127.0.0.1:8080/tms-flux/media/eventVideo.jsp?eventVideoId=WI_01_100.avi", attachments[1].GetProperty("Name").GetString());
        }

        [Theory]
        [InlineData("duplicate")]
        [InlineData("inactive")]
        [InlineData("unconfigured type")]
        [InlineData("no PWI reference")]
        [InlineData("unknown device")]
        public void NoticesThatMakeNoEvent(string notice)
        {
            using var run = Media(0);
            // Sent after each case's notice. In the duplicate case it is also the first notice, so
            // the same notice arrives twice.
            var missingImage = FluxMessages.MediaReady(1, 200, 4, true, Image("PWI_01_missing.jpg"));

            run.Send(notice switch
            {
                "duplicate" => missingImage,
                "inactive" => FluxMessages.MediaReady(1, 300, 4, false, Image(ImageName)),
                "unconfigured type" => FluxMessages.MediaReady(1, 300, 7, true, Image(ImageName)),
                "no PWI reference" => FluxMessages.MediaReady(1, 300, 4, true, Image("IMG_1.jpg")),
                _ => FluxMessages.MediaReady(9, 300, 4, true, Image(ImageName)),
            }, missingImage);

            var e = WaitForEvent(run, "101200");
            // Gives a late second event time to be written before the count is checked.
            System.Threading.Thread.Sleep(300);
            Assert.Single(Events(run));
            Assert.Empty(e.GetProperty("Attachments").EnumerateArray());
            // Only one fetch is allowed, so the first notice never reached the image download. A
            // missing image still yields the event, with no attachments.
            Assert.Equal(new[] { "PWI_01_missing.jpg" }, imageRequests);
        }

        [Fact]
        public void AServiceLevelNoticeTakesTheCategoryOfItsLevelsEntry()
        {
            // The added EventTypeConfig entry supplies Type 30 for this notice.
            using var run = new AdapterRun(new[] { "TaskMedia" }, "--TaskMedia:VideoMergeTimeOut=0",
                "--FluxEvent:EventTypeConfig:3:FluxType=103", "--FluxEvent:EventTypeConfig:3:Type=30",
                "--FluxEvent:EventTypeConfig:3:SubType=3", "--FluxEvent:EventTypeConfig:3:Enabled=true").Start();

            run.Send(FluxMessages.MediaReady(1, 400, 1, true, Image(ImageName)));

            var e = WaitForEvent(run, "101400");
            Assert.Equal(30, e.GetProperty("Category").GetProperty("Type").GetProperty("Id").GetInt32());
        }

        [Fact]
        public async Task AnActiveEventOlderThanItsTypesTimeOutIsTerminated()
        {
            using var run = Media(0);

            run.Send(
                FluxMessages.MediaReady(1, 200, 4, true, Image(ImageName), new DateTime(2020, 1, 1, 8, 0, 0, DateTimeKind.Utc)),
                FluxMessages.MediaReady(1, 300, 4, true, Image(ImageName)));
            WaitForEvent(run, "101200");
            WaitForEvent(run, "101300");

            // Refreshes the cache first, so the terminator sees both events.
            await run.Get<IEventsCache>().UpdateServerEventsCacheAsync();
            await run.Get<IEventTerminator>().TerminatePendingEventsAsync();

            Assert.Equal("T", StatusOf(WaitForEvent(run, "101200")));
            Assert.Equal("A", StatusOf(WaitForEvent(run, "101300")));
        }

        [Theory]
        [InlineData(false, 4)]   // the first try and three retries
        [InlineData(true, 1)]
        public async Task TheTerminatorRetriesAFailedTerminationThreeTimes(bool success, int tries)
        {
            var agent = new CountingAgent(success);
            var terminator = new EventTerminator(agent, new FluxEventConfig());

            for (var request = 0; request < 2; request++)
            {
                terminator.RequestTermination(new EventTerminateOrCloseRequest(string.Empty, "e-1"));
                await terminator.TerminatePendingEventsAsync();
                // Each run makes at most one try per pending request. The second request starts a
                // new budget of four tries, while a succeeded event is never tried again.
                Assert.Equal(success ? 1 : request * tries + 1, agent.Tries);   // a retry waits for the next run
                for (var run = 0; run < 5; run++)
                {
                    await terminator.TerminatePendingEventsAsync();
                }
            }

            Assert.Equal(success ? 1 : 2 * tries, agent.Tries);
            Assert.Equal(success, terminator.IsEventProcessed("e-1"));
        }

        [Fact]
        public void AFailedBatchIsSentAgainOnTheNextAttempt()
        {
            var agent = new CountingAgent(false);
            var terminator = new EventTerminator(agent, new FluxEventConfig());
            var cache = new EventsCache(new FluxEventConfig(), agent, terminator, new MemoryManager());
            var e = new Event { Uuid = "e-2" };
            e.Parameters.Add(new OmniaServer.DataLayer.V3.Events.Parameter("Uuid", "101500"));

            // The first AddOrUpdate fails, so e-2 has to be sent in a second batch.
            cache.SetEvent(e);

            AdapterRun.WaitFor(() => terminator.IsEventProcessed("e-2"), "the failed batch sent again");
            Assert.Equal(2, agent.Sent.Count(u => u == "e-2"));
        }

        private async Task ServeAsync()
        {
            try
            {
                while (true)
                {
                    var context = await flux.GetContextAsync();
                    var name = context.Request.QueryString["eventImageId"];
                    imageRequests.Enqueue(name);
                    context.Response.StatusCode = name == ImageName ? 200 : 404;
                    if (name == ImageName)
                    {
                        await context.Response.OutputStream.WriteAsync(Jpeg);
                    }

                    context.Response.Close();
                }
            }
            catch (Exception)
            {
                // The listener is closed.
            }
        }

        private sealed class CountingAgent : ISynchronizerAgent
        {
            private readonly bool success;

            public CountingAgent(bool success) { this.success = success; }

            public int Tries { get; private set; }

            public List<string> Sent { get; } = new List<string>();

            /// <summary>
            /// The first batch fails, later ones succeed.
            /// </summary>
            public EventSynchronizationResult[] AddOrUpdate(Event[] events)
            {
                var failed = Sent.Count == 0;
                Sent.AddRange(events.Select(e => e.Uuid));
                return events.Select(e =>
                {
                    var result = new EventSynchronizationResult { NewEvent = e };
                    if (failed) result.Errors.Add("server unreachable");
                    return result;
                }).ToArray();
            }

            public Task<Event[]> GetServerEvents() => Task.FromResult(Array.Empty<Event>());

            public EventTerminationResult[] Terminate(EventTerminateOrCloseRequest[] requests)
            {
                // Counts Terminate calls, not the requests inside each call.
                Tries++;
                return requests.Select(_ => new EventTerminationResult { Success = success }).ToArray();
            }
        }
    }
}
