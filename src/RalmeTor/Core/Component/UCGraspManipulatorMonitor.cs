/*
 * Links the monitor to an enabled grasp manipulator's client component, then each Read refreshes
 * the behaviour's coupled-body and grasp-body attach points from the client.
 */
using UnityEngine;
using xde.client;
using Zenject;

namespace RalmeTor.Core.Component
{
    public class UCGraspManipulatorMonitor : UnityComponent<xde.client.core.GraspManipulatorMonitor, RalmeTor.Core.Monitoring.XdeGraspManipulatorMonitor>
    {
        public override void Configure()
        {
            // If the manipulator is not enabled in the hierarchy, the monitor's manipulator link
            // stays unset.
            if (XdeBehaviour.EnabledInHierarchy(m_behaviour.manipulator))
            {
                m_icc.manipulator = m_behaviour.manipulator.Component.ClientComponent;

            }
        }

        public override void Read()
        {
            m_icc.read_coupled_body_attach_points(ref m_behaviour.coupled_body_attach_points);
            m_icc.read_grasp_body_attach_points(ref m_behaviour.grasp_body_attach_points);
        }
    }

}
