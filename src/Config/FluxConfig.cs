using Braroro.Elvovia.TC.Libs.Abstractions.Config;
using System.Collections.Generic;

namespace Braroro.Elvovia.TC.Omnia.FluxAdapter.Config
{
    /// <summary>
    /// The Flux servers to connect to.
    /// </summary>
    [ConfigSection("FluxConfig")]
    public class FluxConfig : IFluxConfig
    {
        /// <summary>
        /// One entry per server.
        /// </summary>
        public List<FluxServersConfig> FluxServers { get; set; }
    }
}
