/*
 * Read-only settings for an alarm task: an on/off switch, a timer schedule and the name of the
 * alarm queue.
 */
namespace Braroro.Elvovia.TC.Omnia.FluxAdapter.Config
{
    using Braroro.Elvovia.TC.Libs.Abstractions.Util;

    public interface IAlarmTaskConfig
    {
        bool Enabled { get; }
        TimerOptions Timer { get; }
        public string AlarmQueue { get; }
    }
}
