using Braroro.Elvovia.TC.Libs.Abstractions.Config;
using Braroro.Elvovia.TC.Libs.TcpClient.NetCoreServer.Config;

namespace Braroro.Elvovia.TC.Omnia.FluxAdapter.Config
{
    /// <summary>
    /// Connection settings of a Flux server; the tasks' TCP clients connect to the first one.
    /// </summary>
    [ConfigSection("FluxConfig:FluxServers:0")]
    public class FluxServersConfig : IFluxServersConfig, ITcpClientConfiguration
    {
        /// <summary>
        /// IP address of the Flux server.
        /// </summary>
        public string Server { get; set; }

        /// <summary>
        /// Port number of the Flux server.
        /// </summary>
        public int Port { get; set; }

        /// <summary>
        /// Size of message receive buffer for a single connection.
        /// </summary>
        public int? ReceiveBufferSize { get; set; }

        /// <summary>
        /// Size of message send buffer for a single connection.
        /// </summary>
        public int? SendBufferSize { get; set; }
    }
}
