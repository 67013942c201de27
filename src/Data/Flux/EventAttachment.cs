/*
 * Plain holder linking a list of Attachment objects to an event id string; IsAddedToEvent starts
 * false and the class has no logic of its own.
 */
using System.Collections.Generic;

using OmniaServer.DataLayer.V3.Events;

namespace Braroro.Elvovia.TC.Omnia.FluxAdapter.Data.Flux
{
    public class EventAttachment
    {
        public EventAttachment() { }

        public List<Attachment> Attachments { get; set; }

        public string UniqueEventId { get; set; }

        public bool IsAddedToEvent { get; set; } = false;
        
    }
}
