namespace Braroro.Elvovia.TC.Omnia.FluxAdapter.Abstractions.Data
{
    using Braroro.Elvovia.TC.Omnia.FluxAdapter.Data.Models;

    /// <summary>
    /// Repository of the stored asset statuses.
    /// </summary>
    public interface IStatusDbRepository : IRepository<StatusDb>
    {
    }
}
