/*
 * Alarm store with single and bulk setting, a listing of current alarms, and clearing. Flush takes
 * the name of the outgoing queue as an argument.
 */
namespace Braroro.Elvovia.TC.Omnia.FluxAdapter.WorkerCache
{
    using Braroro.Elvovia.TC.Libs.DataModels;
    using System.Collections.Generic;

    public interface IAlarmCache
    {
        void SetAlarm(Alarm alarm);
        void SetAlarms(IEnumerable<Alarm> alarms);
        IEnumerable<Alarm> GetAllCurrentAlarms();
        void Clear();
        void Flush(string alarmsOutgoingQueue);
    }
}
