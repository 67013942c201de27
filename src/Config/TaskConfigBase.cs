using Braroro.Elvovia.TC.Libs.Abstractions.Util;
using Braroro.Elvovia.TC.Libs.Abstractions.TcpClient;
using System.Collections.Generic;

namespace Braroro.Elvovia.TC.Omnia.FluxAdapter.Config
{
    /// <summary>
    /// Settings shared by every task, bound from the task's own section.
    /// </summary>
    public abstract class TaskConfigBase : ITaskConfig
    {
        /// <summary>
        /// Timer of the task.
        /// </summary>
        public TimerOptions Timer { get; set; }

        /// <summary>
        /// Whether the task runs.
        /// </summary>
        public bool Enabled { get; set; }

        /// <summary>
        /// Whether the task handles the messages it receives.
        /// </summary>
        public bool ProcessMessages { get; set; }

        /// <summary>
        /// Queues the task subscribes to.
        /// </summary>
        public List<string> Queues { get; set; }

        /// <summary>
        /// System Uid of flux.
        /// </summary>
        public string FluxSystemUID { get; set; }

        /// <summary>
        /// Seconds within which an image and a video notice of one event are joined.
        /// </summary>
        public int VideoMergeTimeOut { get; set; }

        /// <summary>
        /// Not bound from configuration: the task is handed its TCP client.
        /// </summary>
        public ITcpClient TcpClient { get; }
    }
}
