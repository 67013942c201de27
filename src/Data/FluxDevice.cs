using System;

namespace Braroro.Elvovia.TC.Omnia.FluxAdapter.Data
{
    /// <summary>
    /// One device of an IdList message: its id in the first two bytes of its record and its name
    /// in the rest.
    /// </summary>
    public class FluxDevice
    {
        public FluxDevice(FluxDeviceType deviceType, byte[] record)
        {
            if (record == null || record.Length < 2)
            {
                throw new ArgumentException("A device record holds at least its id.", nameof(record));
            }

            DeviceType = deviceType;
            Id = Utils.ComposeBytes(record[0], record[1]);
            Name = Utils.BytesToString(record[2..]).Trim();
        }

        public FluxDeviceType DeviceType { get; }

        public int Id { get; }

        public string Name { get; }

        public override string ToString() => $"{DeviceType} {Id}: {Name}";
    }
}
