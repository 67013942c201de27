using Braroro.Elvovia.TC.Omnia.FluxAdapter.Abstractions.Data;
using Microsoft.EntityFrameworkCore;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace Braroro.Elvovia.TC.Omnia.FluxAdapter.Data
{
    /// <summary>
    /// CRUD operations over one entity set of the adapter's database. Every write is saved before
    /// the call returns and nothing stays tracked, so callers may use it without awaiting and
    /// always read what is stored.
    /// </summary>
    /// <typeparam name="TEntity">Represented db entity</typeparam>
    public class Repository<TEntity> : IRepository<TEntity> where TEntity : class, IPersistenceEntity
    {
        private readonly FluxAdapterDbContext context;

        public Repository(FluxAdapterDbContext context)
        {
            this.context = context ?? throw new ArgumentNullException(nameof(context));
        }

        public Task Create(TEntity entity) => Save(set => set.Add(entity));

        public Task Create(IEnumerable<TEntity> entities) => Save(set => set.AddRange(entities));

        public Task Delete(TEntity entity) => Save(set => set.Remove(entity));

        public Task Delete(IEnumerable<TEntity> entities) => Save(set => set.RemoveRange(entities));

        public Task Clear() => Save(set => set.RemoveRange(set.AsNoTracking()));

        public Task Update(TEntity entity) => Save(set => set.Update(entity));

        public IQueryable<TEntity> GetAll() => context.Set<TEntity>().AsNoTracking();

        private Task Save(Action<DbSet<TEntity>> change)
        {
            try
            {
                change(context.Set<TEntity>());
                context.SaveChanges();
            }
            finally
            {
                context.ChangeTracker.Clear();
            }

            return Task.CompletedTask;
        }
    }
}
