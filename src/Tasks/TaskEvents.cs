/*
 * Turns decoded detector messages from the flux TCP link into event and alarm records for the
 * Omnia caches. A timer tick flushes the events and alarm caches, attaches the TCP message and
 * error handlers, and connects. Each decoded response that carries a media reference then reaches
 * HandleDetectorEvent. That method pulls an image file name out of the reference and finds the
 * sending device in the status map. For the incident types it lists, it builds an Event with the
 * image fetched over HTTP; every other type opens or closes diagnostic alarms. All building and
 * cache writes for one response run under a single lock object owned by this instance.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using OmniaServer.DataLayer.V3.Events;
using EventsV4 = OmniaServer.DataLayer.V4.Events;
using OmniaServer.DataLayer.V5.Events;
using Parameter = OmniaServer.DataLayer.V3.Events.Parameter;
using Event = OmniaServer.DataLayer.V5.Events.Event;
using Location = OmniaServer.DataLayer.V5.Events.Location;
using Type = OmniaServer.DataLayer.V3.Events.Type;
using Braroro.Elvovia.TC.Libs.Abstractions.Util;
using Braroro.Elvovia.TC.Libs.Messaging;
using Braroro.Elvovia.TC.Omnia.FluxAdapter.Abstractions.Data;
using Braroro.Elvovia.TC.Omnia.FluxAdapter.Config;
using Braroro.Elvovia.TC.Omnia.FluxAdapter.Data;
using Braroro.Elvovia.TC.Omnia.FluxAdapter.WorkerCache;
using Braroro.Elvovia.TC.Libs.StatusMap;
using Braroro.Elvovia.TC.Libs.Abstractions.Logging;
using Braroro.Elvovia.TC.Libs.DataModels;
using Braroro.Elvovia.TC.Libs.MicroserviceChassis;
using Braroro.Elvovia.TC.Libs.Abstractions.TcpClient;
using Braroro.Elvovia.TC.Omnia.AlarmManagerClient;
using Braroro.Elvovia.TC.Libs.TcpClient.NetCoreServer.Config;
using Braroro.Elvovia.TC.Libs.Abstractions;
using Braroro.Elvovia.TC.Libs.DataModels.Geography;
using Braroro.Elvovia.TC.Libs.Abstractions.SpatialReference;
using Braroro.Italia.TC.Libs.GeoJson;
using System.Net.Http;
using System.Text.RegularExpressions;

namespace Braroro.Elvovia.TC.Omnia.FluxAdapter.Tasks
{
    /// <summary>
    /// Timer-driven task service configured through ITaskEventConfig. The base class supplies
    /// config, tcpClient, statusMap and Logger, which are used throughout.
    /// </summary>
    public class TaskEvents : TaskServiceBase<ITaskEventConfig>
    {
        #region Private Constants

        /// <summary>
        /// Parameter key under which each diagnostic alarm stores the flux event type as text.
        /// CloseAllDiagnosticAlarmsDifferentThanCurrent later compares parameter values against
        /// that same text.
        /// </summary>
        private const string DIAGNOSTIC_ALARM_DETAILS = "Details";
        /// <summary>
        /// Code stamped on every alarm PrepareAlarm builds, and the code that selects which opened
        /// alarms may be closed.
        /// </summary>
        private const string DIAGNOSTIC_ALARM_CODE = "DIAGNOSTIC";

        #endregion

        #region Private readonly fields

        /// <summary>
        /// Serialises event and alarm building and cache writes in HandleDetectorEvent. The inner
        /// lock on this same object at the event-cache write re-enters without blocking, because
        /// Monitor locks are reentrant for the thread that owns them.
        /// </summary>
        private readonly object locker = new object();
        /// <summary>
        /// Receives built events through SetEvent and is flushed on each timer tick.
        /// </summary>
        private readonly IEventsCache eventsCache;
        protected readonly IRequestHistoryDataDbRepository eventHistoryRepository;
        private readonly IFluxEventConfig adapterConfig;
        /// <summary>
        /// Receives new and closed diagnostic alarms, and is flushed on each tick with
        /// config.QueueAlarm.
        /// </summary>
        private readonly IAlarmCache alarmCache;
        /// <summary>
        /// Queried for a device's currently opened alarms when an inactive diagnostic response
        /// arrives.
        /// </summary>
        private readonly IAlarmManagerClient alarmManagerClient;
        /// <summary>
        /// Its Server value supplies the host for the HTTP image download on port 8080.
        /// </summary>
        private readonly ITcpClientConfiguration tcpClientConfiguration;
        #endregion

        #region Private fields

        private TimeSpan maxTimeSpanNoInfo;

        #endregion
        #region ctor

        /// <summary>
        /// Dependencies not passed to the base class are checked here. A null argument throws
        /// ArgumentNullException naming that parameter.
        /// </summary>
        public TaskEvents(
       IMessageBroker messageBroker,
       ITcpClient tcpClient,
       ITaskEventConfig configuration,
       IStatusMap statusMap,
       IAssetDbRepository assetDbRepository,
       IEventsCache eventsCache,
       IRequestHistoryDataDbRepository eventHistoryRepository,
       IFluxEventConfig adapterConfig,
       IAlarmCache alarmCache,
       IAlarmManagerClient alarmManagerClient,
       ITcpClientConfiguration tcpClientConfiguration
          ): base(configuration, tcpClient, messageBroker, statusMap, assetDbRepository)
        {
            this.eventHistoryRepository = eventHistoryRepository ?? throw new ArgumentNullException(nameof(eventHistoryRepository));
            this.eventsCache = eventsCache ?? throw new ArgumentNullException(nameof(eventsCache));
            this.adapterConfig = adapterConfig ?? throw new ArgumentNullException(nameof(adapterConfig));
            this.alarmCache = alarmCache ?? throw new ArgumentNullException(nameof(alarmCache));
            this.alarmManagerClient = alarmManagerClient ?? throw new ArgumentNullException(nameof(alarmManagerClient));
            this.tcpClientConfiguration = tcpClientConfiguration ?? throw new ArgumentNullException(nameof(tcpClientConfiguration));
        }
        #endregion


        #region Protected Methods

        /// <summary>
        /// When the task is disabled, this returns at once without starting the timer, so
        /// OnTimerElapsed never runs. Otherwise the timer starts first. The base call's task is not
        /// awaited, so this method completes immediately either way.
        /// </summary>
        protected override Task ExecuteAsync(CancellationToken cancellationToken)
        {
            if (!config.Enabled) { return Task.CompletedTask; }
            // to START timer
            StartTimer(config.Timer);
            // will execute source code with alert source so that we can handle all actions later 
            base.ExecuteAsync(cancellationToken);
            return Task.CompletedTask;
        }
        #endregion

        #region TimerEvents
        /// <summary>
        /// Each tick flushes both caches first. It then attaches the TCP handlers before calling
        /// Connect, so responses arriving right after the connection is made already have a
        /// handler.
        /// </summary>
        protected override void OnTimerElapsed(object state)
        {
            eventsCache.Flush();
            alarmCache.Flush(config.QueueAlarm);
            // will handle media handle etc
            Logger.Info("Send REQUEST_EVENT_DATA_HISTORY");
            // Handle msg from flux
            tcpClient.MessageReceived += TcpMessageReceived;
            // Handle tcp socket error
            tcpClient.SocketError += TcpSocketError;
            // if not connected start
            tcpClient.Connect();

            Logger.Info("Work done.");
        }



        #endregion


        #region MessageBusEvents

        #region OnFluxResponse
        /// <summary>
        /// Event received on <see cref="TcpMessageReceived"/>
        /// </summary>
        /// retrieve all decoded data from the VC FC module  
        /// <param name="fluxResponse">Data that has been decoded from the flux</param>
        protected override void OnFluxResponse(FluxResponse fluxResponse)
        {
            // Responses whose media reference is null, empty or whitespace are ignored, so only
            // those carrying an image reference can become events or alarms.
            if (!string.IsNullOrWhiteSpace(fluxResponse.MediaReference))
            {
                HandleDetectorEvent(fluxResponse);
            }
        }

        /// <summary>
        /// Checks run in this order: the media reference must contain "PWI", then EventId must be
        /// set. If either fails, it logs at debug level and returns before any regex or asset
        /// lookup.
        /// </summary>
        private void HandleDetectorEvent(FluxResponse fluxResponse)
        {
            int startIndex = fluxResponse.MediaReference.IndexOf("PWI");

            Logger.Info(string.Format("Event Type is: {0} ", fluxResponse.EventType));
            if (startIndex < 0)
            {
                Logger.Debug("No 'PWI' found: " + fluxResponse.MediaReference);
                return;
            }
            if (!fluxResponse.EventId.HasValue)
            {
                Logger.Debug("No 'Event Id' found: " + fluxResponse.MediaReference);
                return;
            }
            // Matching starts at the first "PWI", so any prefix in front of it, such as a path, is
            // dropped.
            string substringAfterPWI = fluxResponse.MediaReference.Substring(startIndex);
            // The pattern is a two-digit code, a date and time with milliseconds, a four-digit
            // number, then .jpg. For example, PWI_07_20240205T120911.800_0017.jpg matches, and
            // that whole text becomes imageName.
            string twoDigitCodePattern = @"PWI_(\d{2})_(\d{4})(\d{2})(\d{2})T(\d{2})(\d{2})(\d{2})\.(\d{3})_(\d{4})\.jpg";
            // Fallback for a three-digit code. Because the searched text begins with "PWI", the
            // optional P is normally present anyway. Neither pattern is anchored, so a match may
            // also start further into the text.
            string threeDigitCodePattern = @"(P)?WI_(\d{3})_(\d{4})(\d{2})(\d{2})T(\d{2})(\d{2})(\d{2})\.(\d{3})_(\d{4})\.jpg";
            Match match = Regex.Match(substringAfterPWI, twoDigitCodePattern);
            if (!match.Success)
            {
                match = Regex.Match(substringAfterPWI, threeDigitCodePattern);
            }
            if (match.Success)
            {
                // Group 0 is the whole matched file name. It serves both as the download id and as
                // the event note.
                string imageName = match.Groups[0].Value;
                // The device is identified by DeviceId turned into a string and compared with each
                // asset's ExternalId.
                string detectionunitexternalId = fluxResponse.DeviceId.ToString();
                FluxEventType eventType = (FluxEventType)fluxResponse.EventType;
                // Lookup goes DetectionUnit, then VideoBasedIncidentDetector, then Camera, all
                // under config.FluxSystemUID. The first asset whose ExternalId matches is used. If
                // none of the three kinds has it, the response is logged and dropped.
                Asset? detectionunit = statusMap.Asset.GetAll(new SystemKey(AssetType.DetectionUnit, config.FluxSystemUID)).ToList()
                    .Where(x => x.ExternalId == detectionunitexternalId).FirstOrDefault();
                if (detectionunit is null)
                {
                    //Check if it is virtual detector
                    Logger.Info("Unknown Detectionunit " + detectionunitexternalId + " " + config.FluxSystemUID);
                    detectionunit = statusMap.Asset.GetAll(new SystemKey(AssetType.VideoBasedIncidentDetector, config.FluxSystemUID)).ToList()
                    .Where(x => x.ExternalId == detectionunitexternalId).FirstOrDefault();
                    if (detectionunit is null)
                    {
                        Logger.Info("Unknown VideoBasedIncidentDetector " + detectionunitexternalId + " " + config.FluxSystemUID);
                        // Check if its a camera.
                        detectionunit = statusMap.Asset.GetAll(new SystemKey(AssetType.Camera, config.FluxSystemUID)).ToList()
                       .Where(x => x.ExternalId == detectionunitexternalId).FirstOrDefault();
                        if (detectionunit is null)
                        {
                            Logger.Info("Unknown Camera " + detectionunitexternalId + " " + config.FluxSystemUID);
                            return;
                        }
                    }
                }

                // We have to mount the event and save to the queue     
                Logger.Info(string.Format(" Camera with detection unit id : {0} with event active =  {1}", detectionunitexternalId, fluxResponse.Active));
                // Responses handled on different threads serialise here, so one response's event
                // or alarm building and cache updates never interleave with another's.
                lock (locker)
                {
                    // Create all possible objects, this will become handy later on, when we will know what type of event it is
                    Event eventObj = new Event();
                    // Both objects are created for every response, but the switch fills at most
                    // one of them. An unfilled alertObj has no AssociatedAsset, so the alarm cache
                    // step after the switch skips it.
                    Alarm alertObj = new Alarm();

                    // The event location is a one-point line string in longitude, latitude order,
                    // taken from the asset's geometry point.
                    if (detectionunit.Geometry != null)
                    {
                        IGeographyPoint geoPoint = detectionunit.Geometry.GetPoint();
                        eventObj.Location = new Location
                        {
                            Type = "Geometry",
                            Geometry = new GeoLineString
                            {
                                Coordinates = new List<List<double>>
                                {
                                    new List<double>() { geoPoint.Longitude,geoPoint.Latitude }
                                }
                            }
                        };
                    }
                    else
                    {
                        // Assets without geometry get this fixed coordinate pair instead, so the
                        // event location is never left null.
                        eventObj.Location = new Location
                        {
                            Type = "Geometry",
                            Geometry = new GeoLineString
                            {
                                Coordinates = new List<List<double>>
                                {
                                    new List<double>(){ -74.0060, 40.7128 }
                                }
                            }
                        };
                    }

                    Logger.Info(
                   $"Flux says ResponseType : {fluxResponse.ResponseType} " +
                   $"EventType {fluxResponse.EventType} " +
                   $"EventId {fluxResponse.EventId} " +
                   $"Active {fluxResponse.Active}  " +
                   $"Timestamp {fluxResponse.Timestamp} " +
                   $"BeginTimestamp {fluxResponse.BeginTimestamp} " +
                   $"EndTimestamp {fluxResponse.EndTimestamp}"
                   );
                    // The listed incident types become events. Every other event type is handled
                    // as a diagnostic alarm.
                    switch (eventType)
                    {
                        case FluxEventType.ServiceLevelX:
                        case FluxEventType.StoppedVehicle:
                        case FluxEventType.InverseDirection:
                        case FluxEventType.Smoke:
                        case FluxEventType.Pedestrian:
                        case FluxEventType.FallenObject:
                        case FluxEventType.UnderSpeed:
                        case FluxEventType.NightmodeEvent:
                            #region
                            PrepareEvent(eventObj, fluxResponse, detectionunit, imageName, eventType);

                            // Reached only if PrepareEvent returned normally, because PrepareEvent
                            // rethrows any exception.
                            lock (locker) { eventsCache.SetEvent(eventObj); }
                            #endregion
                            // Reads back the Uuid parameter that PrepareEvent set from EventId.
                            Logger.Info("Event with event id " + eventObj.Parameters?.FirstOrDefault(p => p.Key == "Uuid")?.Value + " saved on events Cache");
                            break;
                        default:
                            #region handle alarms
                            // An active response opens a new alarm. Both false and null fall to
                            // the else branch, which closes the device's other diagnostic alarms
                            // instead.
                            if (fluxResponse.Active == true)
                            {
                                PrepareAlarm(alertObj, fluxResponse, (long)fluxResponse.EventId, detectionunit);
                            }
                            else
                            {
                                // EventType is passed as the same string PrepareAlarm stores under
                                // Details, so the closing filter compares like with like.
                                CloseAllDiagnosticAlarmsDifferentThanCurrent(detectionunit, fluxResponse.EventType.ToString());
                            }
                            #endregion
                            break;
                    }

                    // Save for future reference
                    // save in cache
                    if (fluxResponse.Active == true && !string.IsNullOrWhiteSpace(alertObj.AssociatedAsset))
                    {
                        // Only active alarm responses whose PrepareAlarm set AssociatedAsset reach
                        // this write. Event-type responses and inactive ones leave alertObj empty
                        // and skip it.
                        alarmCache.SetAlarm(alertObj);
                        Logger.Info("Alarm with event id " + alertObj.ExternalId + " saved on alarms cache");
                    }
                }
            }
            else
            {
                // Reached when neither file-name pattern matches. Nothing is built or cached for
                // this response.
                Logger.Info("No match found for the provided string format.");
            }
        }

        /// <summary>
        /// Fills omniaEvent in place: image attachment, classification from configuration, notes,
        /// description, status, times, parameters and source.
        /// </summary>
        private void PrepareEvent(Event omniaEvent, FluxResponse fluxResponse, Asset detectionunit, string? imageName, FluxEventType eventType)
        {
            // Any exception while building the event is logged and rethrown, so the caller does
            // not cache a half-built event.
            try
            {
                // Try to get media from  /tms-flux/media/eventImage.jsp?eventImageId=DL7_P040_20240205T120911.80_30177.jpg
                // Get the media from the flux server and the value of eventImageId from media reference
                // Pass this value in function and get it

                RetrieveMediaContentAsync(omniaEvent,imageName).GetAwaiter().GetResult();

                // The image download above blocks until it finishes. It logs and swallows its own
                // failures, so the event is still built without an attachment when the fetch
                // fails.
                MapEventWithMistic(omniaEvent, (int)eventType);
                // Only ServiceLevelX adds extra data: a note carrying the reported level.
                switch (eventType)
                {
                    case FluxEventType.ServiceLevelX:
                        GetServiceLevel(omniaEvent, fluxResponse.Level);
                        break;
                }
                // The image name is added as a note after any service-level note.
                omniaEvent.Notes.Add(imageName);
                // PrepareEvent
                omniaEvent.CreatorUserName = adapterConfig.CreatorUser;
                omniaEvent.ValidatorUserName = adapterConfig.ValidatorUser;
                // Zone id and zone reference appear only when each is present and greater than
                // zero. Otherwise blank padding takes their place in the text.
                omniaEvent.Description = ($" ⚠️ EventId: {fluxResponse.EventId}" +
                    $"   🛠️ DetectionUnit id:{detectionunit.Id}" +
                    $"  🛠️ Device name:{detectionunit.Description}" +
                    $"  ✔️ Is Active ={fluxResponse.Active}" +
                    $"  With event details :{imageName}" +
                    $"  {(fluxResponse.ZoneId != null && fluxResponse.ZoneId > 0 ? $"ZoneId: {fluxResponse.ZoneId}" : "  ")}" +
                    $"{(fluxResponse.ZoneReference != null && fluxResponse.ZoneReference > 0 ? $"ZoneRef: {fluxResponse.ZoneReference}" : "   ")}");
                omniaEvent.IncidentAttributes = new EventsV4.Situation();
                // Status comes from the nullable Active flag through GetEventStatus.
                omniaEvent.Status = new EventsV4.Status { Id = GetEventStatus(fluxResponse.Active) };
                omniaEvent.StartTime = new StartTime { Value = fluxResponse.Timestamp };
                // version 5 oftborn link closed events

                if (fluxResponse.Active != null)
                {
                    // EndTime is set only for an explicitly inactive response. Active events and
                    // those with an unknown state get no end time.
                    if (fluxResponse.Active == false)
                    {
                        omniaEvent.EndTime = new EndTime { Value = fluxResponse.EndTimestamp };
                    };
                };

                // The update time is the current clock value converted to UTC.
                omniaEvent.UpdateTime = new UpdateTime { Value = Clock.Now.ToUniversalTime() };
                // add origin parameter to event
                List<Parameter> eventParameters = new List<Parameter>
                    {
                        new Parameter("Origin", "Alert"),
                        new Parameter("Uuid", fluxResponse.EventId.ToString()),
                    };
                
                // Origin and Uuid replace any parameters already on the event. Uuid carries the
                // flux EventId, which the caller reads back for its log line.
                omniaEvent.Parameters = eventParameters;
                omniaEvent.Source = new Source
                {
                    Processor = adapterConfig.Source,
                    Delegate = adapterConfig.Delegate,
                };
            }
            catch (Exception e)
            {
                // Rethrowing leaves HandleDetectorEvent's switch, which also releases locker.
                // Nothing from this response reaches the events cache.
                Logger.Error($"Error PrepareEvent flux detection unit id  {fluxResponse.DeviceId} _ {e.Message}");
                throw;
            }

        }

            /// <summary>
            /// Maps the nullable active flag to a status id: true gives "A", false gives "T", and
            /// null falls through to "C".
            /// </summary>
            public static string GetEventStatus(bool? eventActive)
        {
            if (eventActive == true)
            {
                // Open event

                return "A";
            }
            if (eventActive == false)
            {
                // Closed event
                return "T";
            }
            return "C";
        }
        private void MapEventWithMistic(Event omniaEvent, int eventType)
        {

           
            // Severity, type and subtype each come from the first EventTypeConfig entry whose
            // FluxType equals the numeric event type. The result is used directly, so every event
            // type that reaches PrepareEvent needs a configured entry.
            omniaEvent.Classification = new Classification { Id = adapterConfig.EventTypeConfig.Where(x => x.FluxType == eventType).FirstOrDefault().Severity.ToString() };
            omniaEvent.Category = new Category
            {
                Type = new Type { Id = adapterConfig.EventTypeConfig.Where(x => x.FluxType == eventType).FirstOrDefault().Type },
                Subtype = new Subtype { Id = adapterConfig.EventTypeConfig.Where(x => x.FluxType == eventType).FirstOrDefault().SubType }
            };
        }

        /// <summary>
        /// Returns the event it was given in both cases. A missing level only logs an error and
        /// adds no note.
        /// </summary>
        protected Event? GetServiceLevel(Event omniaEvent, int? levelId)
        {
            if (levelId is null)
            {
                Logger.Error("Required service level not founded");
                return omniaEvent;
            }
            else {

                omniaEvent.Notes.Add("Flux event service level " + levelId.Value.ToString());
                return omniaEvent;
            }
           
        }
        /// <summary>
        /// Fills the passed alarm in place and also returns it. Each call gets a fresh random Uid,
        /// while ExternalId holds the flux EventId.
        /// </summary>
        private Alarm PrepareAlarm(Alarm? alarm, FluxResponse fluxResponse, long eventId, Asset? detectionUnit)
        {
            // Set event status
            alarm.AssociatedAsset = detectionUnit.Uid;
            // Set event GUID Universal Unique Identifier
            alarm.Uid = Guid.NewGuid().ToString();

            // The description built next adds Level, ZoneId and ZoneRef only when each is set and
            // above zero. For example, EventId 5 with Level 2 and no zone gives "EventId: 5,
            // Level:2".
            alarm.ExternalId = eventId.ToString();
            // Set description
            alarm.Description =
                   $"EventId: {eventId}" +
                   $"{(fluxResponse.Level != null && fluxResponse.Level > 0 ? $", Level:{fluxResponse.Level}" : "")}" +
                   $"{(fluxResponse.ZoneId != null && fluxResponse.ZoneId > 0 ? $", ZoneId:{fluxResponse.ZoneId}" : "")}" +
                   $"{(fluxResponse.ZoneReference != null && fluxResponse.ZoneReference > 0 ? $", ZoneRef: {fluxResponse.ZoneReference}" : "")}";

            alarm.StartTime = fluxResponse.Timestamp;
            // A new alarm starts open, with no end time.
            alarm.EndTime = null;
            alarm.Code = DIAGNOSTIC_ALARM_CODE;
            alarm.Parameters = new List<Braroro.Elvovia.TC.Libs.DataModels.Parameter>
                    {
                        new Braroro.Elvovia.TC.Libs.DataModels.Parameter
                        {
                            // The event type stored here is the value the closing filter later
                            // compares against.
                            Key = DIAGNOSTIC_ALARM_DETAILS,
                            Value = fluxResponse.EventType.ToString()
                        }
                    };
            return alarm;
        }

        /// <summary>
        /// Sets EndTime on the device's matching opened diagnostic alarms and hands them to
        /// alarmCache. Any failure is logged and swallowed, so an inactive response never throws
        /// out of HandleDetectorEvent.
        /// </summary>
        private void CloseAllDiagnosticAlarmsDifferentThanCurrent(Asset? device, string alarmEventType)
        {
            try
            {
                // Devices that are null or have no Uid are skipped without logging.
                if (device != null && !string.IsNullOrWhiteSpace(device.Uid))
                {
                    // Keeps alarms with the DIAGNOSTIC code that have at least one parameter whose
                    // value differs from the given event type text.
                    var openedAlarms = alarmManagerClient.GetAlarmsToCloseCurrentOpenedAlarms(device.Uid, null, false)
                        .Where(x =>
                           x.Code == DIAGNOSTIC_ALARM_CODE && x.Parameters.Any(p => p.Value.ToString() != alarmEventType)
                        );


                    foreach (var alarm in openedAlarms)
                    {
                        // Each selected alarm gets the current clock value as its end time before
                        // being cached.
                        alarm.EndTime = Clock.Now;
                    }

                    // Nothing is written to the cache, and nothing is logged, when no alarm
                    // matched.
                    if (openedAlarms.Any())
                    {
                        alarmCache.SetAlarms(openedAlarms);
                        Logger.Debug($"{openedAlarms.Count()} Diagnostic Alarms closed for device Id={device.Id}");
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.Error($"Error closing alarm for detection unit {device?.Uid ?? "null"}: {ex.Message}");
            }
        }
        /// <summary>
        /// Downloads the event image by name and attaches it Base64-encoded. Errors and non-success
        /// responses are only logged, so callers never see an exception from here.
        /// </summary>
        public async Task RetrieveMediaContentAsync(Event omniaEvent, string mediaReference)
        {
            try
            {
                // The attachment is added to the event only after a successful response.
                Attachment attachment = new Attachment();
                // Build the API URL
                string apiUrl = "/tms-flux/media/eventImage.jsp?eventImageId=" + mediaReference;

                // Create an HttpClient instance
                using (HttpClient client = new HttpClient())
                {
                    // Set the base address of the API
                    client.BaseAddress = new Uri("http://" + tcpClientConfiguration.Server + ":8080/");

                    // Send a GET request to the API endpoint
                    HttpResponseMessage response = await client.GetAsync(apiUrl);

                    // Check if the request was successful
                    if (response.IsSuccessStatusCode)
                    {
                        // Extract and print the media content
                        string mediaContent = Convert.ToBase64String(await response.Content.ReadAsByteArrayAsync());
                        // The attachment content is the whole response body as a Base64 string.
                        attachment.Content = mediaContent;
                        // The attachment name is the image name, the same text PrepareEvent adds
                        // as a note.
                        attachment.Name = mediaReference;
                        omniaEvent.Attachments.Add(attachment);
                        Logger.Info("Content retrieved and saved successfully.");
                    }
                    else
                    {
                        // On failure, the status code and response body are logged, and the event
                        // keeps no attachment.
                        Logger.Info($"Unable to get image. Status code: {response.StatusCode}, Content: {await response.Content.ReadAsStringAsync()}");
                    }
                }
            }
            catch (Exception ex)
            {
                // Only the exception message is logged; the event goes on being built without an
                // image.
                Logger.Error("Error occurred while retrieving media content: " + ex.Message);
            }
        }
        #endregion

        #endregion


    }
}
