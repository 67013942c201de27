using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using Braroro.Italia.TC.Libs.GeoJson;
using Braroro.Elvovia.TC.Libs.Abstractions;
using Braroro.Elvovia.TC.Libs.Abstractions.Logging;
using Braroro.Elvovia.TC.Libs.Abstractions.Rest;
using Braroro.Elvovia.TC.Libs.Abstractions.SpatialReference;
using Braroro.Elvovia.TC.Libs.DataModels.Geography;
using Braroro.Elvovia.TC.Libs.TcpClient.NetCoreServer.Config;
using Braroro.Elvovia.TC.Omnia.AlarmManagerClient;
using Braroro.Elvovia.TC.Omnia.FluxAdapter.Abstractions.Data;
using Braroro.Elvovia.TC.Omnia.FluxAdapter.Config;
using Braroro.Elvovia.TC.Omnia.FluxAdapter.Data;
using Braroro.Elvovia.TC.Omnia.FluxAdapter.WorkerCache;
using AssetDto = Braroro.Elvovia.TC.Libs.DataModels.Asset;
using Event = OmniaServer.DataLayer.V5.Events.Event;
using EventAttachment = OmniaServer.DataLayer.V3.Events.Attachment;
using EventCategory = OmniaServer.DataLayer.V3.Events.Category;
using EventClassification = OmniaServer.DataLayer.V3.Events.Classification;
using EventDetails = OmniaServer.DataLayer.V3.Events.Details;
using EventLocation = OmniaServer.DataLayer.V5.Events.Location;
using EventNotes = OmniaServer.DataLayer.V3.Events.Notes;
using EventParameter = OmniaServer.DataLayer.V3.Events.Parameter;
using EventSeverity = OmniaServer.DataLayer.V3.Events.Severity;
using EventSource = OmniaServer.DataLayer.V3.Events.Source;
using EventStartTime = OmniaServer.DataLayer.V3.Events.StartTime;
using EventStatus = OmniaServer.DataLayer.V4.Events.Status;
using EventSubType = OmniaServer.DataLayer.V3.Events.Subtype;
using EventSupViewUnit = OmniaServer.DataLayer.V5.Events.Supplementary.ViewUnit;
using EventType = OmniaServer.DataLayer.V3.Events.Type;
using EventUpdateTime = OmniaServer.DataLayer.V3.Events.UpdateTime;

namespace Braroro.Elvovia.TC.Omnia.FluxAdapter.Tasks
{
    /// <summary>
    ///     Provides a task for handling events via TCP video and events service based on provided configurations.
    /// </summary>
    public class TaskMedia : TaskServiceBase<ITaskMediaConfig>
    {
        private static readonly Regex imagePattern = new Regex(@"^PWI_.*\.jpg$", RegexOptions.Compiled);

        /// <summary>
        /// This pattern is not referenced anywhere in this file.
        /// </summary>
        private static readonly Regex videoPattern =
            new Regex(
                @"WI_(\d{2})_(\d{4})(\d{2})(\d{2})T(\d{2})(\d{2})(\d{2})\.(\d{3})_(\d{4})_(.+)\.avi",
                RegexOptions.Compiled);

        private readonly IAlarmCache alarmCache;

        private readonly IAlarmManagerClient alarmManagerClient;

        private readonly IFluxEventConfig adapterConfig;

        /// <summary>
        /// Holds the ids of events already turned into records, so a repeated EventId from the
        /// same unit is dropped. Its hourly cleanup forgets ids older than six hours.
        /// </summary>
        private readonly IMemoryManager memoryManager;

        private readonly IRestClientConfiguration restConfig;
        private readonly IDetectorsCache detectorsCache;
        private readonly IEventsCache eventsCache;
        private readonly ITcpClientConfiguration tcpClientConfiguration;

        /// <summary>
        ///     Initializes a new instance of the <see cref="TaskMedia" /> class.
        /// </summary>
        /// <param name="config">The configuration object.</param>
        /// <param name="tcpClient">The TCP client for interacting with the event service.</param>
        /// <param name="messageBroker">The instance of an IMessage broker to interact with internal elvovia bus.</param>
        /// <param name="statusMap">The status map.</param>
        /// <param name="assetDbRepository">Assets repository</param>
        /// <param name="detectorsCache">Cache object for assets</param>
        /// <param name="eventsCache">Cache object for events</param>
        /// <param name="tcpClientConfiguration"></param>
        /// <param name="restConfig"></param>
        /// <param name="alarmCache">Cache object for server active alarm events</param>
        /// <param name="alarmManagerClient">Client to interact with server active alarm events</param>
        /// <param name="adapterConfig"></param>
        /// <param name="memoryManager">Store of the processed event ids</param>
        /// <exception cref="ArgumentNullException">
        ///     Thrown if any of the required arguments are null.
        /// </exception>
        public TaskMedia(ITaskMediaConfig config, Libs.Abstractions.TcpClient.ITcpClient tcpClient,
            Libs.Messaging.IMessageBroker messageBroker, Libs.StatusMap.IStatusMap statusMap,
            IAssetDbRepository assetDbRepository, IDetectorsCache detectorsCache,
            IEventsCache eventsCache, ITcpClientConfiguration tcpClientConfiguration,
            IRestClientConfiguration restConfig, IAlarmCache alarmCache, IAlarmManagerClient alarmManagerClient,
            IFluxEventConfig adapterConfig, IMemoryManager memoryManager)
            : base(config, tcpClient, messageBroker, statusMap, assetDbRepository, adapterConfig)
        {
            this.memoryManager = memoryManager ?? throw new ArgumentNullException(nameof(memoryManager));
            this.detectorsCache = detectorsCache ?? throw new ArgumentNullException(nameof(detectorsCache));
            this.eventsCache = eventsCache ?? throw new ArgumentNullException(nameof(eventsCache));
            this.tcpClientConfiguration =
                tcpClientConfiguration ?? throw new ArgumentNullException(nameof(tcpClientConfiguration));
            this.alarmCache = alarmCache ?? throw new ArgumentNullException(nameof(alarmCache));
            this.alarmManagerClient = alarmManagerClient ?? throw new ArgumentNullException(nameof(alarmManagerClient));
            this.adapterConfig = adapterConfig ?? throw new ArgumentNullException(nameof(adapterConfig));
            this.restConfig = restConfig ?? throw new ArgumentNullException(nameof(restConfig));
        }

        /// <summary>
        /// If the task is disabled, it returns at once without syncing the cache or starting the
        /// base task.
        /// </summary>
        protected override async Task ExecuteAsync(CancellationToken cancellationToken)
        {
            if (!config.Enabled)
            {
                return;
            }
            

            // Initial cache syncronization with OMNIA V5 server
            await eventsCache.UpdateServerEventsCacheAsync();

            await base.ExecuteAsync(cancellationToken);

            // This keeps the task alive until cancellation, which then ends it with an
            // OperationCanceledException.
            await Task.Delay(Timeout.Infinite, cancellationToken);
        }

        protected override void OnMediaReceivedResponse(EventImage eventImage)
        {
            // Responses are checked against Enabled again here, since the base may raise this
            // handler independently of ExecuteAsync.
            if (!config.Enabled)
            {
                return;
            }

            Logger.Info(
                $"✔️ Child: Handling OnMediaReceivedResponse start event process EventId  : {eventImage.EventId} - event type {eventImage.EventType} - event flux time {eventImage.Header.Timestamp.ToLocalTime()} ",
                nameof(OnMediaReceivedResponse));

            // A blank ImageReference is rejected here, so later code can call IndexOf on it
            // without a null check.
            if (!string.IsNullOrWhiteSpace(eventImage.ImageReference))
            {
                ProcessMatchedEvent(eventImage);
            }
            else
            {
                Logger.Warn("Received media response with empty MediaReference.", nameof(OnMediaReceivedResponse));
            }
        }

        // Processing received event with flux media reference and timestamp
        private void ProcessMatchedEvent(EventImage eventImage)
        {

            // Runs the whole pipeline, including the blocking media fetch, on the caller's thread.
            HandleDetectorEvent(eventImage);
        }

        /// <summary>
        ///     Handles the detector event received from TCP video and events service and processes it accordingly.
        /// </summary>
        /// <param name="eventImage">The EventImage object representing the received event details from TCP service</param>
        private void HandleDetectorEvent(EventImage eventImage)
        {
            if (eventImage == null)
            {
                Logger.Error("eventImage is null.", nameof(HandleDetectorEvent));
                return;
            }

            if (!eventImage.EventId.HasValue)
            {
                Logger.Info($"No valid 'EventId' found: {eventImage.ImageReference}", nameof(HandleDetectorEvent));
                return;
            }

            if (!eventImage.Active)
            {
                Logger.Info($"Inactive event. Skipping Event ID: {eventImage.EventId}", nameof(HandleDetectorEvent));
                return;
            }

            if (!IsEventTypeConfigured(eventImage.EventType, GetServiceLevelConfig(eventImage.Level)))
            {
                Logger.Info($"Event with type {eventImage.EventType} is not configured.", nameof(HandleDetectorEvent));
                return;
            }

            // The prefix is searched anywhere in the reference, and everything before it is
            // dropped. "dir/PWI_x.jpg" leaves "PWI_x.jpg" to be matched against imagePattern and
            // passed on as the media id.
            var relevantIndex = eventImage.ImageReference.IndexOf("PWI");

            // If "PWI" is not found or EventId is invalid, skip processing
            if (relevantIndex < 0 || !eventImage.EventId.HasValue)
            {
                Logger.Debug($"Invalid Media Reference or EventId: {eventImage.ImageReference}, EventId: {eventImage.EventId}", nameof(HandleDetectorEvent));
                return;
            }

            var relevantPart = eventImage.ImageReference.Substring(relevantIndex);
            Logger.Debug($"Extracted relevant part from ImageReference: {relevantPart}", nameof(HandleDetectorEvent));

            // Only references ending in ".jpg" continue. Anything else, including video
            // references, ends processing here, even though the log mentions trying a video
            // pattern.
            if (!imagePattern.Match(relevantPart).Success)
            {
                Logger.Debug($"Image pattern did not match. Trying video pattern. event id : {eventImage.EventId} -- ImageReference : {eventImage.ImageReference}", nameof(HandleDetectorEvent));

                return;
            }

            // Fetch detection unit using cached logic with fallback

            if (eventImage.Header.DeviceId <= 0)
            {
                Logger.Debug($"DeviceId not found: {relevantPart}", nameof(HandleDetectorEvent));
                return;
            }

            var detectionUnitId = eventImage.Header.DeviceId.ToString();

            Logger.Debug($"Retrieving detection unit for ExternalId: {detectionUnitId}", nameof(HandleDetectorEvent));

            var detectionUnit = GetDetectionUnit(detectionUnitId);

            if (detectionUnit == null)
            {
                Logger.Info($"Unknown Detection Unit for ExternalId: {detectionUnitId}", nameof(HandleDetectorEvent));
                return;
            }

            // Event Processing
            var uniqueEventId = $"{detectionUnit.Id}{eventImage.EventId}";
            var eventHash = GenerateEventHash(uniqueEventId);
            Logger.Debug($"Generated event hash: {eventHash} for EventId: {uniqueEventId}", nameof(HandleDetectorEvent));

            // Check for duplicate events
            if (!memoryManager.TryAddProcessedEvent(uniqueEventId)) // Duplicate detected
            {
                Logger.Info($"Duplicate event skipped: EventHash {eventHash}", nameof(HandleDetectorEvent));
                return;
            }

            // Process new event
            ProcessEvent(eventImage, detectionUnit, uniqueEventId, relevantPart);
        }

        /// <summary>
        ///     Retrieves the detection unit, video-based detection unit, or camera based on the provided ID.
        /// </summary>
        /// <param name="detectionUnitExternalId"></param>
        /// <returns>The object of type <see cref="AssetDto" />. Otherwise null.</returns>
        private AssetDto GetDetectionUnit(string detectionUnitExternalId)
        {
             
            // The lookups run in order: detection unit, then video-based incident detector, then
            // camera. The first non-null result wins, so an ExternalId shared across kinds
            // resolves to the detection unit.
            return detectorsCache.GetDetectionUnitByExternalId(detectionUnitExternalId) 
                
                ?? detectorsCache.GetVideoBasedIncidentDetectorByExternalId(detectionUnitExternalId)
                ?? detectorsCache.GetCameraByExternalId(detectionUnitExternalId);
        }

        /// <summary>
        ///     Processes an event by preparing it with relevant details and saving it to the event cache.
        /// </summary>
        /// <param name="eventImage">EventImage object received from TCP Event and Video service</param>
        /// <param name="detectionUnit">DetectionUnit entity</param>
        /// <param name="uniqueEventId">EventUuid generated from FluxResponse</param>
        /// <param name="mediaReference">MediaReference to access media content from TCP event and video service</param>
        private void ProcessEvent(EventImage eventImage, AssetDto detectionUnit, string uniqueEventId, string mediaReference)
        {
            // A whitespace id cannot actually reach this method from HandleDetectorEvent,
            // because uniqueEventId always contains the unit id and the EventId.
            try
            {
                var omniaEvent = new Event();

                if (!string.IsNullOrWhiteSpace(uniqueEventId))
                {
                    PrepareEvent(omniaEvent, eventImage, detectionUnit, uniqueEventId, mediaReference, eventImage.EventType, true);
                    eventsCache.SetEvent(omniaEvent);
                    Logger.Info(
                        $"✔️ Event with EventId {omniaEvent.Parameters?.FirstOrDefault(p => p.Key == "Uuid")?.Value} saved on events cache",
                        nameof(ProcessEvent));
                }
                else
                {
                    Logger.Error("uniqueEventId is null : " + uniqueEventId, nameof(ProcessEvent));
                    return;
                }
            }

            catch (Exception ex)
            {
                Logger.Error($"Error processing event: {ex.Message}", ex, nameof(ProcessEvent));
            }
        }

        private int GenerateEventHash(string uniqueEventId)
        {
            // Adding 391 shifts the hash but does not change collisions, because two ids with the
            // same string hash still collide. string.GetHashCode is randomized per process on .NET
            // Core, so these hashes are only comparable within one run, and the set empties on
            // restart.
            return 391 + (uniqueEventId?.GetHashCode() ?? 0); // Prime number base for better distribution
        }

        /// <summary>
        ///     Prepares an event object with detailed information based on the provided parameters.
        /// </summary>
        /// <param name="omniaEvent">OMNIA Event object</param>
        /// <param name="eventImage">EventImage object received from tcp event and video impl (flux)</param>
        /// <param name="detectionUnit">DetectionUnit entity</param>
        /// <param name="uniqueEventId">EventUuid generated from FluxResponse</param>
        /// <param name="mediaReference">MediaReference to access media content from TCP event and video impl service</param>
        /// <param name="eventType"></param>
        /// <param name="isImage"></param>
        private void PrepareEvent(Event omniaEvent, EventImage eventImage, AssetDto detectionUnit, string uniqueEventId,
            string mediaReference, FluxEventType eventType, bool isImage)
        {
            try
            {
                // Build description string efficiently
                var eventIdPart = $"EventId:{eventImage.EventId}";
                var detUnitPart = $"DetectionUnitId:{detectionUnit.Id}|DetectionUnitName:{detectionUnit.Description}";
                // Zero or negative zone values are left out of the description completely.
                var zoneIdPart = eventImage.ZoneId > 0 ? $"|ZoneId:{eventImage.ZoneId}" : "";
                var zoneRefPart = eventImage.ZoneReference > 0 ? $"|ZoneRef:{eventImage.ZoneReference}" : "";

                // TrimEnd only trims zoneRefPart, which never ends in '|'. With ZoneId 5 and
                // ZoneRef 0 the result is "Flux -
                // EventId:7|DetectionUnitId:..|DetectionUnitName:..|ZoneId:5".
                var desc = $"Flux - {eventIdPart}|{detUnitPart}{zoneIdPart}{zoneRefPart.TrimEnd('|')}";

                omniaEvent.Parameters = new List<EventParameter>
                {
                    new EventParameter("Origin", "Alert"),
                    new EventParameter("Uuid", uniqueEventId)

                };

                var misticEventType = (int)eventType;
                if (eventType == FluxEventType.ServiceLevelX)
                {
                    // The level's config id, as IsEventTypeConfigured matched it.
                    misticEventType = GetServiceLevelConfig(eventImage.Level);
                }

                MapEventWithMistic(omniaEvent, misticEventType);

                if (eventType == FluxEventType.ServiceLevelX)
                {
                    // Service level must be obtained where available
                    GetServiceLevel(omniaEvent, eventImage.Level);
                }

                // Set user information with fallback to admin
                omniaEvent.CreatorUserName = !string.IsNullOrWhiteSpace(adapterConfig.CreatorUser) ? adapterConfig.CreatorUser : "admin";
                omniaEvent.ValidatorUserName = !string.IsNullOrWhiteSpace(adapterConfig.ValidatorUser) ? adapterConfig.ValidatorUser : "admin";

                // Initialize and populate event properties
                omniaEvent.Description = desc; // Details to be set in the Description property of the Event
                omniaEvent.IsReadOnly = false;
                omniaEvent.IncidentAttributes = new OmniaServer.DataLayer.V4.Events.Situation { LanesBitmask = "1" };
                // Events reaching here have already passed the Active check, so this always gives
                // "A".
                omniaEvent.Status = new EventStatus { Id = GetEventStatus(eventImage.Active) }; // Set OMNIA status based on EventState.

                omniaEvent.StartTime = new EventStartTime { Value = eventImage.Header.Timestamp };

                omniaEvent.UpdateTime = new EventUpdateTime { Value = Clock.Now.ToUniversalTime() };

                omniaEvent.Details.Add(desc); // Add all details to the Details collection of the Event

                omniaEvent.Source = new EventSource
                {
                    Processor = !string.IsNullOrWhiteSpace(adapterConfig.Source) ? adapterConfig.Source : "Flux",
                    Delegate = !string.IsNullOrWhiteSpace(adapterConfig.Delegate) ? adapterConfig.Delegate : "Unassigned"
                };
                // Properly handle geometry fields
                if (detectionUnit.Geometry != null)
                {
                    // The Geometry is collapsed to one point and then wrapped as a
                    // single-coordinate line string, in longitude, latitude order.
                    var point = detectionUnit.Geometry.GetPoint();

                    omniaEvent.Location = new EventLocation
                    {
                        Type = "Geometry",
                        Geometry = new GeoLineString
                        {
                            Coordinates = new List<List<double>>
                                {
                                    new List<double> { point.Longitude, point.Latitude }
                                }
                        }
                    };
                }
                else
                {
                    // Default location if geometry is null
                    omniaEvent.Location = new EventLocation
                    {
                        Type = "Geometry",
                        Geometry = new GeoLineString
                        {
                            Coordinates = new List<List<double>>
                                {
                                    new List<double> { -74.006000, 40.712800 }
                                }
                        }
                    };
                }


                // Retrieve media content and add to attachments if available
                var attachments = RetrieveMediaContentAsync(mediaReference).Result;

                if (!string.IsNullOrEmpty(eventImage.VideoReference))
                {
                    // Handle possible null from RetrieveMediaContentAsync
                    var eventAttachment = new EventAttachment()
                    {
                        Name = $"{restConfig.BaseAddress}:8080/tms-flux/{eventImage.VideoReference}",
                        Content = string.Empty
                    };

                    if (attachments == null)
                    {
                        attachments = new List<EventAttachment>();
                    }

                    if (eventAttachment != null)
                    {
                        attachments.Add(eventAttachment);
                    }
                }

                if (attachments != null && attachments.Count > 0)
                {
                    // This assumes the Attachments collection is created by Event itself, since it
                    // is never assigned here. The same assumption applies to Details and Notes.
                    omniaEvent.Attachments.AddRange(attachments);
                }
            }
            catch (Exception ex)
            {
                Logger.Error($"Error preparing event with detection unit id {eventImage.Header.DeviceId}: {ex.Message}",
                    nameof(PrepareEvent));
                throw;
            }
        }

        private bool IsEventTypeConfigured(FluxEventType eventType, int serviceLevelConfigId)
        {
            if (eventType != FluxEventType.ServiceLevelX)
                return adapterConfig.EventTypeConfig.Any(x => x.FluxType == (int)eventType && x.Enabled);
            return adapterConfig.EventTypeConfig
                .Any(x => x.FluxType == serviceLevelConfigId && x.Enabled);
        }

        /// <summary>
        ///     Retrieves the event status for OMNIA based on the event state.
        /// </summary>
        /// <param name="eventActive"></param>
        /// <returns>Indicates the status of the event.</returns>
        private static string GetEventStatus(bool? eventActive)
        {
            // A null or false value gives "T", and only true gives "A".
            if (!eventActive.HasValue || !eventActive.Value)
            {
                return "T";
            }

            return "A";


        }

        /// <summary>
        ///     Retrieves the service level for the given event based on the level ID.
        /// </summary>
        /// <param name="omniaEvent">The event object to update with the service level.</param>
        /// <param name="levelId">
        ///     The level ID for which to retrieve the service level. This parameter is optional, and if null,
        ///     default handling will occur.
        /// </param>
        /// <returns>
        ///     The updated event object with the service level set, or the original object if the level ID is null or
        ///     unsupported.
        /// </returns>

        private Event GetServiceLevel(Event omniaEvent, int? levelId)
        {
            // The level is only written as a note. It has no effect on classification or category.
            if (levelId.HasValue)
            {
                omniaEvent.Notes.Add($"Flux event service level {levelId.Value}");
            }
            else
            {
                Logger.Error("Required service level not found.", nameof(GetServiceLevel));
            }

            return omniaEvent;
        }

        /// <summary>
        /// This maps levels 1 to 4 onto 101 to 104. Any other level, including 0, falls back to
        /// 101.
        /// </summary>
        private int GetServiceLevelConfig(int levelId)
        {
            switch (levelId)
            {
                case 1:
                    return (int)FluxEventType.ServiceLevel1;
                case 2:
                    return (int)FluxEventType.ServiceLevel2;
                case 3:
                    return (int)FluxEventType.ServiceLevel3;
                case 4:
                    return (int)FluxEventType.ServiceLevel4;
                default:
                    return (int)FluxEventType.ServiceLevel1;
            }
        }

        private void MapEventWithMistic(Event omniaEvent, int eventType)
        {
            // This takes the first entry for the type even if that entry is disabled. When no
            // entry exists, the fixed fallback below is used: classification "8", type 103,
            // subtype 1000.
            var selectedEventCategory = adapterConfig.EventTypeConfig.FirstOrDefault(x => x.FluxType == eventType);

            if (selectedEventCategory != null)
            {
                omniaEvent.Classification = new EventClassification { Id = selectedEventCategory.Severity.ToString() };
                omniaEvent.Category = new EventCategory
                {
                    Type = new EventType { Id = selectedEventCategory.Type },
                    Subtype = new EventSubType { Id = selectedEventCategory.SubType }
                };
            }
            else
            {
                omniaEvent.Classification = new EventClassification { Id = "8" };
                omniaEvent.Category = new EventCategory
                {
                    Type = new EventType { Id = 103 }, Subtype = new EventSubType { Id = 1000 }
                };
            }
        }

        /// <summary>
        ///     Retrieves media content asynchronously using the specified media reference.
        /// </summary>
        /// <param name="mediaReference">The media reference to use to retrieve the media content.</param>
        /// <returns>The media content as a list of event attachments if successful, or null if retrieval fails.</returns>
        public async Task<List<EventAttachment>> RetrieveMediaContentAsync(string mediaReference)
        {
            try
            {
                // A new HttpClient is created and disposed on every call, so under a high event
                // rate sockets can pile up in TIME_WAIT.
                using (var client = new HttpClient
                {
                    BaseAddress = new Uri($"http://{tcpClientConfiguration.Server}:8080/")
                })
                {
                    // mediaReference is inserted into the query without URL encoding.
                    var response = await client.GetAsync($"tms-flux/media/eventImage.jsp?eventImageId={mediaReference}");

                    if (!response.IsSuccessStatusCode)
                    {
                        var statusCode = response.StatusCode;
                        var content = await response.Content.ReadAsStringAsync();
                        Logger.Info($"Unable to get media. Status code: {statusCode}, Content: {content}",
                            nameof(RetrieveMediaContentAsync));
                        // Returning null instead of throwing means the event is still created,
                        // just without the image.
                        return null; // Return null on failure
                    }

                    var mediaByteArray = await response.Content.ReadAsByteArrayAsync();
                    // The image bytes are stored as base64, which adds about a third in size: a 30
                    // 000-byte JPEG becomes 40 000 characters.
                    var mediaBase64 = Convert.ToBase64String(mediaByteArray);
                    var attachments = new List<EventAttachment>()
                        {
                         new EventAttachment
                         {
                            Content = mediaBase64,
                            Name = mediaReference
                         }

                        };

                    return attachments;
                }
            }
            catch (Exception ex)
            {
                Logger.Error($"Error retrieving media content: {ex.Message}", nameof(RetrieveMediaContentAsync));
                return null; // Return null on exception
            }
        }
    }
}
