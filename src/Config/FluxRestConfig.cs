using Braroro.Elvovia.TC.Libs.Abstractions.Config;
using Braroro.Elvovia.TC.Libs.Abstractions.Rest;

namespace Braroro.Elvovia.TC.Omnia.FluxAdapter.Config
{
    /// <summary>
    /// Address of the Flux server's web interface, used for media links.
    /// </summary>
    [ConfigSection("FluxRest")]
    public class FluxRestConfig : IRestClientConfiguration
    {
        /// <summary>
        /// Base address, such as http://127.0.0.1.
        /// </summary>
        public string BaseAddress { get; set; }
    }
}
