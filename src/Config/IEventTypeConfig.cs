namespace Braroro.Elvovia.TC.Omnia.FluxAdapter.Config
{
    /// <summary>
    /// Maps one Flux event type to the type and subtype of the outgoing event, with its severity
    /// and whether it is enabled.
    /// </summary>
    public interface IEventTypeConfig
    {
        /// <summary>
        /// FluxEvent name.
        /// </summary>
        string FluxTypeName { get; }
        /// <summary>
        /// FluxEvent type. 
        /// </summary>
        int FluxType { get; }
        /// <summary>
        /// Type of outgoing event.
        /// </summary>
        int Type { get; }
        /// <summary>
        /// Subtype of outgoing event.
        /// </summary>
        int SubType { get; }
        /// <summary>
        /// Level of severity for this event type. 
        /// </summary>
        int Severity { get; }
        /// <summary>
        /// If this event type is enable.
        /// </summary>
        bool Enabled { get; }
    }
}
