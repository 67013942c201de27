/*
 * Read-only contract for a status record: asset key, integer status, last-update time and type.
 */
using System;

namespace Braroro.Elvovia.TC.Omnia.FluxAdapter.Data.Models {
    public interface IStatusDb {
        string AssociatedAsset { get; }
        
        int Status { get; }
        
        DateTime LastUpdate { get; }
        
        string Type { get; }
    }
}
