/*
 * Copies a force sensor behaviour into its client component: the two target bodies, the stiffness
 * matrix, the force and torque limits and a name. When both bodies and a coupling center are set,
 * it also sends the coupling frame relative to each body.
 */
using UnityEngine;
using Zenject;
using xde.client;

namespace RalmeTor.Core.Component
{
    public class UCForceSensor : UnityComponent<xde.client.core.ForceSensor, XdeForceSensor>
    {
        public override void Configure()
        {
            // A target body that is not enabled in the hierarchy is sent as null instead of its
            // component.
            m_icc.target_body1 = XdeBehaviour.EnabledInHierarchy(m_behaviour.targetRigidBody1) ? m_behaviour.targetRigidBody1.Component : null;
            m_icc.target_body2 = XdeBehaviour.EnabledInHierarchy(m_behaviour.targetRigidBody2) ? m_behaviour.targetRigidBody2.Component : null;
            m_icc.p_stiffnessMatrix = m_behaviour.stiffnessMatrix.getAsXsmMatrix();
            if (m_behaviour.targetRigidBody1 != null && m_behaviour.targetRigidBody2 != null && m_behaviour.centerOfCoupling != null)
            {
                var H1 = xde.unity.math.Displacementd.FromTransformWorld(m_behaviour.targetRigidBody1.transform);
                var H2 = xde.unity.math.Displacementd.FromTransformWorld(m_behaviour.targetRigidBody2.transform);
                var H0 = xde.unity.math.Displacementd.FromTransformWorld(m_behaviour.centerOfCoupling);

                // H1.inverse * H0 gives the coupling center's pose in body 1's frame, and the next
                // line does the same for body 2.
                m_icc.p_H_ic_i = H1.inverse * H0;
                m_icc.p_H_jc_j = H2.inverse * H0;
            }
            m_icc.p_maxF = m_behaviour.maxForce;
            m_icc.p_maxT = m_behaviour.maxTorque;
            m_icc.p_name = m_behaviour.name + "_fs_" + m_behaviour.GetInstanceID();
        }
    }
}
