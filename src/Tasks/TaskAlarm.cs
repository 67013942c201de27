/*
 * When enabled by configuration, this hosted service starts a timer in the base class and does
 * nothing else on startup. On each timer tick it flushes the alarm cache into the configured alarm
 * queue and then logs. ExecuteAsync finishes at once, so all work happens in the timer callbacks.
 */
using Braroro.Elvovia.TC.Libs.Abstractions.Logging;
using Braroro.Elvovia.TC.Libs.Abstractions.ServiceHosting;
using Braroro.Elvovia.TC.Omnia.FluxAdapter.Config;
using Braroro.Elvovia.TC.Omnia.FluxAdapter.WorkerCache;
using System;
using System.Threading;
using System.Threading.Tasks;

namespace Braroro.Elvovia.TC.Omnia.FluxAdapter.Tasks
{
    public class TaskAlarm : HostedServiceBase
    {
        private readonly IAlarmTaskConfig config;
        private readonly IAlarmCache alarmCache;

        public TaskAlarm(IAlarmTaskConfig config, IAlarmCache alarmCache)
        {
            this.config = config ?? throw new ArgumentNullException(nameof(config));
            this.alarmCache = alarmCache ?? throw new ArgumentNullException(nameof(alarmCache));
        }

        protected override Task ExecuteAsync(CancellationToken cancellationToken)
        {
            // A disabled task returns before StartTimer is called, so this class starts no timer
            // and never flushes the cache.
            if (!config.Enabled) {
                return Task.CompletedTask;
            }

            base.StartTimer(config.Timer);
            return Task.CompletedTask; // exit immediately
        }

        protected override void OnTimerElapsed(object state)
        {
            // The queue to flush into comes from configuration, read again on every tick.
            alarmCache.Flush(config.AlarmQueue);

            // Log evidence of work being done for diagnostic purposes,
            Logger.Info("Work done."); 
        }
    }
}
