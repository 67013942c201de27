namespace Braroro.Elvovia.TC.Omnia.FluxAdapter.Config
{
    /// <summary>
    /// Maps one Flux event type to the type and subtype of the outgoing event.
    /// </summary>
    public class EventTypeConfig : IEventTypeConfig
    {
        /// <summary>
        /// FluxEvent name.
        /// </summary>
        public string FluxTypeName { get; set; }

        /// <summary>
        /// FluxEvent type.
        /// </summary>
        public int FluxType { get; set; }

        /// <summary>
        /// Type of outgoing event.
        /// </summary>
        public int Type { get; set; }

        /// <summary>
        /// Subtype of outgoing event.
        /// </summary>
        public int SubType { get; set; }

        /// <summary>
        /// Level of severity for this event type.
        /// </summary>
        public int Severity { get; set; }

        /// <summary>
        /// If this event type is enable.
        /// </summary>
        public bool Enabled { get; set; }

        /// <summary>
        /// Minutes after which an active event of this type is terminated.
        /// </summary>
        public int? EventTimeOut { get; set; }
    }
}
