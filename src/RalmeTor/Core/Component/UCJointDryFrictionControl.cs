/*
 * Drives a dry friction controller on a unit joint: Configure binds the target joint, caches its
 * scale and copies start-up settings, and Write sends the behaviour's desired velocity multiplied
 * by that cached scale.
 */
using System;
using System.Threading.Tasks;
using UnityEngine;
using xde.client.core;
using xde.unity.math;

namespace RalmeTor.Core.Component
{

    public class UCJointDryFrictionControl : UnityComponent<DryFrictionController, XdeJointDryFrictionControl>
    {
        private float jointScale = 1;//cache

        public DryFrictionController Component => m_icc;

        public override void Configure()
        {
            XdeUnitJoint reducedJoint = m_behaviour.targetJoint;
            // A non-reduced joint only produces a warning; configuration still continues below.
            if (!reducedJoint.IsReduced)
            {
                Debug.LogWarning($"[{ m_behaviour.name}] Joint Dry Friction Controller : target joint is not reduced, functionality disabled", m_behaviour);
            }
            // Requires the joint's component to implement IUnitJointComponent; otherwise the cast
            // yields null and the next line throws.
            IUnitJointComponent jointComp = (reducedJoint.JointComponent as IUnitJointComponent);
            m_icc.target_joint = jointComp.UnitJoint;
            jointScale = reducedJoint.Scale;

            m_icc.p_enable_on_start = m_behaviour.enableOnStart;
            m_icc.p_initial_desired_velocity = m_behaviour.desiredVelocity;
            m_icc.p_auto_brake_mode = m_behaviour.autoBrakeMode;
            m_icc.p_auto_brake_friction_limit = m_behaviour.autoBrakeFrictionLimit;
        }

        public override void Write()
        {
            if (m_icc != null)
            {
                // Uses the scale cached in Configure, e.g. desired velocity 2 with scale 0.5
                // writes 1; before Configure the scale is 1.
                m_icc.write_desired_velocity(m_behaviour.desiredVelocity * jointScale, false);
            }
        }

        public async Task EnableControl()
        {
            if (m_icc != null)
            {
                await m_icc.call_enableAsync();
            }
        }
        public async Task DisableControl()
        {
            if (m_icc != null)
            {
                await m_icc.call_disableAsync();
            }
        }

    }
}
