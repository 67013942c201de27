using Braroro.Elvovia.TC.Libs.Abstractions.Util;
using System.Collections.Generic;

namespace Braroro.Elvovia.TC.Omnia.FluxAdapter.Config
{
    /// <summary>
    /// Queue names and timing settings shared by the adapter's tasks.
    /// </summary>
    public interface IFluxAdapterConfig
    {
        /// <summary>
        /// Queue for requests of type Archive. 
        /// </summary>
        string QueueArchive { get; }
        /// <summary>
        /// Queue for requests of type Status. 
        /// </summary>
        string QueueStatus { get; }
        /// <summary>
        /// Queue for requests of type Alarm. 
        /// </summary>
        string QueueAlarm { get; }
        /// <summary>
        /// Queue for requests of type LiveTraffic.
        /// </summary>
        string QueueMeasures { get; }
        /// <summary>
        /// Queue for requests of type Archive when detecting lost events. 
        /// </summary>
        string QueueRecoverMeasures { get; }
        /// <summary>
        /// Maximuns minutes to request a status. 
        /// </summary>
        int MaxMinutesNoInfo { get; }
        /// <summary>
        /// Time between status requests. 
        /// </summary>
        int IntervalSendRequestStatus { get; }
        /// <summary>
        /// Time at which the current traffic data will be aggregated. 
        /// </summary>
        int IntervalAggregateData { get; }       
    }
}
