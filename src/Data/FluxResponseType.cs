/*
 * Holds two enums: the response kinds, with sparse codes from 0 to 51, and a set of traffic event
 * names whose values follow a separate numbering.
 */
namespace Braroro.Elvovia.TC.Omnia.FluxAdapter.Data
{
    public enum FluxResponseType
    {
        Info = 0,
        ZoneIntegratedData = 1,
        DetectorEvent = 2,
        JpegImage = 3,
        MediaReady = 6,
        DetectorParameters = 7,
        IdList = 23,
        ComboardEvent = 26,
        Xml = 27,
        ZoneIndividualData = 33,
        TmsServerEvent = 35,
        VideoStorageServerEvent = 36,
        DatabaseServerEvent = 39,
        DetectorGroupEvent = 40,
        Confirmation = 41,
        ZoneFlowData = 42,
        StreamingServerEvent = 43,
        EventHistory = 44,
        IntegratedDataHistory = 45,
        FlowDataHistory = 46,
        ZonePresenceData = 47,
        PresenceDataHistory = 48,
        SystemEvent = 49,
        NvrServerEvent = 50,
        PluginEvent = 51
    }

    /// <summary>
    /// Several members share a value: StoppedVehicle, InverseDirection and UnderSpeed are all 16,
    /// and Smoke and NightmodeEvent are both 101. Converting 16 back to a name returns only one of
    /// them. The names repeat FluxEventType but the values differ; for example, Smoke is 7 there
    /// and 101 here.
    /// </summary>
    public enum MisticFluxTrafficEventType : int
    {
        ServiceLevelX = 103, // TrafficCongestion
        StoppedVehicle = 16, // TrafficNormal
        InverseDirection = 16, // TrafficNormal
        Smoke = 101, // NotAvailable - MisticFluxNotAvailable = -1
        Pedestrian = 19, // Pedestrian
        FallenObject = 25, // VehicleObjectInRoad
        UnderSpeed = 16, // TrafficNormal
        NightmodeEvent = 101, // NotAvailable
    }
}
