/*
 * Sets up the adapter's dependency container. It registers encryption and the alarm-manager
 * client, one config binding per task and Flux subsystem, a TCP client and a SQLite-backed EF Core
 * context. Repositories, caches and the six task services follow, and the events-synchronization
 * and KML spatial-reference extensions come last. The database file is opened, and created if
 * absent, during this setup, before any repository or task is resolved.
 */
using Microsoft.EntityFrameworkCore;
using Braroro.Elvovia.TC.Libs.Abstractions.Config;
using Braroro.Elvovia.TC.Libs.Abstractions.ServiceHosting;
using Braroro.Elvovia.TC.Libs.DataModels;
using Braroro.Elvovia.TC.Omnia.AlarmManagerClient;
using Braroro.Elvovia.TC.Omnia.FluxAdapter.Abstractions.Data;
using Braroro.Elvovia.TC.Omnia.FluxAdapter.Config;
using Braroro.Elvovia.TC.Omnia.FluxAdapter.Data;
using Braroro.Elvovia.TC.Libs.Abstractions.Rest;
using Braroro.Elvovia.TC.Omnia.FluxAdapter.Tasks;
using Braroro.Elvovia.TC.Omnia.EventsSynchronization;
using Braroro.Elvovia.Libs.DependencyInjection;
using Braroro.Elvovia.Libs.Encryption;
using Braroro.Elvovia.TC.Omnia.FluxAdapter.WorkerCache;
using Braroro.Elvovia.TC.Lib.SpatialReference.SharpKml;
using Braroro.Elvovia.TC.Omnia.FluxAdapter.Abstractions.Services;
using Braroro.Elvovia.TC.Omnia.OmniaServerGateway.Events;
using Braroro.Elvovia.TC.Libs.Abstractions.Logging;
using Braroro.Elvovia.TC.Libs.Abstractions.TcpClient;
using Braroro.Elvovia.TC.Libs.TcpClient.NetCoreServer;
using Braroro.Elvovia.TC.Libs.TcpClient.NetCoreServer.Config;

namespace Braroro.Elvovia.TC.Omnia.FluxAdapter
{
    public sealed class DependencyFactory : DependencyFactoryBase<DependencyFactory>
    {
        protected override void OnInitialize()
        {
            this.UseEncryption();
            this.UseAlarmManagerClient();
            this.RegisterConfig<IFluxAdapterConfig, FluxAdapterConfig>();
            this.RegisterConfig<ITaskMediaConfig, TaskMediaConfig>();
            this.RegisterConfig<ITaskDiagnosticConfig, TaskDiagnosticConfig>();
            this.RegisterConfig<ITaskArchiveConfig, TaskArchiveConfig>();
            this.RegisterConfig<ITaskLiveTrafficConfig, TaskLiveTrafficConfig>();
            this.RegisterConfig<ITaskRecoverConfig, TaskRecoverConfig>();
            this.RegisterConfig<ITaskEventConfig, TaskEventConfig>();
            this.RegisterConfig<IFluxConfig, FluxConfig>();
            this.RegisterConfig<IFluxEventConfig, FluxEventConfig>();
            this.RegisterConfig<ITaskEventsManagementConfig, TaskEventsManagementConfig>();
            this.RegisterConfig<IDetectorsCacheConfig, DetectorsCacheConfig>();
            this.RegisterConfig<IRestClientConfiguration, FluxRestConfig>();
            // Every task gets its own TCP client to the first configured Flux server.
            this.RegisterConfig<ITcpClientConfiguration, FluxServersConfig>();
            this.RegisterType<ITcpClient, SocketTcpClient>();

            // The options are built once, registered as an instance, and the same object is given
            // to the context factory, so factory-made contexts and the registered options share
            // one connection string.
            var optionsBuilder = new DbContextOptionsBuilder<FluxAdapterDbContext>();
            // The path is relative, so SQLite resolves fluxadapter.db against the process working
            // directory; starting the process from another directory opens or creates a different
            // file.
            optionsBuilder.UseSqlite("Data Source=fluxadapter.db");
            var dbContextOptions = optionsBuilder.Options;
            this.RegisterInstance(dbContextOptions);
            var dbContextFactory = new FluxAdapterDbContextFactory(dbContextOptions);
            this.RegisterInstance<IDbContextFactory<FluxAdapterDbContext>>(dbContextFactory);
            this.RegisterType<FluxAdapterDbContext, FluxAdapterDbContext>();
            // A short-lived context is made only for the existence check and disposed as soon as
            // it is done.
            using (var dbContext = dbContextFactory.CreateDbContext())
            {
                // EnsureCreated returns true when it had to create the database and false when one
                // already existed; it builds the schema only for a new database and does not alter
                // an existing one, so model changes do not reach a file already on disk.
                Logger.Info(dbContext.Database.EnsureCreated() ? "fluxadapter.db made" : "fluxadapter.db found");
            }

            RegisterType<IAssetDbRepository, AssetDbRepository>();
            this.RegisterType<IRequestHistoryDataDbRepository, RequestHistoryDataDbRepository>();
            this.RegisterType<IAlarmDbRepository, AlarmDbRepository>();

            this.RegisterType<IManagedParametersKeyProvider, FluxManagedParametersKeyProvider>();

            this.RegisterType<IDetectorsCache, DetectorsCache>();

            this.RegisterService<TaskDiagnostic>();
            this.RegisterService<TaskMedia>();
            this.RegisterService<TaskArchive>();
            this.RegisterService<TaskLiveTraffic>();
            this.RegisterService<TaskRecover>();
            this.RegisterService<TaskEventsManagement>();

            // AlarmCache keeps its alarm window in instance fields, so code that adds alarms and
            // code that flushes them see the same alarms only when they resolve the same instance.
            this.RegisterTypeAsSingleton<IAlarmCache, AlarmCache>();
            this.RegisterType<IDetectorsCache, DetectorsCache>();
            this.RegisterTypeAsSingleton<IEventsCache, EventsCache>();
            this.RegisterTypeAsSingleton<IMemoryManager, MemoryManager>();
            this.RegisterTypeAsSingleton<IEventTerminator, EventTerminator>();

            this.UseAlarmManagerClient();
            this.UseOmniaEventsSynchronization().UseSpatialReferenceSharpKml();
        }
    }
}
