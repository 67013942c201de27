using Braroro.Elvovia.TC.Libs.MicroserviceChassis;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text.Json;
using System.Threading;
using System.Threading.Tasks;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Braroro.Elvovia.TC.Omnia.FluxAdapter.Tests
{
    /// <summary>
    /// The service as Program starts it, with the named tasks enabled, against a Flux server played
    /// on a loopback socket, writing under a folder of its own.
    /// </summary>
    public sealed class AdapterRun : IDisposable
    {
        private static readonly string[] Tasks = { "TaskDiagnostic", "TaskMedia", "TaskArchive", "TaskLiveTraffic", "TaskRecover", "TaskEventsManagement" };
        private readonly TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
        private readonly ConcurrentQueue<Socket> connections = new ConcurrentQueue<Socket>();
        private readonly int enabledTaskCount;

        public AdapterRun(string[] enabledTasks, params string[] settings)
        {
            OutputFolder = Path.Combine(Path.GetTempPath(), "fluxadapter-tests", Guid.NewGuid().ToString("N"));
            // fluxadapter.db is made in the working directory: each run gets its own, and no pooled
            // connection still points at the last one.
            Microsoft.Data.Sqlite.SqliteConnection.ClearAllPools();
            Directory.CreateDirectory(OutputFolder);
            Directory.SetCurrentDirectory(OutputFolder);
            enabledTaskCount = enabledTasks.Length;
            listener.Start();
            _ = AcceptAsync();
            var args = Tasks.Select(t => $"--{t}:Enabled={enabledTasks.Contains(t)}")
                .Append($"--FluxConfig:FluxServers:0:Port={((IPEndPoint)listener.LocalEndpoint).Port}")
                .Append($"--StandIns:OutputFolder={OutputFolder}")
                .Concat(settings).ToArray();
            Host = ServiceProgram.CreateHost(DependencyFactory.Instance, args);
        }

        /// <summary>
        /// Starts the service and waits until every enabled task is connected.
        /// </summary>
        public AdapterRun Start()
        {
            Host.StartAsync().GetAwaiter().GetResult();
            WaitFor(() => connections.Count >= enabledTaskCount, "every task connected");
            return this;
        }

        public IHost Host { get; }

        public string OutputFolder { get; }

        /// <summary>
        /// Bytes received from the service on every connection, in order.
        /// </summary>
        public ConcurrentQueue<byte[]> Requests { get; } = new ConcurrentQueue<byte[]>();

        public T Get<T>() => Host.Services.GetRequiredService<T>();

        public T Task<T>() => Host.Services.GetServices<IHostedService>().OfType<T>().Single();

        /// <summary>
        /// Writes the bytes on every connection, each write a send of its own.
        /// </summary>
        public void Send(params byte[][] writes)
        {
            foreach (var write in writes)
            {
                foreach (var connection in connections)
                {
                    connection.Send(write);
                }

                Thread.Sleep(50);
            }
        }

        /// <summary>
        /// The messages the broker sent to a queue, as JSON.
        /// </summary>
        public List<JsonElement> Sent(string queue)
        {
            var path = Path.Combine(OutputFolder, queue + ".jsonl");
            return File.Exists(path)
                ? File.ReadAllLines(path).Where(l => l.Length > 0).Select(l => JsonDocument.Parse(l).RootElement).ToList()
                : new List<JsonElement>();
        }

        public List<JsonElement> WaitForSent(string queue, Func<List<JsonElement>, bool> done)
        {
            List<JsonElement> sent = null;
            WaitFor(() => done(sent = Sent(queue)), $"messages on {queue}");
            return sent;
        }

        public static void WaitFor(Func<bool> condition, string what, int seconds = 20)
        {
            var until = DateTime.UtcNow.AddSeconds(seconds);
            while (!condition())
            {
                Assert.True(DateTime.UtcNow < until, $"Timed out waiting for {what}");
                Thread.Sleep(50);
            }
        }

        public void Dispose()
        {
            Host.StopAsync().GetAwaiter().GetResult();
            Host.Dispose();
            foreach (var connection in connections)
            {
                connection.Dispose();
            }

            listener.Stop();
        }

        private async Task AcceptAsync()
        {
            try
            {
                while (true)
                {
                    var connection = await listener.AcceptSocketAsync();
                    connection.NoDelay = true;
                    connections.Enqueue(connection);
                    _ = ReadAsync(connection);
                }
            }
            catch (Exception)
            {
                // The listener is stopped.
            }
        }

        private async Task ReadAsync(Socket connection)
        {
            var buffer = new byte[4096];
            try
            {
                int read;
                while ((read = await connection.ReceiveAsync(buffer)) > 0)
                {
                    Requests.Enqueue(buffer[..read]);
                }
            }
            catch (Exception)
            {
                // The connection is closed.
            }
        }
    }
}
