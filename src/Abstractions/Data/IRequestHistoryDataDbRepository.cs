namespace Braroro.Elvovia.TC.Omnia.FluxAdapter.Abstractions.Data
{
    using Braroro.Elvovia.TC.Omnia.FluxAdapter.Data.Models;

    /// <summary>
    /// Repository of the stored history data requests.
    /// </summary>
    public interface IRequestHistoryDataDbRepository : IRepository<RequestHistoryDataDb>
    {
    }
}
