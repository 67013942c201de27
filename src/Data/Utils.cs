/*
 * Static helpers for the Flux code: big-endian byte composition, NUL-trimmed text decoding and
 * length reading for raw messages, mapping a second count to a Flux interval, computing the
 * aligned time window to request, and mapping a status name to an integer for an asset type. The
 * class has no fields.
 */
using Braroro.Elvovia.TC.Libs.Abstractions.Logging;
using Braroro.Elvovia.TC.Libs.DataModels;
using System;
using System.Text;

namespace Braroro.Elvovia.TC.Omnia.FluxAdapter.Data
{
    public static class Utils
    {
        /// <summary>
        /// Two bytes, first most significant: (0x01, 0x2C) gives 256 + 44 = 300. Parameters are
        /// short so byte arguments widen without a cast.
        /// </summary>
        public static int ComposeBytes(short b1, short b2)
        {
            return (b1 * 256) + b2;
        }

        /// <summary>
        /// Three bytes, first most significant: (0x01, 0x00, 0x10) gives 65552.
        /// </summary>
        public static int ComposeBytes(short b1, short b2, short b3)
        {
            return (b1 * 65536) + (b2 * 256) + b3;
        }

        /// <summary>
        /// Four bytes, first most significant; under the default unchecked arithmetic the int sum
        /// goes negative when b1 is 128 or more, and the uint cast yields the unsigned value, up to
        /// 4294967295.
        /// </summary>
        public static uint ComposeBytes(short b1, short b2, short b3, short b4)
        {
            return (uint)((b1 * 16777216) + (b2 * 65536) + (b3 * 256) + b4);
        }

        /// <summary>
        /// Decodes UTF-8 and drops every NUL wherever it occurs, so zero-padded fixed-width fields
        /// come back as plain strings.
        /// </summary>
        public static string BytesToString(byte[] raw)
        {
            return Encoding.UTF8.GetString(raw).Replace("\0", string.Empty);
        }

        /// <summary>
        /// Reads the same length field as the header parsers, switching on byte 3, but returns the
        /// raw value without the 2 they add: version 0 bytes (0x01, 0x2C) give 300, not 302. Other
        /// versions throw FormatException.
        /// </summary>
        public static Int64 ComputeResponseLength(byte[] bytes)
        {
            Int64 length;
            int lengthVersion = bytes[3];

            switch (lengthVersion)
            {
                case 0:
                    length = Utils.ComposeBytes(Utils.ToUnsigned(bytes[0]), Utils.ToUnsigned(bytes[1]));
                    break;

                case 1:
                    length = Utils.ComposeBytes(Utils.ToUnsigned(bytes[0]), Utils.ToUnsigned(bytes[1]), Utils.ToUnsigned(bytes[2]));
                    break;

                default:
                    throw new FormatException(String.Format("Invalid length version: {0}", lengthVersion));
            }

            return length;
        }

        /// <summary>
        /// Widens a byte to Int16 for ComposeBytes; results are in 0 to 255.
        /// </summary>
        public static Int16 ToUnsigned(byte b)
        {
            if (b >= 0)
                return b;

            return (short)(b + 256);
        }

        /// <summary>
        /// Only the exact second counts listed map to a FluxIntervalType; 300 gives Minutes5, while
        /// 301 or 0 throws ArgumentOutOfRangeException.
        /// </summary>
        public static FluxIntervalType ConvertIntervalType(int interval_in_seconds)
        {
            FluxIntervalType flux_type;

            switch (interval_in_seconds)
            {
                case 10:
                    flux_type = FluxIntervalType.Seconds10;
                    break;
                case 20:
                    flux_type = FluxIntervalType.Seconds20;
                    break;
                case 30:
                    flux_type = FluxIntervalType.Seconds30;
                    break;
                case 60:
                    flux_type = FluxIntervalType.Minutes1;
                    break;
                case 120:
                    flux_type = FluxIntervalType.Minutes2;
                    break;
                case 180:
                    flux_type = FluxIntervalType.Minutes3;
                    break;
                case 300:   // 60 x 5
                    flux_type = FluxIntervalType.Minutes5;
                    break;
                case 360:
                    flux_type = FluxIntervalType.Minutes6;
                    break;
                case 600:
                    flux_type = FluxIntervalType.Minutes10;
                    break;
                case 900:   // 60 * 15
                    flux_type = FluxIntervalType.Minutes15;
                    break;
                case 1200:  // 60 * 20
                    flux_type = FluxIntervalType.Minutes20;
                    break;
                case 1800:  // 60 * 30
                    flux_type = FluxIntervalType.Minutes30;
                    break;
                case 3600:  // 60 * 60
                    flux_type = FluxIntervalType.Hours1;
                    break;
                case 7200:  // 60 * 60 * 2
                    flux_type = FluxIntervalType.Hours2;
                    break;
                case 10800: // 60 * 60 * 3
                    flux_type = FluxIntervalType.Hours3;
                    break;
                case 14400: // 60 * 60 * 4
                    flux_type = FluxIntervalType.Hours4;
                    break;
                case 21600: // 60 * 60 * 6
                    flux_type = FluxIntervalType.Hours6;
                    break;
                case 43200: // 60 * 60 * 12
                    flux_type = FluxIntervalType.Hours12;
                    break;
                case 86400: // 60 * 60 * 24
                    flux_type = FluxIntervalType.Days1;
                    break;
                case 2592000:   // 60 * 60 * 24 * 30
                    flux_type = FluxIntervalType.Months1;
                    break;
                case 31536000:  // 60 * 60 * 24 * 365
                    flux_type = FluxIntervalType.Years1;
                    break;
                default:
                    throw new ArgumentOutOfRangeException($"Requested interval of {interval_in_seconds} seconds does not match with any available from Flux");
            }

            return flux_type;
        }

        /// <summary>
        /// Returns the last complete window of timedelta seconds, aligned to multiples of timedelta
        /// counted from midnight, with whole seconds and the input Kind kept. Example: clock
        /// 10:07:42.5 and timedelta 300 give remainder 162, truncated 10:07:42, so the window is
        /// 10:00:00 to 10:05:00.
        /// </summary>
        public static Tuple<DateTime, DateTime> GetTimeSlot(DateTime clock, int timedelta)
        {
            // Create timeslot triggered every modulo
            var seconds = (int)(clock.TimeOfDay.TotalSeconds % timedelta);

            // Remove millisecond. Flux does not support millisecond accuracy
            var clockWithoutMilliseconds = new DateTime(clock.Ticks - clock.Ticks % TimeSpan.TicksPerSecond, clock.Kind);

            return Tuple.Create
            (
                // The interval of data you need to request
                clockWithoutMilliseconds.AddSeconds(-seconds).AddSeconds(-timedelta),
                clockWithoutMilliseconds.AddSeconds(-seconds)
            );
        }

        /// <summary>
        /// Parses status by name into the status enum that matches assetType and returns its
        /// integer value. Enum.Parse is case-sensitive here and also accepts numeric strings even
        /// if undefined.
        /// </summary>
        public static int MapOmniaStatus(AssetType assetType, string status)
        {
            // -1 remains for asset types without a case.
            int sts = -1;

            try
            {
                switch (assetType)
                {
                    case AssetType.Camera:
                        sts = (int) Enum.Parse(typeof(WellKnownCameraStatusType), status);
                        break;
                    case AssetType.DetectionUnit:
                        sts = (int) Enum.Parse(typeof(WellKnownDetectionUnitStatusType), status);
                        break;
                    case AssetType.IncidentDetector:
                        sts = (int) Enum.Parse(typeof(WellKnownVideoBasedIncidentDetectorStatusType), status);
                        break;
                    case AssetType.TrafficDetector:
                        sts = (int) Enum.Parse(typeof(WellKnownTrafficDetectorStatusType), status);
                        break;
                }
            }
            catch (ArgumentException)
            {
                Logger.Warn($"Parser.MapOmniaStatus. Exception Status: {status} AssetType: {assetType}");

                // A status that fails to parse, null included, is logged and mapped to 0, distinct
                // from the -1 for unhandled asset types.
                sts = 0;
            }
           

            return sts;
        }
    }
}
