namespace Braroro.Elvovia.TC.Omnia.FluxAdapter.Abstractions.Data
{
    using System.Collections.Generic;
    using System.Linq;
    using System.Threading.Tasks;

    /// <summary>
    /// Interface of classes that expose CRUD operation over a represented db entity
    /// </summary>
    /// <typeparam name="TEntity">Represented db entity</typeparam>
    public interface IRepository<TEntity> where TEntity : class, IPersistenceEntity
    {
        /// <summary>
        /// Creates an entity defined by <paramref name="entity"/> parameter into the db
        /// </summary>
        /// <param name="entity">Entity to create into the db</param>
        /// <returns></returns>
        Task Create(TEntity entity);

        /// <summary>
        /// Creates an collection of entities defined by <paramref name="entities"/> parameter into the db
        /// </summary>
        /// <param name="entities">Entities to create into the db</param>
        /// <returns></returns>
        Task Create(IEnumerable<TEntity> entities);

        /// <summary>
        /// Deletes an entity defined by <paramref name="entity"/> parameter into the db
        /// </summary>
        /// <param name="entity">Entity to delete from the db</param>
        /// <returns></returns>
        Task Delete(TEntity entity);

        /// <summary>
        /// Deletes a collection of entities defined by <paramref name="entities"/> parameter into the db
        /// </summary>
        /// <param name="entities">Entities to delete from the db</param>
        /// <returns></returns>
        Task Delete(IEnumerable<TEntity> entities);

        /// <summary>
        /// Removes every entity this repository manages, unlike Delete, which removes only the
        /// entities passed in.
        /// </summary>
        Task Clear();

        /// <summary>
        ///  Updated the values of an entity defined by <paramref name="entity"/> parameter into the db
        /// </summary>
        /// <param name="entity">Entity to update into the db</param>
        /// <remarks>The update command will use the entities primary key to identify the entry to update</remarks>
        /// <returns></returns>
        Task Update(TEntity entity);

        /// <summary>
        /// Gets all entities managed by the current repository instance
        /// </summary>
        /// <returns>Entities collection managed by the current repository instance</returns>
        IQueryable<TEntity> GetAll();
    }
}
