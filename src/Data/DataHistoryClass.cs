namespace Braroro.Elvovia.TC.Omnia.FluxAdapter.Data
{
    /// <summary>
    /// Traffic data of one vehicle class in a history record.
    /// </summary>
    public class DataHistoryClass
    {
        public uint NumVehicles { get; set; }

        public double Speed { get; set; }

        /// <summary>
        /// Gap time, in tenths of a second.
        /// </summary>
        public double GapTime { get; set; }

        public uint SpeedSq { get; set; }

        public uint GapSq { get; set; }
    }
}
