using Braroro.Elvovia.TC.Omnia.FluxAdapter.Abstractions.Data;
using Braroro.Elvovia.TC.Omnia.FluxAdapter.Data;
using Braroro.Elvovia.TC.Omnia.FluxAdapter.Data.Models;
using Braroro.Elvovia.TC.Omnia.FluxAdapter.Tasks;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json;
using Xunit;

namespace Braroro.Elvovia.TC.Omnia.FluxAdapter.Tests
{
    public class ArchiveRecoverTests
    {
        private static readonly (int, int, int)[] TwoClasses = { (8, 90, 25), (2, 70, 50) };

        /// <summary>
        /// The history requests the service sent, whatever the reads.
        /// </summary>
        private static List<byte[]> HistoryRequests(AdapterRun run) =>
            run.Requests.SelectMany(r => r).Chunk(30).Where(r => r.Length == 30 && r[7] == 45).ToList();

        /// <summary>
        /// Only the archive task runs, and its first round fires soon after start. The long period
        /// keeps a second round of requests out of a test's span, so the counts of two asserted
        /// below hold.
        /// </summary>
        private static AdapterRun Archive() => new AdapterRun(new[] { "TaskArchive" },
            "--TaskArchive:Timer:DueTime=100", "--TaskArchive:Timer:Period=600000", "--TaskArchive:DelayBetweenRequests=10").Start();

        private static string[] Lanes(JsonElement collection) => collection.EnumerateArray().Select(m => m.GetProperty("AssociatedAsset").GetString()).ToArray();

        [Fact]
        public void EachUnitsSlotIsRequestedAndAReplyIsPublishedOnTheArchiveQueue()
        {
            using var run = Archive();
            // The wait expects one request per detection unit, two in all. Byte 15 of a request is
            // compared with the unit id, both here and in the recover test.
            AdapterRun.WaitFor(() => HistoryRequests(run).Count == 2, "a request per detection unit");
            // The reply has to echo the slot of unit 1's own request, so its begin is read back
            // from that request rather than computed.
            var request = HistoryRequests(run).Single(r => r[15] == 1);
            var begin = FluxMessages.RequestBegin(request);

            run.Send(FluxMessages.HistoryReply(1, begin, begin.AddSeconds(60), (11, 9, TwoClasses), (12, 8, TwoClasses)));

            var sent = run.WaitForSent("flux.archive", s => s.Count > 0);
            Assert.Equal(new[] { "lane-11", "lane-12" }, Lanes(sent.Single()));
            var rows = run.Get<IRequestHistoryDataDbRepository>().GetAll().OrderBy(r => r.DetectionUnitId).ToList();
            // Only unit 1 was answered, so its row is marked replied and unit 2's stays at 0. Both
            // rows keep the requested slot start and the 60-second interval.
            Assert.Equal(new[] { (1, 1), (2, 0) }, rows.Select(r => (r.DetectionUnitId, r.Replied)));
            Assert.All(rows, r => Assert.Equal((begin, 60), (r.StartTimestamp, r.IntervalAggregateData)));
        }

        [Fact]
        public void AReplyThatAnswersNoRequestIsNotArchived()
        {
            using var run = Archive();
            AdapterRun.WaitFor(() => HistoryRequests(run).Count == 2, "a request per detection unit");
            var begin = FluxMessages.RequestBegin(HistoryRequests(run)[0]);

            // The first reply is for unit 1 but for a slot five minutes before the requested one,
            // so it answers no stored request. The second reply matches unit 2's slot.
            run.Send(
                FluxMessages.HistoryReply(1, begin.AddMinutes(-5), begin.AddMinutes(-4), (11, 9, TwoClasses)),
                FluxMessages.HistoryReply(2, begin, begin.AddSeconds(60), (21, 9, TwoClasses)));

            run.WaitForSent("flux.archive", s => s.Count > 0);
            // The pause gives a late publication of the unmatched reply time to reach the file
            // before the test asserts that only lane-21 was archived.
            System.Threading.Thread.Sleep(300);
            Assert.Equal(new[] { "lane-21" }, Lanes(Assert.Single(run.Sent("flux.archive"))));
        }

        [Fact]
        public void UnansweredRequestsOfPastSlotsAreSentAgainAndAnsweredOnesDeleted()
        {
            // The run is built without Start so that the repository can be seeded before the
            // recover task's first round.
            using var run = new AdapterRun(new[] { "TaskRecover" }, "--TaskRecover:Timer:DueTime=300", "--TaskRecover:Timer:Period=600000");
            var repository = run.Get<IRequestHistoryDataDbRepository>();
            var (pastBegin, _) = Utils.GetTimeSlot(DateTime.UtcNow.AddMinutes(-5), 60);
            // A clock two minutes ahead gives a slot that has not ended yet. With now at 10:00:30,
            // the clock is 10:02:30 and the slot is 10:01 to 10:02, whereas the clock five minutes
            // back gives a slot already past.
            var (currentBegin, currentEnd) = Utils.GetTimeSlot(DateTime.UtcNow.AddMinutes(2), 60);
            // Unit 1's past slot is unanswered, unit 2's past slot is answered, and unit 2's
            // unended slot is unanswered. Only the first row should be requested again, the second
            // deleted and the third kept.
            repository.Create(new[]
            {
                new RequestHistoryDataDb { DetectionUnitId = 1, StartTimestamp = pastBegin, EndTimestamp = pastBegin.AddSeconds(60), IntervalAggregateData = 60, Replied = 0 },
                new RequestHistoryDataDb { DetectionUnitId = 2, StartTimestamp = pastBegin, EndTimestamp = pastBegin.AddSeconds(60), IntervalAggregateData = 60, Replied = 1 },
                new RequestHistoryDataDb { DetectionUnitId = 2, StartTimestamp = currentBegin, EndTimestamp = currentEnd, IntervalAggregateData = 60, Replied = 0 },
            });
            run.Start();

            AdapterRun.WaitFor(() => HistoryRequests(run).Count == 1, "the unanswered request sent again");
            var request = HistoryRequests(run).Single();
            Assert.Equal((1, pastBegin), (request[15], FluxMessages.RequestBegin(request)));
            run.Send(FluxMessages.HistoryReply(1, pastBegin, pastBegin.AddSeconds(60), (11, 9, TwoClasses)));

            Assert.Equal(new[] { "lane-11" }, Lanes(run.WaitForSent("flux.recover", s => s.Count > 0).Single()));
            AdapterRun.WaitFor(() => repository.GetAll().Count() == 1, "the answered requests deleted");
            Assert.Equal(currentBegin, repository.GetAll().Single().StartTimestamp);
        }

        [Fact]
        public void MeasurementsLeaveUnknownLanesOutAndClassesPastTheClassifications()
        {
            // The recover task is never started. HandleResponse is called directly and
            // flux.recover is read right after it returns, with no wait.
            using var run = new AdapterRun(new[] { "TaskRecover" });
            var begin = new DateTime(2026, 12, 13, 10, 0, 0, DateTimeKind.Utc);
            // Lane 99 is expected to be left out. Lane 11 carries three classes, one more than the
            // two classifications asserted below.
            var reply = new FluxResponse(FluxMessages.HistoryReply(1, begin, begin.AddSeconds(60),
                (99, 9, TwoClasses), (11, 7, new[] { (8, 90, 25), (2, 70, 50), (1, 50, 80) })));

            run.Task<TaskRecover>().HandleResponse(reply);

            var measurement = Assert.Single(run.Sent("flux.recover").Single().EnumerateArray());
            Assert.Equal("lane-11", measurement.GetProperty("AssociatedAsset").GetString());
            // The expected values follow from the class tuples. 11 is 8+2+1; 82.727... is
            // (8*90+2*70+1*50)/11 = 910/11; and 3.4545... is (8*25+2*50+1*80)/110 = 380/110. So
            // all three classes count in the samples.
            Assert.Equal(new[] { "11", "82.72727272727273", "3.4545454545454546" }, measurement.GetProperty("Samples").EnumerateArray().Select(s => s.GetProperty("Value").GetString()));
            Assert.All(measurement.GetProperty("Samples").EnumerateArray(), s => Assert.Equal(70, s.GetProperty("Accuracy").GetInt32()));
            Assert.Equal(new[] { "class-car", "class-truck" }, measurement.GetProperty("Classifications").EnumerateArray().Select(c => c.GetProperty("UId").GetString()));
        }

        /// <summary>
        /// A clock of 12:34:56.789 with 300 seconds gives the slot 12:25 to 12:30, ending at the
        /// last 5-minute boundary. A clock exactly on 12:30 with 60 ends its slot at 12:30 itself.
        /// </summary>
        [Theory]
        [InlineData("2026-12-13T12:34:56.789", 300, "2026-12-13T12:25:00", "2026-12-13T12:30:00")]
        [InlineData("2026-12-13T12:30:00", 60, "2026-12-13T12:29:00", "2026-12-13T12:30:00")]
        public void ASlotIsTheLastWholeIntervalBeforeTheClock(string clock, int interval, string begin, string end)
        {
            Assert.Equal(Tuple.Create(DateTime.Parse(begin), DateTime.Parse(end)), Utils.GetTimeSlot(DateTime.Parse(clock), interval));
        }

        [Fact]
        public void OnlyIntervalsThatFluxKnowsConvert()
        {
            Assert.Equal(FluxIntervalType.Minutes1, Utils.ConvertIntervalType(60));
            Assert.Equal(FluxIntervalType.Minutes15, Utils.ConvertIntervalType(900));
            // A second count that matches no Flux interval, such as 45, throws instead of
            // converting.
            Assert.Throws<ArgumentOutOfRangeException>(() => Utils.ConvertIntervalType(45));
        }

        [Fact]
        public void ARequestReadsBackAsTheReplyThatEchoesIt()
        {
            var begin = new DateTime(2026, 12, 13, 10, 5, 0, DateTimeKind.Utc);
            // Unit id 258 needs more than one byte, so the round trip shows the id is read back
            // whole and not cut to its low byte.
            var request = new FluxRequest(FluxRequestType.IntegratedDataHistory, FluxDeviceType.Detector, FluxIntervalType.Minutes5, begin, begin.AddMinutes(5), 258);

            // An empty reply is the request followed by the limited flag and a record count of 0.
            var reply = new FluxResponse(request.Bytes.Concat(new byte[3]).ToArray());

            Assert.Equal((FluxResponseType.IntegratedDataHistory, 258, FluxDeviceType.Detector, FluxIntervalType.Minutes5, 0),
                (reply.ResponseType, reply.DeviceId, reply.DeviceType, reply.IntervalType, reply.NumRecords));
            Assert.Equal((begin, begin.AddMinutes(5)), (reply.BeginTimestamp, reply.EndTimestamp));
        }
    }
}
