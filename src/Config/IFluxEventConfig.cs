/*
 * Read-only event settings: the timer, the creator, validator, source and delegate names, and
 * whether event images are sent, plus a settable list of per-event-type entries.
 */
namespace Braroro.Elvovia.TC.Omnia.FluxAdapter.Config
{
    using Braroro.Elvovia.TC.Libs.Abstractions.Util;
    using System.Collections.Generic;

    public interface IFluxEventConfig
    {
        
        TimerOptions Timer { get; }
        string CreatorUser { get; }
        string ValidatorUser { get; }
        string Source { get; }
        string Delegate { get; }
        bool SendEventImage { get; }
        List<EventTypeConfig> EventTypeConfig { get; set; }
    }
}
