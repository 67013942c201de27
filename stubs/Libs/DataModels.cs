// Stand-in for the maker's platform data models (assets, alarms, diagnostic statuses,
// measurements, geography), written for local runs of the adapter. Not the real library.
using Braroro.Elvovia.TC.Libs.DataModels.Geography;
using System;
using System.Collections.Generic;

namespace Braroro.Elvovia.TC.Libs.DataModels
{
    public enum AssetType
    {
        Undefined = 0,
        DetectionUnit,
        VideoBasedIncidentDetector,
        IncidentDetector = VideoBasedIncidentDetector,
        Camera,
        CCTV = Camera,
        TrafficDetector,
        Detector,
        Lane,
        Subsystem
    }

    public enum WellKnownCameraStatusType { Unknown = 0, Up = 1, Down = 2 }

    public enum WellKnownDetectionUnitStatusType { Unknown = 0, Up = 1, Down = 2 }

    public enum WellKnownVideoBasedIncidentDetectorStatusType { Unknown = 0, Up = 1, Down = 2 }

    public enum WellKnownTrafficDetectorStatusType { Unknown = 0, Up = 1, Down = 2 }

    public class Parameter
    {
        public Parameter() { }

        public Parameter(string key, object value)
        {
            Key = key;
            Value = value;
        }

        public string Key { get; set; }

        public object Value { get; set; }
    }

    public class Asset
    {
        public int Id { get; set; }

        public string Uid { get; set; }

        public string ExternalId { get; set; }

        public string Code { get; set; }

        public string SystemUid { get; set; }

        public string Description { get; set; }

        public AssetType Type { get; set; }

        /// <summary>
        /// Kind of device, such as "Flux", that a <c>DeviceKey</c> selects.
        /// </summary>
        public string DeviceKind { get; set; }

        public List<Parameter> Parameters { get; set; } = new List<Parameter>();

        public Geometry Geometry { get; set; }

        /// <summary>
        /// Uids of the measurement classifications, in the order of the device's classes.
        /// </summary>
        public List<string> MeasurementClassifications { get; set; } = new List<string>();
    }

    public class Alarm
    {
        public string Uid { get; set; }

        public string AssociatedAsset { get; set; }

        public string ExternalId { get; set; }

        public string Code { get; set; }

        public string Description { get; set; }

        public DateTime StartTime { get; set; }

        public DateTime? EndTime { get; set; }

        public List<Parameter> Parameters { get; set; } = new List<Parameter>();
    }

    public class AssetAlarms
    {
        public string AssetUid { get; set; }

        public List<Alarm> Alarms { get; set; } = new List<Alarm>();
    }

    public class DiagnosticStatus
    {
        public string AssociatedAsset { get; set; }

        public int Status { get; set; }

        public DateTime LastUpdateTime { get; set; }

        public DateTime StatusTime { get; set; }

        public List<Parameter> Parameters { get; set; } = new List<Parameter>();
    }

    public class DiagnosticStatusCollection : List<DiagnosticStatus>
    {
        public DiagnosticStatusCollection(IEnumerable<DiagnosticStatus> statuses) : base(statuses) { }
    }

    public enum MeasurementType { Sensor }

    public enum MeasurementDataType { Averaged }

    public enum SampleType { NumberOfVehicles, Speed, Headway }

    public enum SampleUnitType { None, KilometresPerHour, Seconds }

    public class SampleTypeInfo
    {
        public SampleType Type { get; set; }

        public SampleUnitType Unit { get; set; }
    }

    public class Sample
    {
        public DateTime SampleTime { get; set; }

        /// <summary>
        /// Aggregation period, in seconds.
        /// </summary>
        public int Period { get; set; }

        public int Accuracy { get; set; }

        public SampleTypeInfo Type { get; set; }

        public string Value { get; set; }
    }

    public class MeasurementClassificationData
    {
        public string UId { get; set; }

        public List<Sample> Samples { get; set; } = new List<Sample>();
    }

    public class Measurement
    {
        public MeasurementType Type { get; set; }

        public MeasurementDataType DataType { get; set; }

        public DateTime MeasurementTime { get; set; }

        public string AssociatedAsset { get; set; }

        public List<Sample> Samples { get; set; } = new List<Sample>();

        public List<MeasurementClassificationData> Classifications { get; set; } = new List<MeasurementClassificationData>();
    }

    public class MeasurementCollection : List<Measurement>
    {
        public MeasurementCollection(IEnumerable<Measurement> measurements) : base(measurements) { }
    }
}

namespace Braroro.Elvovia.TC.Libs.DataModels.Geography
{
    /// <summary>
    /// A GeoJSON-like geometry: its [longitude, latitude] positions.
    /// </summary>
    public class Geometry
    {
        public List<List<double>> Coordinates { get; set; } = new List<List<double>>();
    }

    public interface IGeographyPoint
    {
        double Longitude { get; }

        double Latitude { get; }
    }

    public class GeographyPoint : IGeographyPoint
    {
        public GeographyPoint(double longitude, double latitude)
        {
            Longitude = longitude;
            Latitude = latitude;
        }

        public double Longitude { get; }

        public double Latitude { get; }
    }
}

namespace Braroro.Elvovia.TC.Libs.Abstractions.SpatialReference
{
    using System.Linq;

    public static class GeometryExtensions
    {
        /// <summary>
        /// The centre of the geometry's positions: the point itself for a point.
        /// </summary>
        public static IGeographyPoint GetPoint(this Geometry geometry)
        {
            var positions = geometry.Coordinates.Where(c => c != null && c.Count >= 2).ToList();
            if (positions.Count == 0)
            {
                throw new InvalidOperationException("The geometry has no position.");
            }

            return new GeographyPoint(positions.Average(c => c[0]), positions.Average(c => c[1]));
        }
    }
}

namespace Braroro.Italia.TC.Libs.GeoJson
{
    public class GeoLineString
    {
        public List<List<double>> Coordinates { get; set; } = new List<List<double>>();
    }
}

namespace Braroro.Elvovia.TC.Lib.SpatialReference.SharpKml
{
    using Braroro.Elvovia.Libs.DependencyInjection;

    public static class SpatialReferenceExtensions
    {
        /// <summary>
        /// The stand-in needs no spatial reference service: <c>GetPoint</c> works on plain
        /// positions. It hands the registrar on.
        /// </summary>
        public static IDependencyRegistrar UseSpatialReferenceSharpKml(this IDependencyRegistrar registrar) => registrar;
    }
}
