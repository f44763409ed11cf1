/*
 * Each Read copies the server's physical time and real server time into the behaviour's fields by
 * reference. Configure has nothing to set up.
 */
using UnityEngine;
using RalmeTor.Core.Monitoring;
using xde_types;

namespace RalmeTor.Core.Component
{
    public class UCPhysicalTimeMonitor : UnityComponent<xde.client.core.PhysicalTimeMonitor, XdePhysicalTimeMonitor>
    {
        public override void Configure()
        {
        }

        public override void Read()
        {
            m_icc.read_ptime(ref m_behaviour.PhysicalTime);
            m_icc.read_rtime(ref m_behaviour.RealServerTime);
        }
    }
}
