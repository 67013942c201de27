/*
 * Decodes one complete Flux message in a single pass at construction. ParseHeader reads the
 * 16-byte header, the same layout Header uses, and Parse then picks a body parser by ResponseType;
 * each parser reads fixed byte offsets, multi-byte values most significant byte first, and fills
 * only the properties and lists that belong to that type. History records also get a per-record
 * aggregate from CalcAggregateDataHistory, and ToString renders the header plus the type-specific
 * fields for logging.
 */
using System.Collections.Generic;
using System;
using Braroro.Elvovia.TC.Libs.Abstractions.Logging;

namespace Braroro.Elvovia.TC.Omnia.FluxAdapter.Data
{
    public class FluxResponse
    {
        /// <summary>
        /// Filled only for IdList responses, one FluxDevice per record slice.
        /// </summary>
        public List<FluxDevice> Devices { get; } = new List<FluxDevice>();
        /// <summary>
        /// Filled only for ZoneIntegratedData and ZoneFlowData, one entry per 13-byte class block.
        /// </summary>
        public List<FluxIntegratedDataClass> Classes { get;  } = new List<FluxIntegratedDataClass>();
        /// <summary>
        /// Filled only for IntegratedDataHistory, one entry per record.
        /// </summary>
        public List<DataHistory> DataHistory { get; } = new List<DataHistory>();
        /// <summary>
        /// The header must be parsed before Parse, which switches on ResponseType; any exception
        /// from either escapes the constructor, so no half-parsed instance is handed out.
        /// </summary>
        public FluxResponse(byte[] message)
        {
            this.Message = message;
            ParseHeader();
            Parse();
        }

        public byte[] Message { get; private set; }
        /// <summary>
        /// Length field value plus 2, as computed in ParseHeader.
        /// </summary>
        public Int64 Length { get; private set; }
        public FluxResponseType ResponseType { get; private set; }
        public DateTime Timestamp { get; private set; }
        public int DeviceId { get; private set; }
        public int LengthVersion { get; private set;}

        /// <summary>
        /// The nullable members stay null unless the chosen body parser sets them; EventId, for
        /// example, is set only for DetectorEvent and MediaReady.
        /// </summary>
        public long? EventId { get; private set; }

        public FluxEventType? EventType { get; private set; }

        public int? ZoneReference { get; private set; }

        public int? ZoneId { get; private set; }

        public bool? Active { get; private set; }

        public int? Level { get; private set; }

        /// <summary>
        /// Not nullable: outside IdList and IntegratedDataHistory it keeps the enum's default
        /// value.
        /// </summary>
        public FluxDeviceType DeviceType { get; private set; }

        public int? NumRecords { get; private set; }

        public FluxInfoType? InfoType { get; private set; }

        public string InfoMessage { get; private set; }

        public string MediaReference { get; private set; }

        public int? Occupancy { get; private set; }

        public int? Confidence { get; private set; }

        public int? VehiclesLength { get; private set; }

        public int? HeadWay { get; private set; }

        public int? Density { get; private set; }

        public uint? HeadwaySq { get; private set; }

        public int? NumClasses { get; private set; }

        /// <summary>
        /// BeginTimestamp, EndTimestamp, IntervalType and LimitedResult are set only by
        /// ParseIntegratedDataHistory and otherwise keep their defaults.
        /// </summary>
        public DateTime BeginTimestamp { get; private set; }
        public DateTime EndTimestamp { get; private set; }

        public FluxIntervalType IntervalType { get; private set; }

        public int LimitedResult { get; private set; }

        /// <summary>
        /// Length version comes first because the length branch depends on it; an undefined
        /// response type or a version other than 0 or 1 throws FormatException.
        /// </summary>
        private void ParseHeader()
        {
            LengthVersion = this.Message[3];

            ResponseType = (FluxResponseType)Utils.ComposeBytes(this.Message[6], this.Message[7]);

            if (!Enum.IsDefined(typeof(FluxResponseType), ResponseType))
            {
                throw new FormatException(String.Format("Invalid response type '{0}'", ResponseType));
            }

            switch (LengthVersion)
            {
                case 0:
                    // Two-byte form: bytes 0x01 and 0x2C give 300, so Length is 302.
                    Length = 2 + Utils.ComposeBytes(this.Message[0], this.Message[1]);
                    break;

                case 1:
                    // Three-byte form: bytes 0x01, 0x00, 0x10 give 65552, so Length is 65554.
                    Length = 2 + Utils.ComposeBytes(this.Message[0], this.Message[1], this.Message[2]);
                    break;

                default:
                    throw new FormatException("Invalid length version");
            }

            // Bytes 8 to 13 are day, month, years since 1900, hour, minute, second; the DateTime
            // has unspecified kind, so ToUniversalTime treats it as local time.
            Timestamp = new DateTime(this.Message[10] + 1900, this.Message[9], this.Message[8],
                                  this.Message[11], this.Message[12], this.Message[13]).ToUniversalTime();
            DeviceId = Utils.ComposeBytes(this.Message[14], this.Message[15]);
        }

        private void Parse()
        {
            // JpegImage and any type not listed leave the body fields unset.
            switch (ResponseType)
            {
                case FluxResponseType.Info:
                    ParseResponseInfo();
                    break;
                case FluxResponseType.DetectorEvent:
                    ParseDetectorEvent();
                    break;
                case FluxResponseType.IdList:
                    ParseIdList();
                    break;
                case FluxResponseType.IntegratedDataHistory:
                    ParseIntegratedDataHistory();
                    break;
                case FluxResponseType.ZoneIntegratedData:
                case FluxResponseType.ZoneFlowData:
                    ParseIntegratedAndFlowData();
                    break;
                case FluxResponseType.MediaReady:
                    ParseResponseMediaReady();
                    break;
                case FluxResponseType.JpegImage:
                    break;
                default:
                    break;
            }
        }

        private void ParseDetectorEvent()
        {

            // Body offsets: 16-19 event id, 20 event type, 21 zone reference, 22-23 zone id, 24
            // active only when exactly 1, 25 level.
            EventId = Utils.ComposeBytes(this.Message[16], this.Message[17], this.Message[18], this.Message[19]);
            EventType = (FluxEventType)this.Message[20];
            ZoneReference = this.Message[21];
            ZoneId = Utils.ComposeBytes(this.Message[22], this.Message[23]);
            Active = this.Message[24] == 1;
            Level = this.Message[25];
        }

        private void ParseIdList()
        {
            // 19 bytes cover the 16-byte header, the device type at 16 and the record count at
            // 17-18.
            if (Message == null || Message.Length < 19) // Ensure that at least 19 bytes for header, device type, and record count
                throw new ArgumentException("Message does not contain enough data.");

            DeviceType = (FluxDeviceType)Message[16];
            NumRecords = Utils.ComposeBytes(Message[17], Message[18]);
            int startIndex = 19; // Start after header and metadata

            // Records are fixed size, 104 bytes per detector and 39 per zone, so two zone records
            // need 19 + 78 = 97 bytes; with a count of 0 the loop never runs and an unknown device
            // type goes unreported.
            for (int j = 0; j < NumRecords; j++)
            {
                // Bounds are checked before slicing so a short message raises ArgumentException
                // naming the device kind instead of failing inside the range expression.
                if (DeviceType == FluxDeviceType.Zone && startIndex + 39 > Message.Length)
                    throw new ArgumentException("Message does not contain enough data for a Zone device.");

                if (DeviceType == FluxDeviceType.Detector && startIndex + 104 > Message.Length)
                    throw new ArgumentException("Message does not contain enough data for a Detector device.");
                FluxDevice device;
                switch (DeviceType)
                {
                    case FluxDeviceType.Detector:
                        // The slice handed to FluxDevice starts at the record, so FluxDevice sees
                        // record-relative offsets.
                        device = new FluxDevice(DeviceType, Message[startIndex..(startIndex + 104)]);
                        Devices.Add(device);
                        startIndex += 104;
                        break;
                    case FluxDeviceType.Zone:
                        device = new FluxDevice(DeviceType, Message[startIndex..(startIndex + 39)]);
                        Devices.Add(device);
                        startIndex += 39;
                        break;
                    default:
                        throw new FormatException($"Unknown Device Type: {DeviceType}");
                }
            }
        }

        private void ParseResponseInfo()
        {
            // Byte 16 is the info type and bytes 17 to 56 a 40-byte text field with NULs stripped;
            // shorter messages throw.
            InfoType = (FluxInfoType)this.Message[16];
            InfoMessage = Utils.BytesToString(Message[17..57]);
        }

        private void ParseResponseMediaReady()
        {
            // Bytes 16-25 have the same layout as a detector event.
            EventId = Utils.ComposeBytes(this.Message[16], this.Message[17], this.Message[18], this.Message[19]);
            EventType = (FluxEventType)this.Message[20];
            ZoneReference = this.Message[21];
            ZoneId = Utils.ComposeBytes(this.Message[22], this.Message[23]);
            Active = this.Message[24] == 1;
            Level = this.Message[25];
            // Bytes 26 to 280 are a 255-byte media reference, so this response needs at least 281
            // bytes.
            MediaReference = Utils.BytesToString(Message[26..281]);
        }

        /// <summary>
        /// Public, but also run by Parse for both zone data types, which share one layout.
        /// </summary>
        public void ParseIntegratedAndFlowData()
        {
            int expectedLength = 30; // Minimum length for header and fields up to the class count

            // A message under 30 bytes is accepted as having no body: the nullable fields stay
            // null and Classes stays empty.
            if (expectedLength > Message.Length)
            {
                return; // Not enough data, valid case
            }

            // Fixed fields: 16-17 zone id, 18 occupancy, 19 confidence, 20 vehicle length, 21-22
            // headway, 23-24 density, 25-28 squared headway, 29 class count; the shifts compose
            // bytes exactly like Utils.ComposeBytes.
            try
            {
                // Parse fields
                ZoneId = (Message[16] << 8) | Message[17];
                Occupancy = Message[18];
                Confidence = Message[19];
                VehiclesLength = Message[20];
                HeadWay = (Message[21] << 8) | Message[22];
                Density = (Message[23] << 8) | Message[24];

                // The shift by 24 can go negative in int when byte 25 is 128 or more, and the cast
                // to uint gives back the unsigned value.
                HeadwaySq = (uint)(
                    (Message[25] << 24) |
                    (Message[26] << 16) |
                    (Message[27] << 8) |
                     Message[28]);


                NumClasses = Message[29];

                // Class blocks are 13 bytes from offset 30: vehicles 0-1, speed 2, gap time 3-4,
                // squared speed 5-8, squared gap 9-12; two classes need 30 + 26 = 56 bytes, and a
                // block past the end raises IndexOutOfRangeException, handled below.
                int currentIndex = 30;
                for (int i = 0; i < NumClasses; i++)
                {
                    Classes.Add(new FluxIntegratedDataClass
                    {
                        NumVehicles = Utils.ComposeBytes(Message[currentIndex], Message[currentIndex + 1]),
                        Speed = Message[currentIndex + 2],
                        GapTime = Utils.ComposeBytes(Message[currentIndex + 3], Message[currentIndex + 4]),
                        SpeedSq = Utils.ComposeBytes(Message[currentIndex + 5], Message[currentIndex + 6], Message[currentIndex + 7], Message[currentIndex + 8]),
                        GapSq = Utils.ComposeBytes(Message[currentIndex + 9], Message[currentIndex + 10], Message[currentIndex + 11], Message[currentIndex + 12])
                    });

                    currentIndex += 13;
                }
            }
            catch (IndexOutOfRangeException ex)
            {
                // Handle unexpected data issues
                Logger.Error($"IndexOutOfRangeException in ParseIntegratedAndFlowData. Message: {ex.Message}", nameof(ParseIntegratedAndFlowData));
                // Logged then rethrown, so the constructor still fails for a truncated class list.
                throw;
            }
        }


        //INTEGRATED_DATA_WORKING_MODE
        private void ParseIntegratedDataHistory()
        {
            // 33 bytes cover the header, device type at 16, begin time 17-22, end time 23-28,
            // interval 29, limit 30 and record count 31-32.
            if (Message == null || Message.Length < 33) // Header, device type, time range, interval, limit and record count
                throw new ArgumentException("Message does not contain enough data.");

            this.DeviceType = (FluxDeviceType)this.Message[16];
            // Both range timestamps use the header's byte order: day, month, years since 1900,
            // hour, minute, second.
            DateTime time = new DateTime(this.Message[19] + 1900, this.Message[18], this.Message[17],
                                         this.Message[20], this.Message[21], this.Message[22]);
            BeginTimestamp = time.ToUniversalTime();

            time = new DateTime(this.Message[25] + 1900, this.Message[24], this.Message[23],
                                          this.Message[26], this.Message[27], this.Message[28]);
            EndTimestamp = time.ToUniversalTime();
            IntervalType = (FluxIntervalType)this.Message[29];
            LimitedResult = this.Message[30];

            this.NumRecords = Utils.ComposeBytes(this.Message[31], this.Message[32]);

            var i = 33;

            for (int j = 0; j < this.NumRecords; j++)
            {
                // Each record is a 23-byte fixed part followed by its class blocks of 13 bytes
                // each, so a record with 2 classes spans 49 bytes and the next starts 49 bytes
                // later.
                if (i + 23 > Message.Length)
                    throw new ArgumentException("Message does not contain enough data for a history record.");

                DataHistory dataHistory = new DataHistory
                {
                    DeviceType = (FluxDeviceType)this.Message[i],
                    DeviceId = Utils.ComposeBytes(this.Message[i+1], this.Message[i+2])
                };

                // Record timestamp at i+3 to i+8, same order as the header.
                time = new DateTime(this.Message[i+5] + 1900, this.Message[i+4], this.Message[i+3],
                                               this.Message[i+6], this.Message[i+7], this.Message[i+8]);
                
                dataHistory.TimeStamp = time.ToUniversalTime();

                dataHistory.ZoneId = Utils.ComposeBytes(this.Message[i+9], this.Message[i+10]);
                dataHistory.Occupancy = this.Message[i+11];
                dataHistory.Confidence = this.Message[i+12];
                dataHistory.Length = this.Message[i+13];
                dataHistory.Headway = Utils.ComposeBytes(this.Message[i+14], this.Message[i+15]);
                dataHistory.Density = Utils.ComposeBytes(this.Message[i+16], this.Message[i+17]);

                dataHistory.HeadwaySq = Utils.ComposeBytes(this.Message[i+18], this.Message[i+19], this.Message[i+20], this.Message[i+21]);

                dataHistory.NumClasses = this.Message[i+22];

                dataHistory.DataHistoryClasses = new List<DataHistoryClass>();

                // Moving i past the fixed part before the inner loop makes class offsets relative
                // to the block start.
                i+=23;

                for (int k = 0; k < dataHistory.NumClasses; k++)
                {
                    // Checked per class so a record whose class count runs past the end throws
                    // instead of reading out of range.
                    if (i + 13 > Message.Length)
                        throw new ArgumentException("Message does not contain enough data for a history class.");

                    dataHistory.DataHistoryClasses.Add(new DataHistoryClass
                    {
                        NumVehicles = (uint)Utils.ComposeBytes(this.Message[i], this.Message[i+1]),
                        Speed = Message[i+2],
                        GapTime = Utils.ComposeBytes(this.Message[i+3], this.Message[i+4]),
                        SpeedSq = Utils.ComposeBytes(this.Message[i+5], this.Message[i+6], this.Message[i+7], this.Message[i+8]),
                        GapSq = Utils.ComposeBytes(this.Message[i+9], this.Message[i+10], this.Message[i+11], this.Message[i+12]),
                    });

                    i += 13;
                }
                // Add the constructed dataHistory object
                DataHistory.Add(dataHistory);

                // Computed once all classes of this record are read, from DataHistoryClasses
                // alone.
                dataHistory.AggregatedHistory = CalcAggregateDataHistory(dataHistory);
            }
        }

        /// <summary>
        /// Collapses a record's classes into a vehicle total, a vehicle-weighted mean speed and a
        /// vehicle-weighted mean gap time divided by 10. Example: classes (3 vehicles, speed 80,
        /// gap 20) and (1, 40, 60) give 4 vehicles, speed (240 + 40) / 4 = 70, gap (60 + 60) / 10 /
        /// 4 = 3.
        /// </summary>
        public static IntegratedDataHistory CalcAggregateDataHistory(DataHistory dataHistory)
        {
            IntegratedDataHistory aggregatedHistory = new IntegratedDataHistory();

            double gapTimeWeightedSum = 0;
            double speedSum = 0;

            foreach (var dataHistoryClass in dataHistory.DataHistoryClasses)
            {
                aggregatedHistory.NumVehicles += (int)dataHistoryClass.NumVehicles;

                gapTimeWeightedSum += (dataHistoryClass.GapTime * dataHistoryClass.NumVehicles);
                speedSum += (dataHistoryClass.NumVehicles * dataHistoryClass.Speed);
            }

            // With no vehicles there is no mean: speed and gap time stay 0 rather than NaN.
            if (aggregatedHistory.NumVehicles > 0)
            {
                aggregatedHistory.GapTime = (gapTimeWeightedSum / 10.0) / aggregatedHistory.NumVehicles;
                aggregatedHistory.Speed = speedSum / aggregatedHistory.NumVehicles;
            }

            return aggregatedHistory;
        }

        /// <summary>
        /// Multi-line log text: header fields, then a detail block chosen by ResponseType;
        /// ZoneFlowData, JpegImage and unlisted types add no detail, and history output shows range
        /// metadata but not the records.
        /// </summary>
        public override string ToString()
        {
            string msg = $"\r\n\t\t\t\tFlux Response\r\n\t\t\t\tat {Timestamp},\r\n\t\t\t\tlength: {Length},\r\n\t\t\t\tlength version: {LengthVersion},\r\n\t\t\t\ttype: {ResponseType},\r\n\t\t\t\tdeviceId: {DeviceId}\r\n\t\t\t\t";

            switch (ResponseType)
            {
                case FluxResponseType.Info:
                    msg += $"{InfoType}: {InfoMessage}";
                    break;
                case FluxResponseType.DetectorEvent:
                    msg += $"{EventType} Active: {Active}";
                    break;
                case FluxResponseType.MediaReady:
                    msg += $"{EventType} Active: {Active}, EventId: {EventId}, Media Reference: {MediaReference}";
                    break;
                case FluxResponseType.IdList:
                    msg += $"Device type: {DeviceType}\n";
                    msg += $"NumRecords: {NumRecords}\n";
                    foreach (var device in Devices)
                    {
                        msg += $"{device}\n";
                    }
                    break;
                case FluxResponseType.ZoneIntegratedData:
                    msg += $"\r\n\t\t\t\t\tOccupancy: {Occupancy}\r\n\t\t\t\t\tConfidence: {Confidence}\r\n\t\t\t\t\tVehiclesLength: {VehiclesLength}\r\n\t\t\t\t\tHeadWay: {HeadWay}\r\n\t\t\t\t\tDensity: {Density}\r\n\t\t\t\t\tHeadwaySq: {HeadwaySq}\r\n\t\t\t\t\tNumClasses: {NumClasses}\r\n\t\t\t\t\t";
                    foreach (var cl in Classes)
                    {
                        msg += $"{cl}\n";
                    }
                    break;
                case FluxResponseType.IntegratedDataHistory:
                    msg += $"\r\n\t\t\t\t\tDevice type: {DeviceType}\r\n\t\t\t\t\tBeginTimestamp: {BeginTimestamp}\r\n\t\t\t\t\tEndTimestamp: {EndTimestamp}\r\n\t\t\t\t\tIntervalType: {IntervalType}\r\n\t\t\t\t\tLimitedResult: {LimitedResult}\r\n\t\t\t\t\tNumRecords: {NumRecords}\r\n\t\t\t\t\t";
                    break;
                case FluxResponseType.JpegImage:
                    break;
            }

            // All tab characters are removed here, so the tabs written in the templates never
            // appear in the result.
            return msg.Replace("\t", "");
        }
    }
   /// <summary>
   /// Per-record aggregate produced by CalcAggregateDataHistory; Speed and GapTime stay 0 when
   /// NumVehicles is 0.
   /// </summary>
   public class IntegratedDataHistory
    {
        public int NumVehicles { get; set; }
        public double Speed { get; set; }
        public double GapTime { get; set; }
    }
}
