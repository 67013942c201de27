/*
 * Builds FluxAdapterDbContext instances through EF Core's IDbContextFactory, each from the one
 * options object supplied at construction.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Design;
using Braroro.Elvovia.TC.Omnia.FluxAdapter.Data;
using System;


public class FluxAdapterDbContextFactory : IDbContextFactory<FluxAdapterDbContext>
    {
        private readonly DbContextOptions<FluxAdapterDbContext> _options;

        public FluxAdapterDbContextFactory(DbContextOptions<FluxAdapterDbContext> options)
        {
            _options = options ?? throw new ArgumentNullException(nameof(options));
        }

        public FluxAdapterDbContext CreateDbContext()
        {
            // Each call returns a new, untracked context that shares those options, so the caller
            // owns it and must dispose it.
            return new FluxAdapterDbContext(_options);
        }
    }
