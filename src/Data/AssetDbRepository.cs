/*
 * Repository for AssetDb rows: all behaviour comes from the Repository<AssetDb> base, given the
 * shared FluxAdapterDbContext.
 */
using Braroro.Elvovia.TC.Omnia.FluxAdapter.Abstractions.Data;
using Braroro.Elvovia.TC.Omnia.FluxAdapter.Data.Models;

namespace Braroro.Elvovia.TC.Omnia.FluxAdapter.Data
{
    public class AssetDbRepository : Repository<AssetDb>, IAssetDbRepository
    {
        public AssetDbRepository(FluxAdapterDbContext context) : base(context)
        {
        }
    }
}
