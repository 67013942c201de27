using System;
using System.Collections.Generic;

namespace Braroro.Elvovia.TC.Omnia.FluxAdapter.Data
{
    /// <summary>
    /// One record of integrated traffic data of a zone, with its classes and their aggregate.
    /// </summary>
    public class DataHistory
    {
        public FluxDeviceType DeviceType { get; set; }

        public int DeviceId { get; set; }

        public DateTime TimeStamp { get; set; }

        public int ZoneId { get; set; }

        public int Occupancy { get; set; }

        /// <summary>
        /// Confidence from 0 to 10.
        /// </summary>
        public int Confidence { get; set; }

        public int Length { get; set; }

        public int Headway { get; set; }

        public int Density { get; set; }

        public uint HeadwaySq { get; set; }

        public int NumClasses { get; set; }

        public List<DataHistoryClass> DataHistoryClasses { get; set; } = new List<DataHistoryClass>();

        /// <summary>
        /// All classes together: vehicles summed, speed and gap time weighted by vehicles.
        /// </summary>
        public IntegratedDataHistory AggregatedHistory { get; set; }

        public override string ToString() => $"Device {DeviceId}, Zone {ZoneId}, Time {TimeStamp}, Classes {NumClasses}";
    }
}
