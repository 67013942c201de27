namespace Braroro.Elvovia.TC.Omnia.FluxAdapter.Abstractions.Data
{
    /// <summary>
    /// Marks a class as an entity stored in the adapter's database.
    /// </summary>
    public interface IPersistenceEntity
    {
    }
}
