using Braroro.Elvovia.TC.Libs.Abstractions.Logging;
using Braroro.Elvovia.TC.Libs.Abstractions.TcpClient;
using Braroro.Elvovia.TC.Libs.Messaging;
using Braroro.Elvovia.TC.Libs.StatusMap;
using Braroro.Elvovia.TC.Omnia.FluxAdapter.Abstractions.Data;
using Braroro.Elvovia.TC.Omnia.FluxAdapter.Config;
using Braroro.Elvovia.TC.Omnia.FluxAdapter.Data;
using Braroro.Elvovia.TC.Omnia.FluxAdapter.WorkerCache;
using OmniaServer.DataLayer.V5.Events;
using System;
using System.Linq;

namespace Braroro.Elvovia.TC.Omnia.FluxAdapter.Tasks
{
    /// <summary>
    /// Task that closes the open server event of an event that Flux reports ended
    /// </summary>
    public class TaskEventsManagement : TaskServiceBase<ITaskEventsManagementConfig>
    {
        private readonly IDetectorsCache detectorsCache;
        private readonly IEventsCache eventsCache;

        public TaskEventsManagement(ITaskEventsManagementConfig config, ITcpClient tcpClient, IMessageBroker messageBroker,
            IStatusMap statusMap, IAssetDbRepository assetDbRepository, IDetectorsCache detectorsCache, IEventsCache eventsCache)
            : base(config, tcpClient, messageBroker, statusMap, assetDbRepository)
        {
            this.detectorsCache = detectorsCache ?? throw new ArgumentNullException(nameof(detectorsCache));
            this.eventsCache = eventsCache ?? throw new ArgumentNullException(nameof(eventsCache));
        }

        /// <summary>
        /// Matches an ended detector event or media notice to the open server event that TaskMedia
        /// made for it, by the unit id and event id in its "Uuid" parameter, and has it closed.
        /// </summary>
        protected override void OnFluxResponse(FluxResponse fluxResponse)
        {
            if ((fluxResponse.ResponseType != FluxResponseType.DetectorEvent && fluxResponse.ResponseType != FluxResponseType.MediaReady)
                || fluxResponse.Active != false)
            {
                return;
            }

            var externalId = fluxResponse.DeviceId.ToString();
            var detectionUnit = detectorsCache.GetDetectionUnitByExternalId(externalId)
                ?? detectorsCache.GetVideoBasedIncidentDetectorByExternalId(externalId)
                ?? detectorsCache.GetCameraByExternalId(externalId);
            if (detectionUnit == null)
            {
                Logger.Info($"Unknown Detection Unit for ExternalId: {externalId}", nameof(OnFluxResponse));
                return;
            }

            var uniqueEventId = $"{detectionUnit.Id}{fluxResponse.EventId}";
            var serverEvent = FindServerEvent(uniqueEventId);
            if (serverEvent == null)
            {
                // The window is reloaded only every 30 s: an event stored since then is not in it yet.
                eventsCache.UpdateServerEventsCacheAsync().GetAwaiter().GetResult();
                serverEvent = FindServerEvent(uniqueEventId);
            }

            if (serverEvent == null)
            {
                Logger.Info($"No open event {uniqueEventId} to close", nameof(OnFluxResponse));
                return;
            }

            Logger.Info($"Flux ended event {uniqueEventId}: closing server event {serverEvent.Uuid}", nameof(OnFluxResponse));
            eventsCache.CloseEventFromField(serverEvent.Uuid);
        }

        private Event FindServerEvent(string uniqueEventId)
        {
            return eventsCache.GetAllCurrentServerCacheEvents()
                .FirstOrDefault(e => e.Parameters?.Any(p => p.Key == "Uuid" && p.Value == uniqueEventId) == true);
        }
    }
}
