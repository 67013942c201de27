using Braroro.Elvovia.TC.Omnia.FluxAdapter.WorkerCache;
using Braroro.Elvovia.TC.Omnia.OmniaServerGateway.Events.DataModel;
using static Braroro.Elvovia.TC.Omnia.FluxAdapter.Tests.MediaEventsTests;
using System.Threading.Tasks;
using Xunit;

namespace Braroro.Elvovia.TC.Omnia.FluxAdapter.Tests
{
    /// <summary>
    /// Events that Flux reports ended close the open platform event that TaskMedia made.
    /// </summary>
    public class EventsManagementTests
    {
        private static AdapterRun TwoOpenEvents()
        {
            var run = Media(0, "TaskEventsManagement");
            run.Send(
                FluxMessages.MediaReady(2, 300, 4, true, Image("PWI_02_300.jpg")),
                FluxMessages.MediaReady(2, 301, 24, true, Image("PWI_02_301.jpg")));
            WaitForEvent(run, "102300");
            WaitForEvent(run, "102301");
            return run;
        }

        private static async Task TerminateRequested(AdapterRun run)
        {
            var terminator = run.Get<IEventTerminator>();
            AdapterRun.WaitFor(() => terminator.HasPendingTerminations, "a termination request");
            await terminator.TerminatePendingEventsAsync();
        }

        [Fact]
        public async Task AnEndedEventClosesItsOpenServerEvent()
        {
            using var run = TwoOpenEvents();

            run.Send(FluxMessages.DetectorEvent(2, 300, 4, false));
            await TerminateRequested(run);

            Assert.Equal("T", StatusOf(WaitForEvent(run, "102300")));
            Assert.Equal("A", StatusOf(WaitForEvent(run, "102301")));
        }

        [Fact]
        public void AnEndedEventClosesItsServerEventWhileAnotherTerminationWaits()
        {
            using var run = TwoOpenEvents();
            var terminator = run.Get<IEventTerminator>();
            terminator.RequestTermination(new EventTerminateOrCloseRequest(string.Empty, "another-event"));

            run.Send(FluxMessages.DetectorEvent(2, 300, 4, false));

            AdapterRun.WaitFor(() =>
            {
                terminator.TerminatePendingEventsAsync().GetAwaiter().GetResult();
                return StatusOf(WaitForEvent(run, "102300")) == "T";
            }, "event 102300 terminated");
            Assert.Equal("A", StatusOf(WaitForEvent(run, "102301")));
        }

        [Theory]
        [InlineData(2, 999, false)]  // no open event
        [InlineData(9, 300, false)]  // unknown device
        [InlineData(2, 300, true)]   // still active
        public async Task NoticesThatCloseNothing(int deviceId, uint eventId, bool active)
        {
            using var run = TwoOpenEvents();

            run.Send(FluxMessages.DetectorEvent(deviceId, eventId, 4, active), FluxMessages.MediaReady(2, 301, 24, false, ""));
            await TerminateRequested(run);

            Assert.Equal("A", StatusOf(WaitForEvent(run, "102300")));
            Assert.Equal("T", StatusOf(WaitForEvent(run, "102301")));
        }
    }
}
