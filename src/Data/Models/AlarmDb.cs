/*
 * Persisted alarm row, a flat set of settable properties implementing IAlarmDb and
 * IPersistenceEntity with no logic; EndTime is nullable, unlike StartTime.
 */
using Braroro.Elvovia.TC.Omnia.FluxAdapter.Abstractions.Data;
using System;

namespace Braroro.Elvovia.TC.Omnia.FluxAdapter.Data.Models
{
    public class AlarmDb : IAlarmDb, IPersistenceEntity
    {
        public int Id { get; set; }

        public string AssociatedAsset { get; set; }

        public string Uid { get; set; }

        public string ExternalId { get; set; }

        public string Code { get; set; }

        public string Description { get; set; }

        public DateTime StartTime { get; set; }

        public DateTime? EndTime { get; set; }

        public bool IsAcknowledged { get; set; }

        public bool IsBlocked { get; set; }
    }
}
