/*
 * Adds no members of its own; data access for status records comes from the generic base.
 */
using Braroro.Elvovia.TC.Omnia.FluxAdapter.Abstractions.Data;
using Braroro.Elvovia.TC.Omnia.FluxAdapter.Data.Models;

namespace Braroro.Elvovia.TC.Omnia.FluxAdapter.Data {
    public class StatusDbRepository : Repository<StatusDb>, IStatusDbRepository {
        /// <summary>
        /// Passes the context straight to the base constructor.
        /// </summary>
        public StatusDbRepository(FluxAdapterDbContext context) : base(context) { }
    }
}
