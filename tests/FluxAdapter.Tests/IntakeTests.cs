using System.Linq;
using System.Text.Json;
using Xunit;

namespace Braroro.Elvovia.TC.Omnia.FluxAdapter.Tests
{
    /// <summary>
    /// The message intake of every task, seen through the vehicles that live traffic counts.
    /// </summary>
    public class IntakeTests
    {
        private static AdapterRun LiveTraffic(bool processMessages) => new AdapterRun(new[] { "TaskLiveTraffic" },
            $"--TaskLiveTraffic:ProcessMessages={processMessages}", "--TaskLiveTraffic:Timer:DueTime=1500", "--TaskLiveTraffic:Timer:Period=1000").Start();

        private static byte[] TwoVehicles() => FluxMessages.ZoneData(1, 1, 11, 9, (2, 50, 20));

        private static int VehiclesOfLane11(AdapterRun run) => run.Sent("flux.measures")
            .SelectMany(c => c.EnumerateArray())
            .Where(m => m.GetProperty("AssociatedAsset").GetString() == "lane-11")
            .Sum(m => int.Parse(m.GetProperty("Samples")[0].GetProperty("Value").GetString()));

        [Fact]
        public void WholeMessagesAreCutFromTheStreamWhateverTheReads()
        {
            using var run = LiveTraffic(true);
            var split = TwoVehicles();
            var badType = FluxMessages.ZoneData(99, 1, 11, 9, (50, 50, 20));

            run.Send(split[..7], split[7..30], split[30..]);
            run.Send(TwoVehicles().Concat(TwoVehicles()).ToArray());
            run.Send(badType.Concat(TwoVehicles()).ToArray());

            AdapterRun.WaitFor(() => VehiclesOfLane11(run) >= 8, "the vehicles of four messages");
            System.Threading.Thread.Sleep(1200);
            Assert.Equal(8, VehiclesOfLane11(run));
        }

        [Fact]
        public void NothingIsHandedOnWhileProcessMessagesIsOff()
        {
            using var run = LiveTraffic(false);

            run.Send(TwoVehicles());

            System.Threading.Thread.Sleep(2500);
            Assert.Empty(run.Sent("flux.measures"));
        }
    }
}
