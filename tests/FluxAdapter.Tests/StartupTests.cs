using Braroro.Elvovia.TC.Libs.MicroserviceChassis;
using Braroro.Elvovia.TC.Omnia.FluxAdapter.Data;
using Braroro.Elvovia.TC.Omnia.FluxAdapter.Tasks;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;
using System;
using System.Linq;
using Xunit;

namespace Braroro.Elvovia.TC.Omnia.FluxAdapter.Tests
{
    public class StartupTests
    {
        [Fact]
        public void TheHostResolvesEveryRegisteredTaskAndMakesTheSchema()
        {
            using var host = ServiceProgram.CreateHost(DependencyFactory.Instance, Array.Empty<string>());

            var tasks = host.Services.GetServices<IHostedService>().Select(s => s.GetType()).ToList();

            // The order is the registration order; adding or moving a task changes it.
            Assert.Equal(new[] { typeof(TaskDiagnostic), typeof(TaskMedia), typeof(TaskArchive), typeof(TaskLiveTraffic), typeof(TaskRecover), typeof(TaskEventsManagement) }, tasks);
            using var db = host.Services.GetRequiredService<IDbContextFactory<FluxAdapterDbContext>>().CreateDbContext();
            // EF Core maps a scalar query by a column named Value, hence the alias.
            var tables = db.Database.SqlQueryRaw<string>("SELECT name AS Value FROM sqlite_master WHERE type = 'table'").ToList();
            // Superset allows tables beyond those listed.
            Assert.Superset(new[] { "Alarms", "Assets", "EventRequests", "RequestHistoryData", "Statuses" }.ToHashSet(), tables.ToHashSet());
        }
    }
}
