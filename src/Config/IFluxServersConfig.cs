namespace Braroro.Elvovia.TC.Omnia.FluxAdapter.Config
{
    /// <summary>
    /// Connection settings for a single Flux server.
    /// </summary>
    public interface IFluxServersConfig
    {
        /// <summary>
        /// IP address of the Flux server.
        /// </summary>
        string Server { get; }
        /// <summary>
        /// Port number of the Flux server. 
        /// </summary>
        int Port { get; }
        /// <summary>
        /// Size of message receive buffer for a single connection.
        /// </summary>
        public int? ReceiveBufferSize { get; }
        /// <summary>
        /// Size of message send buffer for a single connection.
        /// </summary>
        public int? SendBufferSize { get; }
    }
}
