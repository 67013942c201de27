/*
 * Has the same members as IEventRequestDb but is a separate type, so neither can be passed where
 * the other is expected.
 */
namespace Braroro.Elvovia.TC.Omnia.FluxAdapter.Data.Models
{
    using System;

    public interface IRequestHistoryDataDb
    {
        int Id { get; }
        int DetectionUnitId { get; }
        DateTime StartTimestamp { get; }
        DateTime EndTimestamp { get; }
        int IntervalAggregateData { get; }
        int Replied { get; }
    }
}
