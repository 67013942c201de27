/*
 * Read-only request record for one detection unit over a start-to-end time window, with an
 * interval and a Replied value kept as an int.
 */
namespace Braroro.Elvovia.TC.Omnia.FluxAdapter.Data.Models
{
    using System;

    public interface IEventRequestDb
    {
        int Id { get; }
        int DetectionUnitId { get; }
        DateTime StartTimestamp { get; }
        DateTime EndTimestamp { get; }
        int IntervalAggregateData { get; }
        int Replied { get; }
    }
}
