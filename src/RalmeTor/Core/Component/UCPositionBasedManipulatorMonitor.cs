/*
 * Links a manipulator monitor to its manipulator's client component. On each read, it copies the
 * monitor's three attach-point displacements onto the behaviour.
 */
using UnityEngine;
using RalmeTor.Core.Monitoring;
using xde.client.core;
using xde.unity.math;

namespace RalmeTor.Core.Component
{
    public class UCPositionBasedManipulatorMonitor : UnityComponent<PositionBasedManipulatorMonitor, XdePositionBasedManipulatorMonitor>
    {
        /// <summary>
        /// These start at identity and serve as reusable buffers that are filled by reference on
        /// each read.
        /// </summary>
        private Displacementd target_attach_point = Displacementd.identity;
        private Displacementd desired_attach_point = Displacementd.identity;
        private Displacementd device_attach_point = Displacementd.identity;
        public override void Configure()
        {
            // When the manipulator is not enabled in the hierarchy, the link is left unset.
            if(XdeBehaviour.EnabledInHierarchy(m_behaviour.manipulator))
                m_icc.manipulator = m_behaviour.manipulator.Component.ClientComponent;
        }
        public override void Read()
        {
            m_icc.read_target_attach_point(ref target_attach_point);
            m_behaviour.target_attach_point = target_attach_point;
            m_icc.read_desired_attach_point(ref desired_attach_point);
            m_behaviour.desired_attach_point = desired_attach_point;
            m_icc.read_device_attach_point(ref device_attach_point);
            m_behaviour.device_attach_point = device_attach_point;
        }
    }
}
