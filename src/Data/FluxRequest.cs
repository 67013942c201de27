using System;

namespace Braroro.Elvovia.TC.Omnia.FluxAdapter.Data
{
    /// <summary>
    /// A history data request to a Flux server, in the layout of the messages it answers: the
    /// 16-byte header (length, type, local time, device id), then device type at 16, begin time at
    /// 17-22, end time at 23-28 and interval type at 29.
    /// </summary>
    public class FluxRequest
    {
        private const int RequestLength = 30;

        public FluxRequest(FluxRequestType requestType, FluxDeviceType deviceType, FluxIntervalType intervalType,
            DateTime begin, DateTime end, int deviceId)
        {
            Bytes = new byte[RequestLength];
            // Length version 0: bytes 0-1 hold the length less the two length bytes.
            WriteTwoBytes(0, RequestLength - 2);
            WriteTwoBytes(6, (int)requestType);
            WriteTime(8, DateTime.Now);
            WriteTwoBytes(14, deviceId);
            Bytes[16] = (byte)deviceType;
            WriteTime(17, begin.ToLocalTime());
            WriteTime(23, end.ToLocalTime());
            Bytes[29] = (byte)intervalType;
        }

        public byte[] Bytes { get; }

        private void WriteTwoBytes(int index, int value)
        {
            Bytes[index] = (byte)(value >> 8);
            Bytes[index + 1] = (byte)value;
        }

        /// <summary>
        /// Day, month, year less 1900, hour, minute, second, as FluxResponse reads them.
        /// </summary>
        private void WriteTime(int index, DateTime time)
        {
            Bytes[index] = (byte)time.Day;
            Bytes[index + 1] = (byte)time.Month;
            Bytes[index + 2] = (byte)(time.Year - 1900);
            Bytes[index + 3] = (byte)time.Hour;
            Bytes[index + 4] = (byte)time.Minute;
            Bytes[index + 5] = (byte)time.Second;
        }
    }
}
