using System.Collections.Generic;
using System.Linq;
using System.Text.Json;
using Xunit;

namespace Braroro.Elvovia.TC.Omnia.FluxAdapter.Tests
{
    public class LiveTrafficTests
    {
        /// <summary>
        /// Starts only the live traffic task, with both timer settings at 2000, so measures are
        /// published while the test waits.
        /// </summary>
        private static AdapterRun LiveTraffic() => new AdapterRun(new[] { "TaskLiveTraffic" },
            "--TaskLiveTraffic:Timer:DueTime=2000", "--TaskLiveTraffic:Timer:Period=2000").Start();

        /// <summary>
        /// Takes the first non-empty batch. ToDictionary throws if a lane appears twice, so this
        /// also checks there is one entry per lane.
        /// </summary>
        private static Dictionary<string, JsonElement> MeasuresByLane(AdapterRun run) =>
            run.WaitForSent("flux.measures", s => s.Count > 0).First().EnumerateArray().ToDictionary(m => m.GetProperty("AssociatedAsset").GetString());

        /// <summary>
        /// Values are compared as strings, so the exact double formatting is part of what is
        /// checked.
        /// </summary>
        private static string[] Values(JsonElement samples) => samples.EnumerateArray().Select(s => s.GetProperty("Value").GetString()).ToArray();

        [Fact]
        public void LiveZoneDataIsPublishedPerLane()
        {
            using var run = LiveTraffic();

            run.Send(FluxMessages.ZoneData(1, 1, 11, 9, (10, 80, 20), (2, 60, 40)));

            var lane = Assert.Single(MeasuresByLane(run)).Value;
            Assert.Equal("lane-11", lane.GetProperty("AssociatedAsset").GetString());
            // Counts add up and the other values are count-weighted: 10 + 2 = 12, (10·80 + 2·60) /
            // 12 = 76.67, and (10·20 + 2·40) / 12 / 10 = 2.33.
            Assert.Equal(new[] { "12", "76.66666666666667", "2.3333333333333335" }, Values(lane.GetProperty("Samples")));
            Assert.Equal(60, lane.GetProperty("Samples")[0].GetProperty("Period").GetInt32());
        }

        [Fact]
        public void MessagesOfAZoneAggregateByClassAndUnknownLanesAreLeftOut()
        {
            using var run = LiveTraffic();

            run.Send(new[]
            {
                FluxMessages.ZoneData(1, 1, 11, 9, (10, 80, 20), (2, 60, 40)),
                FluxMessages.ZoneData(42, 1, 11, 7, (4, 100, 30)),
                FluxMessages.ZoneData(1, 1, 12, 10, (0, 0, 0)),
                FluxMessages.ZoneData(1, 1, 99, 9, (5, 50, 15))
            }.SelectMany(m => m).ToArray());

            var lanes = MeasuresByLane(run);
            // Lane 99 has no entry. The message whose first argument is 42 still joins lane-11.
            Assert.Equal(new[] { "lane-11", "lane-12" }, lanes.Keys.OrderBy(k => k));
            // The extra 4 vehicles give 16, 1320 / 16 = 82.5 and 400 / 16 / 10 = 2.5.
            Assert.Equal(new[] { "16", "82.5", "2.5" }, Values(lanes["lane-11"].GetProperty("Samples")));
            Assert.Equal(80, lanes["lane-11"].GetProperty("Samples")[0].GetProperty("Accuracy").GetInt32());
            var classes = lanes["lane-11"].GetProperty("Classifications").EnumerateArray().ToList();
            // Per class the third value is not divided by ten: the first classes of both messages
            // give 14, 1200 / 14 and 320 / 14.
            Assert.Equal(new[] { "14", "85.71428571428571", "22.857142857142858" }, Values(classes[0].GetProperty("Samples")));
            Assert.Equal(new[] { "2", "60", "40" }, Values(classes[1].GetProperty("Samples")));
            // A lane with a zero count reports zeros rather than a division-by-zero result.
            Assert.Equal(new[] { "0", "0", "0" }, Values(lanes["lane-12"].GetProperty("Samples")));
        }
    }
}
