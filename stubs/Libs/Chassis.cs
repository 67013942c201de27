// Stand-in for the maker's microservice chassis (hosting, dependency registration, configuration
// sections, timers, clock and logging), written for local runs of the adapter. Not the real library.
using Braroro.Elvovia.Libs.DependencyInjection;
using Braroro.Elvovia.TC.Libs.Abstractions.Config;
using Braroro.Elvovia.TC.Libs.Abstractions.Logging;
using Braroro.Elvovia.TC.Libs.Abstractions.Util;
using Braroro.Elvovia.TC.Libs.Messaging;
using Braroro.Elvovia.TC.Libs.StatusMap;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;

namespace Braroro.Elvovia.Libs.DependencyInjection
{
    /// <summary>
    /// Registrations that a dependency factory and the libraries' Use... extensions make.
    /// </summary>
    public interface IDependencyRegistrar
    {
        void RegisterTypeAsSingleton<TInterface, TImplementation>() where TInterface : class where TImplementation : class, TInterface;
    }
}

namespace Braroro.Elvovia.TC.Libs.Abstractions.Config
{
    /// <summary>
    /// Names the configuration section that a settings class is bound from.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class)]
    public sealed class ConfigSectionAttribute : Attribute
    {
        public ConfigSectionAttribute(string name) { Name = name; }

        public string Name { get; }

        /// <summary>
        /// Creates a <typeparamref name="TConfig"/> and binds it from the section its attribute names.
        /// </summary>
        public static TConfig Bind<TConfig>(IConfiguration configuration) where TConfig : class, new()
        {
            var config = new TConfig();
            var name = typeof(TConfig).GetCustomAttribute<ConfigSectionAttribute>()?.Name ?? typeof(TConfig).Name;
            configuration.GetSection(name).Bind(config);
            return config;
        }
    }

    /// <summary>
    /// Settings of the stand-ins themselves: where they write what they send and where the status
    /// map stand-in reads its assets.
    /// </summary>
    [ConfigSection("StandIns")]
    public class StandInConfig
    {
        /// <summary>
        /// Folder, relative to the working directory, that receives the queues and events files.
        /// </summary>
        public string OutputFolder { get; set; } = "output";

        /// <summary>
        /// JSON file of assets, relative to the application folder.
        /// </summary>
        public string StatusMapFile { get; set; } = "statusmap.json";
    }
}

namespace Braroro.Elvovia.TC.Libs.Abstractions.Util
{
    /// <summary>
    /// Timer settings, in milliseconds.
    /// </summary>
    public class TimerOptions
    {
        public int DueTime { get; set; }

        public int Period { get; set; }
    }
}

namespace Braroro.Elvovia.TC.Libs.Abstractions
{
    /// <summary>
    /// The service clock, in UTC.
    /// </summary>
    public static class Clock
    {
        public static DateTime Now => DateTime.UtcNow;
    }
}

namespace Braroro.Elvovia.TC.Libs.Abstractions.Extensions
{
    public static class EnumerableExtensions
    {
        /// <summary>
        /// Returns the items, or throws the exception that <paramref name="onEmpty"/> makes when there are none.
        /// </summary>
        public static List<T> NotNullOrEmpty<T>(this IEnumerable<T> items, Func<Exception> onEmpty)
        {
            var list = items?.ToList();
            if (list == null || list.Count == 0)
            {
                throw onEmpty();
            }

            return list;
        }
    }
}

namespace Braroro.Elvovia.TC.Libs.Abstractions.Logging
{
    /// <summary>
    /// Writes log lines to the console.
    /// </summary>
    public static class Logger
    {
        private static readonly object locker = new object();

        public static void Debug(string message, string source = null) => Write("DEBUG", message, source, null);

        public static void Info(string message, string source = null) => Write("INFO", message, source, null);

        public static void Warn(string message, string source = null) => Write("WARN", message, source, null);

        public static void Error(string message, string source = null) => Write("ERROR", message, source, null);

        public static void Error(string message, Exception exception, string source = null) => Write("ERROR", message, source, exception);

        public static void Error(Exception exception, string message) => Write("ERROR", message, null, exception);

        private static void Write(string level, string message, string source, Exception exception)
        {
            var line = $"{DateTime.Now:yyyy-MM-dd HH:mm:ss.fff} [{level}] {(source != null ? source + ": " : "")}{message}";
            if (exception != null)
            {
                line += Environment.NewLine + exception;
            }

            lock (locker)
            {
                Console.WriteLine(line);
            }
        }
    }
}

namespace Braroro.Elvovia.TC.Libs.Abstractions.ServiceHosting
{
    /// <summary>
    /// Base of the hosted services: a background service with a timer that calls
    /// <see cref="OnTimerElapsed"/>. Ticks never overlap: when a tick ends, the next one is armed
    /// <c>Period</c> after that tick's start (at once when the tick took longer), so ticks keep their place.
    /// </summary>
    public abstract class HostedServiceBase : BackgroundService
    {
        private Timer timer;

        protected void StartTimer(TimerOptions options)
        {
            if (options == null || options.Period <= 0)
            {
                return;
            }

            timer = new Timer(_ =>
            {
                var started = Environment.TickCount64;
                try
                {
                    OnTimerElapsed(null);
                }
                catch (Exception ex)
                {
                    Logger.Error(ex, $"{GetType().Name} timer tick failed");
                }

                try
                {
                    timer.Change(Math.Max(0, options.Period - (Environment.TickCount64 - started)), Timeout.Infinite);
                }
                catch (ObjectDisposedException)
                {
                }
            }, null, Math.Max(0, options.DueTime), Timeout.Infinite);
        }

        protected virtual void OnTimerElapsed(object state)
        {
        }

        public override void Dispose()
        {
            timer?.Dispose();
            base.Dispose();
        }
    }

    /// <summary>
    /// Collects a service's registrations into the host's container.
    /// </summary>
    public abstract class DependencyFactoryBase : IDependencyRegistrar
    {
        private IServiceCollection services;
        private IConfiguration configuration;

        /// <summary>
        /// Registers everything <see cref="OnInitialize"/> names into <paramref name="services"/>.
        /// </summary>
        public void Initialize(IServiceCollection services, IConfiguration configuration)
        {
            this.services = services;
            this.configuration = configuration;
            OnInitialize();
        }

        protected abstract void OnInitialize();

        public void RegisterType<TInterface, TImplementation>() where TInterface : class where TImplementation : class, TInterface
            => services.AddTransient<TInterface, TImplementation>();

        public void RegisterTypeAsSingleton<TInterface, TImplementation>() where TInterface : class where TImplementation : class, TInterface
            => services.AddSingleton<TInterface, TImplementation>();

        public void RegisterInstance<TInterface>(TInterface instance) where TInterface : class
            => services.AddSingleton(instance);

        public void RegisterService<TService>() where TService : class, IHostedService
            => services.AddHostedService<TService>();

        /// <summary>
        /// Binds <typeparamref name="TConfig"/> from its configuration section and registers it as
        /// <typeparamref name="TInterface"/>.
        /// </summary>
        public void RegisterConfig<TInterface, TConfig>() where TInterface : class where TConfig : class, TInterface, new()
            => services.AddSingleton<TInterface>(ConfigSectionAttribute.Bind<TConfig>(configuration));
    }

    /// <summary>
    /// Base of a service's dependency factory, with its shared instance.
    /// </summary>
    public abstract class DependencyFactoryBase<T> : DependencyFactoryBase where T : DependencyFactoryBase<T>, new()
    {
        public static T Instance { get; } = new T();
    }
}

namespace Braroro.Elvovia.TC.Libs.MicroserviceChassis
{
    using Braroro.Elvovia.TC.Libs.Abstractions.ServiceHosting;

    /// <summary>
    /// Builds the Generic Host: appsettings.json from the application folder, environment
    /// variables and command-line arguments; the broker and status map stand-ins; then the
    /// service's own registrations.
    /// </summary>
    public static class ServiceProgram
    {
        public static IHost CreateHost(DependencyFactoryBase factory, string[] args)
        {
            var builder = Host.CreateApplicationBuilder(new HostApplicationBuilderSettings
            {
                Args = args,
                ContentRootPath = AppContext.BaseDirectory
            });

            builder.Services.AddSingleton(ConfigSectionAttribute.Bind<StandInConfig>(builder.Configuration));
            builder.Services.AddSingleton<IStatusMap, JsonStatusMap>();
            builder.Services.AddTransient<IMessageBroker, FileMessageBroker>();
            factory.Initialize(builder.Services, builder.Configuration);
            return builder.Build();
        }

        public static async Task Main(DependencyFactoryBase factory, string[] args)
        {
            using var host = CreateHost(factory, args);
            await host.RunAsync();
        }
    }
}
