namespace Braroro.Elvovia.TC.Omnia.FluxAdapter.Config
{
    using Braroro.Elvovia.TC.Libs.Abstractions.TcpClient;
    using Braroro.Elvovia.TC.Libs.Abstractions.Util;
    using System.Collections.Generic;

    /// <summary>
    /// Settings shared by every task: its timer, on and off switches, input queues and TCP client.
    /// </summary>
    public interface ITaskConfig
    {
        TimerOptions Timer { get; }
        bool Enabled { get; }
        /// <summary>
        /// Kept separate from Enabled, so a task can be enabled while its message processing is
        /// switched off.
        /// </summary>
        bool ProcessMessages { get; }
        List<string> Queues { get; set; }
        /// <summary>
        /// TCP client the task uses to reach the Flux server.
        /// </summary>
        ITcpClient TcpClient { get; }
        /// <summary>
        /// System Uid of flux.
        /// </summary>
        public string FluxSystemUID { get; }
        /// <summary>
        /// Time in seconds to wait until the merge between the JpegImage and the related Event is no longer valid.
        /// </summary>
        public int VideoMergeTimeOut { get; }
    }
}
