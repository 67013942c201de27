/*
 * Settable implementation of the status contract, also marked as a persistence entity so data
 * access code can create and update it.
 */
using Braroro.Elvovia.TC.Omnia.FluxAdapter.Abstractions.Data;
using System;

namespace Braroro.Elvovia.TC.Omnia.FluxAdapter.Data.Models {
    public class StatusDb : IStatusDb, IPersistenceEntity {
        public string AssociatedAsset { get; set; }

        public int Status { get; set; }

        public DateTime LastUpdate { get; set; }

        public string Type { get; set; }
    }
}
