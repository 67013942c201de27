using Braroro.Elvovia.TC.Libs.Abstractions.Config;
using Braroro.Elvovia.TC.Libs.Abstractions.Util;

namespace Braroro.Elvovia.TC.Omnia.FluxAdapter.Config
{
    /// <summary>
    /// Properties are bound from the "AlarmTask" configuration section, so renaming a property
    /// changes the configuration key it reads.
    /// </summary>
    [ConfigSection("AlarmTask")]
    public class AlarmTaskConfig : IAlarmTaskConfig
    {
        /// <summary>
        /// Gets or sets whether Alarm state task is enabled <c>(yes/no)</c>.
        /// </summary>
        public bool Enabled { get; set; }

        /// <summary>
        /// Gets or sets control timer options <c>(timer)</c>.
        /// </summary>
        public TimerOptions Timer { get; set; }

        /// <summary>
        /// Name of the message queue that receives new alarm states.
        /// </summary>
        public string AlarmQueue { get; set; }

    }
}
