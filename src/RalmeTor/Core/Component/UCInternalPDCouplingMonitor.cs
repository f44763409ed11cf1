/*
 * Links the monitor to an enabled coupling's client component in Configure and, on each Read,
 * copies the measured wrench into the behaviour's wrench field by reference.
 */
using UnityEngine;
using xde.client.core;
using RalmeTor.Core.Monitoring;

namespace RalmeTor.Core.Component
{
    public class UCInternalPDCouplingMonitor : UnityComponent<InternalPDCouplingMonitor, XdeInternalPDCouplingMonitor>
    {
        public override void Configure()
        {
            if (XdeBehaviour.EnabledInHierarchy(m_behaviour.coupling))
            {
                m_icc.coupling = m_behaviour.coupling.Component.ClientComponent;
            }
        }

        public override void Read()
        {
            m_icc.read_wrench(ref m_behaviour.wrench);
        }
    }
}
