/*
 * Request codes with explicit, non-contiguous values: 1, 6, 9, 18, 26, 28, 31, 32, then 38 to 49
 * without 40.
 */
namespace Braroro.Elvovia.TC.Omnia.FluxAdapter.Data
{
    public enum FluxRequestType
    {
        JpegImage = 1,
        ForceEvent = 6,
        SendDetectorParameters = 9,
        Route = 18,
        DetectorParameters = 26,
        IdList = 28,
        ChangeConfigForComboard = 31,
        Xml = 32,
        SystemState = 38,
        DetectorState = 39,
        ChangeInhibition = 41,
        ChangeScenario = 42,
        ChangeScenarioForDetector = 43,
        EventHistory = 44,
        IntegratedDataHistory = 45, //HistoDataIntegrees
        FlowDataHistory = 46, //HistoDataFlows
        /// <summary>
        /// PresenceDataHistory is 47 here but 48 in FluxResponseType, where 47 is ZonePresenceData.
        /// A request value cast straight to the response enum therefore gives a different name.
        /// </summary>
        PresenceDataHistory = 47,
        BicycleDataHistory = 48, //Spypex / Bicycle
        ConfirmEvent = 49,
    }
}
