// This is a stand-in for the Flux video-detection server, written for local runs and demos of
// the adapter; it is not the real server. It streams the messages of a hex input file to every
// adapter that connects over TCP, answers integrated data history requests from that file, and
// serves event images over HTTP from a media folder.

using System.Net;
using System.Net.Sockets;
using System.Runtime.InteropServices;

namespace FluxServerStandIn;

/// <summary>Entry point: parses the command line and runs the TCP and HTTP listeners until stopped.</summary>
public static class Program
{
    private const string Usage =
        "usage: FluxServer --input FILE.hex --media FOLDER [--port 5000] [--http-port 8080] [--host 127.0.0.1]";

    /// <summary>Runs the stand-in server until Ctrl+C or SIGTERM.</summary>
    public static async Task<int> Main(string[] args)
    {
        var options = new Dictionary<string, string>
        {
            ["--host"] = "127.0.0.1", ["--port"] = "5000", ["--http-port"] = "8080", ["--input"] = null, ["--media"] = null,
        };
        for (var i = 0; i < args.Length; i += 2)
        {
            if (!options.ContainsKey(args[i]) || i + 1 >= args.Length)
                return Fail($"bad argument '{args[i]}'");
            options[args[i]] = args[i + 1];
        }
        if (options["--input"] == null || !File.Exists(options["--input"]))
            return Fail("--input must name an existing file");
        if (options["--media"] == null || !Directory.Exists(options["--media"]))
            return Fail("--media must name an existing folder");
        if (!IPAddress.TryParse(options["--host"], out var address))
            return Fail("--host must be an IP address");
        if (!int.TryParse(options["--port"], out var port) || !int.TryParse(options["--http-port"], out var httpPort))
            return Fail("--port and --http-port must be numbers");

        var input = Path.GetFullPath(options["--input"]);
        var media = Path.GetFullPath(options["--media"]);
        using var stop = new CancellationTokenSource();
        using var sigint = PosixSignalRegistration.Create(PosixSignal.SIGINT, OnSignal);
        using var sigterm = PosixSignalRegistration.Create(PosixSignal.SIGTERM, OnSignal);
        void OnSignal(PosixSignalContext context)
        {
            context.Cancel = true;
            Log.Write($"{context.Signal} received, stopping");
            stop.Cancel();
        }

        var listener = new TcpListener(address, port);
        var hostText = address.AddressFamily == AddressFamily.InterNetworkV6 ? $"[{address}]" : address.ToString();
        using var http = new HttpListener();
        http.Prefixes.Add($"http://{hostText}:{httpPort}/");
        try
        {
            listener.Start();
            http.Start();
        }
        catch (Exception e) when (e is SocketException || e is HttpListenerException)
        {
            listener.Stop();
            return Fail($"cannot listen: {e.Message}");
        }
        Log.Write($"Flux stand-in: TCP on {address}:{port}, HTTP on http://{hostText}:{httpPort}/");
        Log.Write($"input file {input}; media folder {media}");

        var httpLoop = ServeHttpAsync(http, media, stop.Token);
        var connections = new List<Task>();
        try
        {
            while (!stop.IsCancellationRequested)
            {
                var socket = await listener.AcceptSocketAsync(stop.Token);
                connections.Add(Task.Run(() => new Connection(socket, input).RunAsync(stop.Token)));
                connections.RemoveAll(t => t.IsCompleted);
            }
        }
        catch (OperationCanceledException)
        {
        }
        listener.Stop();
        http.Stop();
        await httpLoop;
        await Task.WhenAll(connections);
        Log.Write("stopped");
        return 0;
    }

    /// <summary>Prints an error and the usage, and returns the exit code 2.</summary>
    private static int Fail(string message)
    {
        Console.Error.WriteLine(message);
        Console.Error.WriteLine(Usage);
        return 2;
    }

    /// <summary>
    /// Answers HTTP requests: GET /tms-flux/media/eventImage.jsp?eventImageId=NAME serves NAME from
    /// the media folder as image/jpeg; everything else, and a missing or unsafe NAME, gets 404.
    /// </summary>
    private static async Task ServeHttpAsync(HttpListener http, string media, CancellationToken stop)
    {
        while (!stop.IsCancellationRequested)
        {
            HttpListenerContext context;
            try
            {
                context = await http.GetContextAsync().WaitAsync(stop);
            }
            catch (Exception e) when (e is OperationCanceledException || e is HttpListenerException || e is ObjectDisposedException)
            {
                return;
            }
            try
            {
                var request = context.Request;
                var name = request.QueryString["eventImageId"];
                var file = name == null ? null : Path.Combine(media, name);
                var found = request.HttpMethod == "GET"
                            && request.Url?.AbsolutePath == "/tms-flux/media/eventImage.jsp"
                            && !string.IsNullOrEmpty(name)
                            && name.IndexOfAny(['/', '\\']) < 0 && !name.Contains("..")
                            && File.Exists(file);
                var response = context.Response;
                if (found)
                {
                    var bytes = await File.ReadAllBytesAsync(file, stop);
                    response.StatusCode = 200;
                    response.ContentType = "image/jpeg";
                    response.ContentLength64 = bytes.Length;
                    await response.OutputStream.WriteAsync(bytes, stop);
                }
                else
                {
                    response.StatusCode = 404;
                }
                Log.Write($"HTTP {request.HttpMethod} {request.RawUrl} -> {response.StatusCode}");
                response.Close();
            }
            catch (Exception e)
            {
                Log.Write($"HTTP error: {e.Message}");
                context.Response.Abort();
            }
        }
    }
}
