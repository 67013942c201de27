/*
 * Read-only view of a stored asset: its key, identifiers, code, owning system, description,
 * timestamp, deleted flag, associated asset and type.
 */
namespace Braroro.Elvovia.TC.Omnia.FluxAdapter.Data.Models
{
    using Braroro.Elvovia.TC.Libs.DataModels;
    using System;

    public interface IAssetDb
    {
        int AssetKey { get; }

        string Uid { get; }

        int Id { get; }

        string ExternalId { get; }

        string Code { get; }

        string SystemUid { get; }

        string Description { get; }

        DateTime Timestamp { get; }

        bool IsDeleted { get; }

        string AssociatedAsset { get; }

        AssetType AssetType { get; }
        /// <summary>
        /// This is a plain int, not either FluxDeviceType enum, so the caller must cast it. For
        /// example, Detector is 4 in the Data enum but 1 in Data.Flux.
        /// </summary>
        int FluxDeviceType { get; }
    }
}
