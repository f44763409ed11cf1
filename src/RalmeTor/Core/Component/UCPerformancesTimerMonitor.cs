/*
 * Feeds server timing into an XdePerformancesTimerMonitor. Each Read fills the reused timer vector
 * and forwards it, then forwards the client's frame statistics only when GetFrameStats returns
 * true. Destroy resets every displayed value and stops latency monitoring. Echo makes one server
 * round trip.
 */
using System;
using System.Threading.Tasks;
using UnityEngine;
using xde.client;
using xde.unity.math;
using RalmeTor.Core.Monitoring;
using xde_types;

namespace RalmeTor.Core.Component
{
    public class UCPerformancesTimerMonitor : UnityComponent<xde.client.core.PerformancesTimerMonitor, XdePerformancesTimerMonitor>
    {
        /// <summary>
        /// Both objects are allocated once and refilled by reference on every Read.
        /// </summary>
        vector_pair_ref_double timer = new vector_pair_ref_double();
        frame_stats stats = new frame_stats();

        public override void Configure()
        {
        }
        public override void Destroy()
        {
            base.Destroy();
            m_behaviour.IntegrationStatus = 0;
            m_behaviour.TS = 0.0;
            m_behaviour.CD = 0.0;
            m_behaviour.Solver = 0.0;
            m_behaviour.Contacts = 0.0;
            m_behaviour.XsmSubscribe = 0.0f;
            m_behaviour.XsmIntegrate = 0.0f;
            m_behaviour.XsmPublish = 0.0f;
            m_behaviour.XsmWaitTime = 0.0f;
            m_behaviour.XsmFrameSize = 0;
            m_behaviour.XsmClientMpbs = 0.0f;
            m_behaviour.XsmRuntimeOperationCount = 0.0f;

            // minLatency restarts at 1e9, while the average, maximum and deviation restart at 0.
            m_behaviour.minLatency = 1e9;
            m_behaviour.avgLatency = 0.0;
            m_behaviour.maxLatency = 0.0;
            m_behaviour.deviation = 0.0;

            m_behaviour.StopLatencyMonitoring();
        }

        public override void Read()
        {
            m_icc.read_timer(ref timer);
            m_behaviour.SetTimes(timer);
            if (m_manager.Client.GetFrameStats(ref stats))
                m_behaviour.SetEndframeData(stats);
        }
        /// <summary>
        /// Awaits the server's echo call and returns its integer result.
        /// </summary>
        public async Task<int> Echo()
        {
            return await m_icc.call_echoAsync();
        }
    }
}
