using Braroro.Elvovia.TC.Libs.Abstractions.Config;
using Braroro.Elvovia.TC.Libs.Abstractions.Util;
using System.Collections.Generic;

namespace Braroro.Elvovia.TC.Omnia.FluxAdapter.Config
{
    /// <summary>
    /// Settings for building outgoing events from Flux events.
    /// </summary>
    [ConfigSection("FluxEvent")]
    public class FluxEventConfig : IFluxEventConfig
    {
        /// <summary>
        /// Sets how often the event task runs.
        /// </summary>
        public TimerOptions Timer { get; set; }

        /// <summary>
        /// User recorded as the creator of the events.
        /// </summary>
        public string CreatorUser { get; set; }

        /// <summary>
        /// User recorded as the validator of the events.
        /// </summary>
        public string ValidatorUser { get; set; }

        /// <summary>
        /// Processor recorded as the source of the events.
        /// </summary>
        public string Source { get; set; }

        /// <summary>
        /// Delegate recorded on the events.
        /// </summary>
        public string Delegate { get; set; }

        /// <summary>
        /// Whether the event image is attached.
        /// </summary>
        public bool SendEventImage { get; set; }

        /// <summary>
        /// One entry per Flux event type.
        /// </summary>
        public List<EventTypeConfig> EventTypeConfig { get; set; }
    }
}
