/*
 * Runs a PD controller on a serial hinge joint. Configure binds the target joint, copies per-hinge
 * derivative and proportional gains, the mode, initial desired positions and start flags, and
 * stores the joint scale. Each Write sizes a reused buffer to the joint's hinge count and sends
 * desired positions and velocities multiplied by that scale, the inverse of the monitor's
 * division. EnableControl and DisableControl switch control for one hinge by index.
 */
using System.Threading.Tasks;
using RalmeTor.Core.Monitoring;
using xde_types;

namespace RalmeTor.Core.Component
{
    public class UCSerialHingePDController : UnityComponent<xde.client.core.SerialHingeController, XdeSerialHingePDController>
    {
        public override void Configure()
        {
            ISerialHingeComponent jc = m_behaviour.targetJoint.JointComponent as ISerialHingeComponent;
            m_icc.target_joint = jc.Joint as xde.client.core.SerialHinge;
            // Gains and other lists are appended to the component's lists, not replaced.
            for (int i = 0; i < m_behaviour.derivedGain.Count; i++)
                m_icc.p_derived_gain.data.Add(m_behaviour.derivedGain[i]);
            for (int i = 0; i < m_behaviour.proportionalGain.Count; i++)
                m_icc.p_proportional_gain.data.Add(m_behaviour.proportionalGain[i]);
            m_icc.p_mode = m_behaviour.mode;
            for (int i = 0; i < m_behaviour.initialDesiredPosition.Count; i++)
                m_icc.p_initial_desired_position.data.Add(m_behaviour.initialDesiredPosition[i]);
            // A hinge starts enabled only if whole control is on and its own flag is set; with
            // whole control off, every entry is false.
            for (int i = 0; i < m_behaviour.ControlEnabled.Count; i++)
                m_icc.p_enable_at_start.data.Add(m_behaviour.IsWholeControlEnabled() && m_behaviour.IsControlEnabled(i));
            this.joint_scale = jc.JointScale;
        }
        private float joint_scale = 1.0f;
        xde_types.vector_pair_double_double desired_states = new xde_types.vector_pair_double_double();
        public override void Write()
        {
            // Creates the list if the buffer has none yet.
            if(desired_states.data == null)
                desired_states.data = new XSMList<xde_types.pair_double_double>();
            // Rebuilt only when the hinge count changes, so the same pair objects are reused
            // between writes.
            if (desired_states.data.Count != m_behaviour.targetJoint.GetNumHinge())
            {
                desired_states.data.Clear();
                for (int i = 0; i < m_behaviour.targetJoint.GetNumHinge(); i++)
                {
                    desired_states.data.Add(new xde_types.pair_double_double());
                }
            }
            // Loops over the desiredPosition count and reads desiredVelocity at the same index, so
            // both lists need at least that many entries and no more than GetNumHinge. With scale
            // 2, a desired position of 0.3 is sent as 0.6.
            for (int i = 0; i < m_behaviour.desiredPosition.Count; i++)
            {
                desired_states.data[i].first = this.joint_scale * m_behaviour.desiredPosition[i];
                desired_states.data[i].second = this.joint_scale * m_behaviour.desiredVelocity[i];
            }
            m_icc.write_desired_state(desired_states);
        }

        public async Task EnableControl(int jointId)
        {
            if (m_icc is not null)
                await m_icc.call_enableAsync(jointId);
        }
        public async Task DisableControl(int jointId)
        {
            if (m_icc is not null)
                await m_icc.call_disableAsync(jointId);
        }
    }
}
