// Part of the stand-in for the Flux video-detection server (see Program.cs): the input file and wire helpers.
namespace FluxServerStandIn;

/// <summary>One usable line of the input file: either a message to send or a pause.</summary>
/// <param name="Bytes">The message bytes, or null when the line is a pause.</param>
/// <param name="WaitSeconds">The pause in seconds when <paramref name="Bytes"/> is null.</param>
public sealed record InputLine(byte[] Bytes, double WaitSeconds);

/// <summary>Reads the input file and helps with the Flux wire format (big-endian, 16-byte header).</summary>
public static class Messages
{
    /// <summary>Message type of the integrated data history request and of its replies.</summary>
    public const int IntegratedDataHistory = 45;

    /// <summary>Length of the message header in bytes.</summary>
    public const int HeaderLength = 16;

    /// <summary>
    /// Reads the input file: one message per line as hex (spaces allowed), "wait N" pauses,
    /// blank lines and lines starting with '#' are skipped. Bad lines are printed and skipped.
    /// </summary>
    public static List<InputLine> Load(string path)
    {
        var lines = new List<InputLine>();
        var number = 0;
        foreach (var raw in File.ReadAllLines(path))
        {
            number++;
            var line = raw.Trim();
            if (line.Length == 0 || line.StartsWith('#'))
                continue;
            if (line.StartsWith("wait", StringComparison.OrdinalIgnoreCase))
            {
                if (double.TryParse(line[4..].Trim(), System.Globalization.CultureInfo.InvariantCulture, out var seconds))
                    lines.Add(new InputLine(null, seconds));
                else
                    Log.Write($"input line {number}: bad wait line, skipped: {line}");
                continue;
            }
            try
            {
                var bytes = Convert.FromHexString(string.Concat(line.Where(c => !char.IsWhiteSpace(c))));
                if (bytes.Length < HeaderLength)
                    Log.Write($"input line {number}: shorter than a header, skipped");
                else
                    lines.Add(new InputLine(bytes, 0));
            }
            catch (FormatException)
            {
                Log.Write($"input line {number}: not valid hex, skipped");
            }
        }
        return lines;
    }

    /// <summary>Total message length read from the length field (value + 2; 3 bytes when byte 3 is 1).</summary>
    public static int TotalLength(ReadOnlySpan<byte> m) =>
        (m[3] == 1 ? (m[0] << 16) | (m[1] << 8) | m[2] : (m[0] << 8) | m[1]) + 2;

    /// <summary>Message type, header bytes 6..7.</summary>
    public static int Type(byte[] m) => (m[6] << 8) | m[7];

    /// <summary>Device id, header bytes 14..15.</summary>
    public static int Device(byte[] m) => (m[14] << 8) | m[15];

    /// <summary>Human-readable name of a message type.</summary>
    public static string TypeName(int type) => type switch
    {
        0 => "Info",
        1 => "ZoneIntegratedData",
        2 => "DetectorEvent",
        6 => "MediaReady",
        42 => "ZoneFlowData",
        IntegratedDataHistory => "IntegratedDataHistory",
        _ => "Unknown",
    };

    /// <summary>True when <paramref name="count"/> bytes from <paramref name="offset"/> are all zero.</summary>
    public static bool IsZero(byte[] m, int offset, int count) =>
        m.AsSpan(offset, count).IndexOfAnyExcept((byte)0) < 0;

    /// <summary>If header bytes 8..13 are all zero, fills them with the current local time.</summary>
    public static void StampIfZero(byte[] m)
    {
        if (!IsZero(m, 8, 6))
            return;
        var now = DateTime.Now;
        m[8] = (byte)now.Day;
        m[9] = (byte)now.Month;
        m[10] = (byte)(now.Year - 1900);
        m[11] = (byte)now.Hour;
        m[12] = (byte)now.Minute;
        m[13] = (byte)now.Second;
    }

    /// <summary>Formats a 6-byte time (day, month, year-1900, hour, minute, second) for printing.</summary>
    public static string FormatTime(byte[] m, int offset) =>
        $"{m[offset]:00}.{m[offset + 1]:00}.{m[offset + 2] + 1900} {m[offset + 3]:00}:{m[offset + 4]:00}:{m[offset + 5]:00}";

    /// <summary>
    /// Turns a type-45 line with a zero begin time into a reply for the given request: copies the
    /// request's begin, end and interval (bytes 17..29) and fills zero record times with the begin.
    /// </summary>
    public static void FillHistoryReply(byte[] reply, byte[] request)
    {
        Array.Copy(request, 17, reply, 17, 13);
        if (reply.Length < 33)
            return;
        var count = (reply[31] << 8) | reply[32];
        var offset = 33;
        for (var i = 0; i < count && offset + 23 <= reply.Length; i++)
        {
            if (IsZero(reply, offset + 3, 6))
                Array.Copy(request, 17, reply, offset + 3, 6);
            offset += 23 + 13 * reply[offset + 22];
        }
    }
}

/// <summary>Console output with a time stamp; safe to call from several tasks.</summary>
public static class Log
{
    /// <summary>Prints one line, prefixed with the local time.</summary>
    public static void Write(string text) => Console.WriteLine($"{DateTime.Now:HH:mm:ss.fff} {text}");
}
