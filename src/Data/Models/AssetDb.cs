/*
 * Persisted asset row with no logic of its own, implementing IAssetDb and IPersistenceEntity; it
 * carries both an AssetKey and an Id, and stores the Flux device type as a plain int beside the
 * typed AssetType.
 */
using Braroro.Elvovia.TC.Libs.DataModels;
using Braroro.Elvovia.TC.Omnia.FluxAdapter.Abstractions.Data;
using System;

namespace Braroro.Elvovia.TC.Omnia.FluxAdapter.Data.Models
{
    public class AssetDb : IAssetDb, IPersistenceEntity
    {
        public int AssetKey { get; set; }

        public string Uid { get; set; }

        public int Id { get; set; }

        public string ExternalId { get; set; }

        public string Code { get; set; }

        public string SystemUid { get; set; }

        public string Description { get; set; }

        public DateTime Timestamp { get; set; }

        public bool IsDeleted { get; set; }

        public string AssociatedAsset { get; set; }

        public AssetType AssetType { get; set; }

        public int FluxDeviceType { get; set; }
    }
}
