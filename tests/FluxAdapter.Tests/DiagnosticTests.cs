using System;
using System.Linq;
using System.Text.Json;
using Xunit;

namespace Braroro.Elvovia.TC.Omnia.FluxAdapter.Tests
{
    public class DiagnosticTests
    {
        private const string Status = "flux.status";
        private const string Alarm = "flux.alarm";

        private static AdapterRun Diagnostics() => new AdapterRun(new[] { "TaskDiagnostic" },
            "--TaskDiagnostic:Timer:DueTime=500", "--TaskDiagnostic:Timer:Period=500").Start();

        private static string[] Codes(JsonElement snapshot) =>
            snapshot.GetProperty("Alarms").EnumerateArray().Select(a => a.GetProperty("Code").GetString()).OrderBy(c => c).ToArray();

        [Fact]
        public void MessagesOfAKnownUnitBecomeStatusesAndAlarms()
        {
            using var run = Diagnostics();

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
            Assert.Contains(snapshots, s => Codes(s).Length == 0);
            Assert.Contains(snapshots, s => Codes(s).SequenceEqual(new[] { "DEVICE_TIME", "DIAGNOSTIC" }));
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
            run.WaitForSent(Status, s => s.Count > 0);
            System.Threading.Thread.Sleep(300);
            Assert.Single(run.Sent(Alarm));
        }
    }
}
