/*
 * Repository exposed as IEventDbRepository but typed on EventRequestDb; all behaviour comes from
 * the Repository base and its context.
 */
using Braroro.Elvovia.TC.Omnia.FluxAdapter.Abstractions.Data;
using Braroro.Elvovia.TC.Omnia.FluxAdapter.Data.Models;


namespace Braroro.Elvovia.TC.Omnia.FluxAdapter.Data
{
    public class EventDbRepository : Repository<EventRequestDb>, IEventDbRepository
    {
        public EventDbRepository(FluxAdapterDbContext context) : base(context)
        {
        }
    }
}
