/*
 * Persisted request row holding a detection unit id, a start and end time, an aggregation interval
 * and an integer Replied value, with no logic.
 */
using Braroro.Elvovia.TC.Omnia.FluxAdapter.Abstractions.Data;
using System;

namespace Braroro.Elvovia.TC.Omnia.FluxAdapter.Data.Models
{
    public class EventRequestDb : IEventRequestDb, IPersistenceEntity
    {
        public int Id { get; set; }

        public int DetectionUnitId { get; set; }

        public DateTime StartTimestamp { get; set; }

        public DateTime EndTimestamp { get; set; }

        public int IntervalAggregateData { get; set; }

        public int Replied { get; set; }
    }
}
