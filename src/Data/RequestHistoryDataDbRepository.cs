/*
 * Repository for RequestHistoryDataDb rows: all behaviour comes from the
 * Repository<RequestHistoryDataDb> base, given the shared FluxAdapterDbContext.
 */
using Braroro.Elvovia.TC.Omnia.FluxAdapter.Data.Models;

namespace Braroro.Elvovia.TC.Omnia.FluxAdapter.Data
{
    using Abstractions.Data;

    public class RequestHistoryDataDbRepository : Repository<RequestHistoryDataDb>, IRequestHistoryDataDbRepository
    {
        public RequestHistoryDataDbRepository(FluxAdapterDbContext context) : base(context)
        {
        }
    }
}
