/*
 * Pushes load settings from an XdePeformanceStress behaviour to a PerformanceStress client
 * component. Configure sets the added bandwidth and CPU time at setup. update_bandwidth and
 * update_extra_time later write new values through write_* with false. Read does nothing.
 */
using UnityEngine;
using xde.client;
using RalmeTor.Core.Monitoring;

namespace RalmeTor.Core.Component
{
    public class UCPerformanceStress : UnityComponent<xde.client.core.PerformanceStress, XdePeformanceStress>
    {
        public override void Configure()
        {
            m_icc.p_added_bandwidth = m_behaviour.mbps;
            m_icc.p_added_cpu_time = m_behaviour.extra_cpu;
        }
        public override void Read()
        {
        }

        public void update_bandwidth(float value)
        {
            m_icc.write_bandwidth( value, false );
        }

        public void update_extra_time(float value)
        {
            m_icc.write_extra_time(value, false);
        }
    }
}
