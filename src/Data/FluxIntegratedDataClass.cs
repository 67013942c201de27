namespace Braroro.Elvovia.TC.Omnia.FluxAdapter.Data
{
    /// <summary>
    /// Traffic data of one vehicle class in a live zone data message.
    /// </summary>
    public class FluxIntegratedDataClass
    {
        public int NumVehicles { get; set; }

        public int Speed { get; set; }

        /// <summary>
        /// Gap time, in tenths of a second.
        /// </summary>
        public int GapTime { get; set; }

        public uint SpeedSq { get; set; }

        public uint GapSq { get; set; }

        public override string ToString() => $"Vehicles: {NumVehicles}, Speed: {Speed}, GapTime: {GapTime}, SpeedSq: {SpeedSq}, GapSq: {GapSq}";
    }
}
