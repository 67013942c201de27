namespace Braroro.Elvovia.TC.Omnia.FluxAdapter.Abstractions.Data
{
    using Braroro.Elvovia.TC.Omnia.FluxAdapter.Data.Models;

    /// <summary>
    /// Repository of the stored event requests.
    /// </summary>
    public interface IEventDbRepository : IRepository<EventRequestDb>
    {
    }
}
