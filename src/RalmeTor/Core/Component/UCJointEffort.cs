/*
 * Binds an effort actuator to a target unit joint in Configure and writes the behaviour's effort
 * on each Write.
 */
using UnityEngine;
using xde.client.core;
using xde.unity.math;

namespace RalmeTor.Core.Component
{
    public class UCJointEffort : UnityComponent<UnitJointEffort, XdeJointEffort>
    {
        public override void Configure()
        {
            if (!m_behaviour.targetJoint.IsReduced)
            {
                Debug.LogWarning($"[{ m_behaviour.name}] Joint Effort : target joint is not reduced, functionality disabled", m_behaviour);
            }

            // If the target's Joint is not a UnitJoint, the as-cast sends null; a non-reduced
            // joint only warns above.
            m_icc.target_joint = m_behaviour.targetJoint.Joint as UnitJoint;
        }

        public override void Write()
        {
            if (m_icc != null)
            {
                m_icc.write_effort(m_behaviour.effort, false);
            }
        }
    }
}
