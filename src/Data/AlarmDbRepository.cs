/*
 * Repository for AlarmDb rows: all behaviour comes from the Repository<AlarmDb> base, given the
 * shared FluxAdapterDbContext.
 */
using Braroro.Elvovia.TC.Omnia.FluxAdapter.Abstractions.Data;
using Braroro.Elvovia.TC.Omnia.FluxAdapter.Data.Models;

namespace Braroro.Elvovia.TC.Omnia.FluxAdapter.Data
{
    public class AlarmDbRepository : Repository<AlarmDb>, IAlarmDbRepository
    {
        public AlarmDbRepository(FluxAdapterDbContext context) : base(context)
        {
        }
    }
}
