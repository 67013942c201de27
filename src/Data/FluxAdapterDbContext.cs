using Braroro.Elvovia.TC.Omnia.FluxAdapter.Data.Models;
using Microsoft.EntityFrameworkCore;

namespace Braroro.Elvovia.TC.Omnia.FluxAdapter.Data
{
    /// <summary>
    /// The adapter's local SQLite database: assets, alarms, statuses and the event and history
    /// data requests sent to Flux.
    /// </summary>
    public class FluxAdapterDbContext : DbContext
    {
        public FluxAdapterDbContext(DbContextOptions<FluxAdapterDbContext> options) : base(options)
        {
        }

        public DbSet<AssetDb> Assets { get; set; }

        public DbSet<AlarmDb> Alarms { get; set; }

        public DbSet<StatusDb> Statuses { get; set; }

        public DbSet<EventRequestDb> EventRequests { get; set; }

        public DbSet<RequestHistoryDataDb> RequestHistoryData { get; set; }

        protected override void OnModelCreating(ModelBuilder modelBuilder)
        {
            // A status row is the last status of one asset.
            modelBuilder.Entity<StatusDb>().HasKey(s => s.AssociatedAsset);
        }
    }
}
