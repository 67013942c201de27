/*
 * Checks the diagnostic task end to end: detector events written on AdapterRun's loopback
 * connection come back as asset statuses on flux.status and as alarm snapshots on flux.alarm. The
 * task's timer fires on a short fixed period, so each test waits on the broker's files before
 * asserting. One test drives AlarmCache alone, with a client whose first send fails.
 */
using Braroro.Elvovia.TC.Libs.DataModels;
using Braroro.Elvovia.TC.Omnia.AlarmManagerClient;
using Braroro.Elvovia.TC.Omnia.FluxAdapter.WorkerCache;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json;
using Xunit;

namespace Braroro.Elvovia.TC.Omnia.FluxAdapter.Tests
{
    public class DiagnosticTests
    {
        private const string Status = "flux.status";
        private const string Alarm = "flux.alarm";

        private static AdapterRun Diagnostics(params string[] settings) => new AdapterRun(new[] { "TaskDiagnostic" },
            settings.Concat(new[] { "--TaskDiagnostic:Timer:DueTime=500", "--TaskDiagnostic:Timer:Period=500" }).ToArray()).Start();

        /// <summary>
        /// ToDictionary throws on a duplicate key, so an asset reported in two published
        /// collections makes this helper fail.
        /// </summary>
        private static Dictionary<string, int> StatusByAsset(AdapterRun run) => run.WaitForSent(Status, s => s.Count > 0)
            .SelectMany(c => c.EnumerateArray()).ToDictionary(s => s.GetProperty("AssociatedAsset").GetString(), s => s.GetProperty("Status").GetInt32());

        /// <summary>
        /// The codes are sorted so the assertions can compare them as fixed arrays whatever order
        /// the alarms came in.
        /// </summary>
        private static string[] Codes(JsonElement snapshot) =>
            snapshot.GetProperty("Alarms").EnumerateArray().Select(a => a.GetProperty("Code").GetString()).OrderBy(c => c).ToArray();

        [Fact]
        public void MessagesOfAKnownUnitBecomeStatusesAndAlarms()
        {
            using var run = Diagnostics();

            // Unit 9 must yield nothing, so only du-1 and vbid-1 appear. The hour-off clock and
            // the active event type 8 are the two messages that should raise DEVICE_TIME and
            // DIAGNOSTIC.
            run.Send(
                FluxMessages.DetectorEvent(1, 1, 4, false),
                FluxMessages.DetectorEvent(1, 2, 4, false, DateTime.UtcNow.AddHours(-1)),
                FluxMessages.DetectorEvent(1, 3, 8, true),
                FluxMessages.DetectorEvent(9, 4, 4, false));

            var statuses = run.WaitForSent(Status, s => s.Count > 0).SelectMany(c => c.EnumerateArray()).ToList();
            Assert.Equal(new[] { "du-1", "vbid-1" }, statuses.Select(s => s.GetProperty("AssociatedAsset").GetString()).Distinct().OrderBy(a => a));
            Assert.All(statuses, s => Assert.Equal(1, s.GetProperty("Status").GetInt32()));

            var snapshots = run.WaitForSent(Alarm, s => s.Any(a => Codes(a).Length == 2));
            Assert.All(snapshots, s => Assert.Equal("du-1", s.GetProperty("AssetUid").GetString()));
            // Among the snapshots sent, one with no alarm and one with both codes are both
            // expected.
            Assert.Contains(snapshots, s => Codes(s).Length == 0);
            Assert.Contains(snapshots, s => Codes(s).SequenceEqual(new[] { "DEVICE_TIME", "DIAGNOSTIC" }));
        }

        [Fact]
        public void AnActiveCommunicationErrorPutsTheUnitAndItsDetectorsDown()
        {
            using var run = Diagnostics();

            // Event type 3 sent as active should put status 2 on the unit and on its detector
            // td-1.
            run.Send(FluxMessages.DetectorEvent(1, 5, 3, true));

            var statuses = StatusByAsset(run);
            Assert.Equal(2, statuses["du-1"]);
            Assert.Equal(2, statuses["td-1"]);
        }

        [Fact]
        public void ACameraIsLookedUpByTheWholeZoneId()
        {
            using var run = Diagnostics("--TaskDiagnostic:EnableCameraAssets=true");

            // With zone id 0x0101 (257) and camera assets enabled, only du-1 is expected, and
            // cam-11 must not appear.
            run.Send(FluxMessages.DetectorEvent(1, 6, 4, false, zoneId: 0x0101));

            var statuses = StatusByAsset(run);
            Assert.Contains("du-1", statuses.Keys);
            Assert.DoesNotContain("cam-11", statuses.Keys);
        }

        [Fact]
        public void AClockBackInToleranceClosesTheDeviceTimeAlarm()
        {
            using var run = Diagnostics();

            run.Send(FluxMessages.DetectorEvent(1, 1, 4, false, DateTime.UtcNow.AddHours(-1)));
            run.WaitForSent(Alarm, s => s.Any(a => Codes(a).SequenceEqual(new[] { "DEVICE_TIME" })));
            // The first event opens DEVICE_TIME. The latest snapshot holding DIAGNOSTIC must then
            // show DEVICE_TIME with an EndTime set.
            run.Send(FluxMessages.DetectorEvent(1, 3, 8, true));

            var snapshot = run.WaitForSent(Alarm, s => s.Any(a => Codes(a).Contains("DIAGNOSTIC"))).Last();
            var deviceTime = snapshot.GetProperty("Alarms").EnumerateArray().Single(a => a.GetProperty("Code").GetString() == "DEVICE_TIME");
            Assert.NotEqual(JsonValueKind.Null, deviceTime.GetProperty("EndTime").ValueKind);
        }

        [Fact]
        public void AlarmsOfAFailedFlushAreSentByTheNextOne()
        {
            // AlarmCache runs without the host here. The first Flush meets the client's exception,
            // which Flush is expected to absorb, and the second Flush must send a-1 exactly once.
            var client = new FailingOnceClient();
            var cache = new AlarmCache(client);

            cache.SetAlarm(new Alarm { Uid = "a-1", AssociatedAsset = "du-1", Code = "DIAGNOSTIC" });
            cache.Flush(Alarm);
            cache.Flush(Alarm);

            Assert.Equal(new[] { "a-1" }, client.Sent.SelectMany(s => s.Alarms).Select(a => a.Uid));
        }

        [Theory]
        [InlineData(-50, 4, true)]   // less than a minute off, no alarm event
        [InlineData(0, 0, true)]     // NoVideo: an alarm event of no managed asset type
        [InlineData(0, 8, false)]    // BadVideo no longer active
        public void AResponseWithNeitherAlarmSendsAnEmptySnapshot(int secondsOff, int eventType, bool active)
        {
            using var run = Diagnostics();

            run.Send(FluxMessages.DetectorEvent(1, 7, eventType, active, DateTime.UtcNow.AddSeconds(secondsOff)));

            var snapshot = Assert.Single(run.WaitForSent(Alarm, s => s.Count > 0));
            Assert.Empty(Codes(snapshot));
            // After the statuses arrive, the pause gives a second alarm snapshot time to appear,
            // and the test checks that none did.
            run.WaitForSent(Status, s => s.Count > 0);
            System.Threading.Thread.Sleep(300);
            Assert.Single(run.Sent(Alarm));
        }

        /// <summary>
        /// This client fails its first SendSnapshots call and records every later snapshot in Sent.
        /// </summary>
        private sealed class FailingOnceClient : IAlarmManagerClient
        {
            private bool failed;

            public List<AssetAlarms> Sent { get; } = new List<AssetAlarms>();

            public void SendSnapshots(AssetAlarms snapshot, string queue)
            {
                if (!failed)
                {
                    failed = true;
                    throw new InvalidOperationException("queue unreachable");
                }

                Sent.Add(snapshot);
            }

            public IEnumerable<Alarm> GetAlarmsToCloseCurrentOpenedAlarms(string assetUid, DateTime? endTime, bool setEndTime = true) =>
                throw new NotSupportedException();
        }
    }
}
