// Stand-in for the platform server's event model (OmniaServer.DataLayer V3/V4/V5), the
// server gateway's request types and the events-synchronization agent, which plays the platform
// server: it keeps events by their "Uuid" parameter and writes the whole set to
// <StandIns:OutputFolder>/events.json. Not the real libraries.
using Braroro.Elvovia.Libs.DependencyInjection;
using Braroro.Elvovia.TC.Libs.Abstractions.Config;
using Braroro.Elvovia.TC.Libs.Abstractions.Logging;
using Braroro.Elvovia.TC.Omnia.OmniaServerGateway.Events;
using Braroro.Elvovia.TC.Omnia.OmniaServerGateway.Events.DataModel;
using OmniaServer.DataLayer.V3.Events;
using OmniaServer.DataLayer.V5.Events;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Json;
using System.Threading.Tasks;

namespace OmniaServer.DataLayer.V3.Events
{
    public class Parameter
    {
        public Parameter() { }

        public Parameter(string key, string value) { Key = key; Value = value; }

        public string Key { get; set; }

        public string Value { get; set; }
    }

    public class Attachment
    {
        public string Name { get; set; }

        /// <summary>
        /// Base64 content, or empty for a link.
        /// </summary>
        public string Content { get; set; }
    }

    public class Classification { public string Id { get; set; } }

    public class Type { public int Id { get; set; } }

    public class Subtype { public int Id { get; set; } }

    public class Category
    {
        public Type Type { get; set; }

        public Subtype Subtype { get; set; }
    }

    public class Severity { }

    public class Details : List<string> { }

    public class Notes : List<string> { }

    public class Source
    {
        public string Processor { get; set; }

        public string Delegate { get; set; }
    }

    public class TimeBase { public DateTime Value { get; set; } }

    public class StartTime : TimeBase { }

    public class EndTime : TimeBase { }

    public class UpdateTime : TimeBase { }
}

namespace OmniaServer.DataLayer.V4.Events
{
    public class Situation { public string LanesBitmask { get; set; } }

    /// <summary>
    /// Event status: "A" active, "T" terminated.
    /// </summary>
    public class Status { public string Id { get; set; } }
}

namespace OmniaServer.DataLayer.V5.Events.Supplementary
{
    public class ViewUnit { }
}

namespace OmniaServer.DataLayer.V5.Events
{
    using OmniaServer.DataLayer.V4.Events;
    using Braroro.Italia.TC.Libs.GeoJson;

    public class Location
    {
        public string Type { get; set; }

        public GeoLineString Geometry { get; set; }
    }

    public class Event
    {
        /// <summary>
        /// The server's id of the event, given when the server stores it.
        /// </summary>
        public string Uuid { get; set; }

        public bool IsActive { get; set; }

        public List<V3.Events.Parameter> Parameters { get; set; } = new List<V3.Events.Parameter>();

        public Classification Classification { get; set; }

        public Category Category { get; set; }

        public string CreatorUserName { get; set; }

        public string ValidatorUserName { get; set; }

        public string Description { get; set; }

        public bool IsReadOnly { get; set; }

        public Situation IncidentAttributes { get; set; }

        public Status Status { get; set; }

        public StartTime StartTime { get; set; }

        public EndTime EndTime { get; set; }

        public UpdateTime UpdateTime { get; set; }

        public Details Details { get; set; } = new Details();

        public Notes Notes { get; set; } = new Notes();

        public Source Source { get; set; }

        public Location Location { get; set; }

        public List<Attachment> Attachments { get; set; } = new List<Attachment>();
    }
}

namespace Braroro.Elvovia.TC.Omnia.OmniaServerGateway.Events.DataModel
{
    public class EventTerminateOrCloseRequest
    {
        public EventTerminateOrCloseRequest(string reason, string uuid) { Reason = reason; Uuid = uuid; }

        public string Reason { get; }

        /// <summary>
        /// Server id of the event to terminate.
        /// </summary>
        public string Uuid { get; }
    }
}

namespace Braroro.Elvovia.TC.Omnia.OmniaServerGateway.Events
{
    public class EventSynchronizationResult
    {
        /// <summary>
        /// The event as it was handed in.
        /// </summary>
        public Event NewEvent { get; set; }

        public bool HasErrors => Errors.Count > 0;

        public List<string> Errors { get; } = new List<string>();
    }

    public class EventTerminationResult
    {
        public bool Success { get; set; }
    }
}

namespace Braroro.Elvovia.TC.Omnia.EventsSynchronization
{
    public interface ISynchronizerAgent
    {
        EventSynchronizationResult[] AddOrUpdate(Event[] events);

        EventTerminationResult[] Terminate(EventTerminateOrCloseRequest[] requests);

        Task<Event[]> GetServerEvents();
    }

    public class SynchronizerAgent : ISynchronizerAgent
    {
        private static readonly JsonSerializerOptions jsonOptions = new JsonSerializerOptions { WriteIndented = true };
        private readonly Dictionary<string, Event> events = new Dictionary<string, Event>();
        private readonly string outputFolder;

        public SynchronizerAgent(StandInConfig config)
        {
            outputFolder = config.OutputFolder;
        }

        public EventSynchronizationResult[] AddOrUpdate(Event[] newEvents)
        {
            lock (events)
            {
                var results = newEvents.Select(newEvent =>
                {
                    var result = new EventSynchronizationResult { NewEvent = newEvent };
                    var key = newEvent.Parameters?.FirstOrDefault(p => p.Key == "Uuid")?.Value;
                    if (string.IsNullOrWhiteSpace(key))
                    {
                        result.Errors.Add("The event has no Uuid parameter.");
                        return result;
                    }

                    var stored = JsonSerializer.Deserialize<Event>(JsonSerializer.Serialize(newEvent));
                    stored.Uuid = events.TryGetValue(key, out var existing) ? existing.Uuid : Guid.NewGuid().ToString();
                    stored.IsActive = stored.Status?.Id == "A";
                    events[key] = stored;
                    Logger.Info($"Synchronizer: event {key} stored as {stored.Uuid}");
                    return result;
                }).ToArray();
                Write();
                return results;
            }
        }

        public EventTerminationResult[] Terminate(EventTerminateOrCloseRequest[] requests)
        {
            lock (events)
            {
                var results = requests.Select(request =>
                {
                    var stored = events.Values.FirstOrDefault(e => e.Uuid == request.Uuid && e.IsActive);
                    if (stored != null)
                    {
                        stored.IsActive = false;
                        stored.Status = new OmniaServer.DataLayer.V4.Events.Status { Id = "T" };
                        stored.EndTime = new EndTime { Value = DateTime.UtcNow };
                        Logger.Info($"Synchronizer: event {request.Uuid} terminated");
                    }

                    return new EventTerminationResult { Success = stored != null };
                }).ToArray();
                Write();
                return results;
            }
        }

        public Task<Event[]> GetServerEvents()
        {
            lock (events)
            {
                return Task.FromResult(events.Values.ToArray());
            }
        }

        private void Write()
        {
            Directory.CreateDirectory(outputFolder);
            File.WriteAllText(Path.Combine(outputFolder, "events.json"), JsonSerializer.Serialize(events.Values, jsonOptions));
        }
    }

    public static class EventsSynchronizationExtensions
    {
        public static IDependencyRegistrar UseOmniaEventsSynchronization(this IDependencyRegistrar registrar)
        {
            registrar.RegisterTypeAsSingleton<ISynchronizerAgent, SynchronizerAgent>();
            return registrar;
        }
    }
}
