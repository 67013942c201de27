// Part of the stand-in for the Flux video-detection server (see Program.cs): one adapter connection.
using System.Net.Sockets;
using System.Runtime.InteropServices;

namespace FluxServerStandIn;

/// <summary>
/// Serves one adapter connection: streams the input file's messages to it and answers its
/// integrated data history requests from the type-45 lines of the input file.
/// </summary>
public sealed class Connection
{
    private readonly Socket _socket;
    private readonly string _inputPath;
    private readonly string _name;
    private readonly SemaphoreSlim _sendLock = new(1, 1);

    /// <summary>Creates the handler for an accepted socket.</summary>
    public Connection(Socket socket, string inputPath)
    {
        _socket = socket;
        _inputPath = inputPath;
        _name = socket.RemoteEndPoint?.ToString() ?? "?";
    }

    /// <summary>Runs until the client disconnects or the server stops; never throws.</summary>
    public async Task RunAsync(CancellationToken stop)
    {
        Log.Write($"[{_name}] connected");
        using var cts = CancellationTokenSource.CreateLinkedTokenSource(stop);
        var streaming = Task.CompletedTask;
        try
        {
            var reading = ReadRequestsAsync(cts.Token);
            streaming = StreamMessagesAsync(cts.Token);
            await reading; // returns when the client closes the connection
        }
        catch (Exception e) when (e is OperationCanceledException || e is SocketException || e is ObjectDisposedException)
        {
            if (!stop.IsCancellationRequested)
                Log.Write($"[{_name}] connection error: {e.Message}");
        }
        catch (Exception e)
        {
            Log.Write($"[{_name}] error: {e}");
        }
        await cts.CancelAsync(); // stop streaming to a client that has gone
        await streaming;
        _socket.Dispose();
        Log.Write($"[{_name}] disconnected");
    }

    /// <summary>Sends every non-type-45 line of the input file in order, honouring "wait" lines.</summary>
    private async Task StreamMessagesAsync(CancellationToken token)
    {
        try
        {
            foreach (var line in Messages.Load(_inputPath))
            {
                if (line.Bytes == null)
                {
                    Log.Write($"[{_name}] waiting {line.WaitSeconds} s");
                    await Task.Delay(TimeSpan.FromSeconds(line.WaitSeconds), token);
                }
                else if (Messages.Type(line.Bytes) != Messages.IntegratedDataHistory)
                {
                    Messages.StampIfZero(line.Bytes);
                    await SendAsync(line.Bytes, token);
                }
            }
            Log.Write($"[{_name}] end of input file; connection stays open for requests");
        }
        catch (Exception e)
        {
            if (e is not OperationCanceledException)
                Log.Write($"[{_name}] streaming stopped: {e.Message}");
        }
    }

    /// <summary>Reads the client's byte stream, cuts it into messages by the length field and handles each.</summary>
    private async Task ReadRequestsAsync(CancellationToken token)
    {
        var pending = new List<byte>();
        var buffer = new byte[4096];
        while (true)
        {
            var read = await _socket.ReceiveAsync(buffer, SocketFlags.None, token);
            if (read == 0)
                return;
            pending.AddRange(buffer.AsSpan(0, read));
            while (pending.Count >= 4)
            {
                var total = Messages.TotalLength(CollectionsMarshal.AsSpan(pending));
                if (pending.Count < total)
                    break;
                var message = pending.GetRange(0, total).ToArray();
                pending.RemoveRange(0, total);
                await HandleRequestAsync(message, token);
            }
        }
    }

    /// <summary>Prints a received message and answers it when it is an integrated data history request.</summary>
    private async Task HandleRequestAsync(byte[] request, CancellationToken token)
    {
        var hex = Convert.ToHexString(request);
        if (request.Length < 30 || Messages.Type(request) != Messages.IntegratedDataHistory)
        {
            var what = request.Length < Messages.HeaderLength
                ? "too short for a header"
                : $"type {Messages.Type(request)} ({Messages.TypeName(Messages.Type(request))}) device {Messages.Device(request)}";
            Log.Write($"[{_name}] received {hex}: {what}; not answered");
            return;
        }

        var device = Messages.Device(request);
        Log.Write($"[{_name}] received {hex}: IntegratedDataHistory request device {device} device type {request[16]} " +
                  $"begin {Messages.FormatTime(request, 17)} end {Messages.FormatTime(request, 23)} interval {request[29]}");

        var answered = 0;
        foreach (var line in Messages.Load(_inputPath))
        {
            var reply = line.Bytes;
            if (reply == null || reply.Length < 30 || Messages.Type(reply) != Messages.IntegratedDataHistory || Messages.Device(reply) != device)
                continue;
            var zeroBegin = Messages.IsZero(reply, 17, 6);
            if (!zeroBegin && !reply.AsSpan(17, 6).SequenceEqual(request.AsSpan(17, 6)))
                continue;
            if (zeroBegin)
                Messages.FillHistoryReply(reply, request);
            Messages.StampIfZero(reply);
            await SendAsync(reply, token);
            answered++;
        }
        if (answered == 0)
            Log.Write($"[{_name}] no type-45 line matches device {device} begin {Messages.FormatTime(request, 17)}; request left unanswered");
    }

    /// <summary>Writes one whole message; the lock keeps the stream and the replies from interleaving.</summary>
    private async Task SendAsync(byte[] message, CancellationToken token)
    {
        await _sendLock.WaitAsync(token);
        try
        {
            var sent = 0;
            while (sent < message.Length)
                sent += await _socket.SendAsync(message.AsMemory(sent), SocketFlags.None, token);
        }
        finally
        {
            _sendLock.Release();
        }
        var type = Messages.Type(message);
        Log.Write($"[{_name}] sent {Messages.TypeName(type)} (type {type}) device {Messages.Device(message)} length {message.Length}");
    }
}
