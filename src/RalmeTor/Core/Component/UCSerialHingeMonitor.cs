/*
 * Reads per-hinge positions and velocities of a serial hinge joint: Configure reaches the joint
 * through the target's ISerialHingeComponent and stores its scale, and each Read refills the
 * behaviour's lists from the remote state, dividing by that scale.
 */
using RalmeTor.Core.Monitoring;

namespace RalmeTor.Core.Component
{
    public class UCSerialHingeMonitor : UnityComponent<xde.client.core.SerialHingeMonitor, XdeSerialHingeMonitor>
    {
        public override void Configure()
        {
            // The target's joint component must implement ISerialHingeComponent, because its scale
            // and joint are read right away.
            ISerialHingeComponent jc = m_behaviour.targetJoint.JointComponent as ISerialHingeComponent;
            this.joint_scale = jc.JointScale;
            m_icc.target_joint = jc.Joint as xde.client.core.SerialHinge;
        }

        float joint_scale = 1.0f;
        /// <summary>
        /// A single buffer that every Read reuses.
        /// </summary>
        xde_types.vector_pair_double_double state = new xde_types.vector_pair_double_double();

        public override void Read()
        {
            m_icc.read_state(ref state);
            // The lists are cleared first so their length matches the hinge count in the latest
            // state; with scale 2, a pair of (1.0, 0.5) becomes position 0.5 and velocity 0.25.
            m_behaviour.currentPosition.Clear();
            m_behaviour.currentVelocity.Clear();
            for (int i = 0; i < state.data.Count; ++i)
            {
                m_behaviour.currentPosition.Add(state.data[i].first / this.joint_scale);
                m_behaviour.currentVelocity.Add(state.data[i].second / this.joint_scale);
            }
        }
    }
}
