/*
 * Holds the list of Flux server entries; unlike the other settings, this list has a setter.
 */
namespace Braroro.Elvovia.TC.Omnia.FluxAdapter.Config
{
    using System.Collections.Generic;

    public interface IFluxConfig
    {
        List<FluxServersConfig> FluxServers { get; set; }
    }
}
