/*
 * Event type codes with explicit, sparse values: 2, 14, 15, 17 to 19, 27, 31, 33, 34, 38, 39 and
 * 63 to 100 are unused. Casting an unlisted integer to this enum does not fail. It yields an
 * unnamed value, so range checks must use Enum.IsDefined or a switch.
 */
namespace Braroro.Elvovia.TC.Omnia.FluxAdapter.Data
{
    public enum FluxEventType
    {
        NoVideo = 0,
        ServiceLevelX = 1,
        CommunicationError = 3,
        StoppedVehicle = 4,
        SpeedDrop = 5,
        InverseDirection = 6,
        Smoke = 7,
        BadVideo = 8,
        DigitalInput = 9,
        UserEventX = 10,
        ConfigChanged = 11,
        ZoneActive = 12,
        OutputGroupActive = 13,
        RebootEvent = 16,
        NoRedundantPwr = 20,
        PtzOutOfHome = 21,
        Pedestrian = 22,
        CameraMoved = 23,
        FallenObject = 24,
        UnderSpeed = 25,
        Overspeed = 26,
        RedundantError = 28,
        InhibitionChanged = 29,
        NightmodeEvent = 30,
        IoExpansionError = 32,
        DbSyncError = 35,
        ScenarioChanged = 36,
        Presence = 37,
        BadPresenceQuality = 40,
        Temperature = 41,
        Channel2On = 42,
        VideoSlot = 43,
        RecordingError = 44,
        PresenceLevelX = 45,
        PtzPresetX = 46,
        RecordingEvent = 47,
        BicyclePresence = 48,
        BicycleCount = 49,
        PowerDrop = 50,
        RadarError = 51,
        RadarInterference = 52,
        Queue = 54,
        FirePre = 55,
        Fire = 56,
        FireCigarette = 57,
        /// <summary>
        /// The vehicle count classes sit on the consecutive codes 58 to 62, so class n has code 57
        /// + n. For example, class 3 is 60.
        /// </summary>
        VehicleCountClass1 = 58,
        VehicleCountClass2 = 59,
        VehicleCountClass3 = 60,
        VehicleCountClass4 = 61,
        VehicleCountClass5 = 62,
        /// <summary>
        /// ServiceLevel1 to ServiceLevel4 take codes 101 to 104, well apart from ServiceLevelX at
        /// code 1.
        /// </summary>
        ServiceLevel1 = 101,
        ServiceLevel2 = 102,
        ServiceLevel3 = 103,
        ServiceLevel4 = 104,
    }
}
