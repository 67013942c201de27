/*
 * Read-only view of a stored alarm: its identifiers, an associated asset, code and description, a
 * start time with an optional end time, and acknowledged and blocked flags.
 */
namespace Braroro.Elvovia.TC.Omnia.FluxAdapter.Data.Models
{
    using System;

    public interface IAlarmDb
    {
        int Id { get; }

        string AssociatedAsset { get; }

        string? Uid { get; }

        string? ExternalId { get; }

        string Code { get; }

        string Description { get; }

        DateTime StartTime { get; }

        DateTime? EndTime { get; }

        bool IsAcknowledged { get; }

        bool IsBlocked { get; }
    }
}
