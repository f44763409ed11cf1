/*
 * Monitoring behaviour that holds a sliding velocity and its body-frame direction for a target
 * rigid body and registers itself with an injected UCRigidBodySlidingVelocity component.
 */
using UnityEngine;
using RalmeTor.Core.Component;
using Zenject;

namespace RalmeTor.Core
{
    [AddComponentMenu("XDE/Monitoring/Xde Rigid Body Sliding Velocity")]
    public class XdeRigidBodySlidingVelocity : XdeBehaviour
    {
        [Inject]
        private UCRigidBodySlidingVelocity m_component;

        public XdeRigidBody targetBody;

        [Tooltip("Direction of sliding velocity applied to the target body, expressed in body frame")]
        public Vector3 direction;

        [Tooltip("Sliding velocity applied to the target body, expressed in body frame")]
        public float velocity;

        public override IUnityComponent UnityComponent
        {
            get { return m_component; }
        }

        public UCRigidBodySlidingVelocity Component
        {
            get { return m_component; }
        }

        [Inject]
        private void Register()
        {
            if (EnabledInHierarchy(this))
                m_component.RegisterBehaviour(this);
        }

        public void Reset()
        {
            // Defaults the target to the rigid body on the same object, which may be null if there
            // is none.
            targetBody = GetComponent<XdeRigidBody>();
        }

        public void WriteVelocity(float v)
        {
            // The field is updated even without a component, and Write is triggered only when one
            // is injected.
            velocity = v;
            if (m_component != null)
                m_component.Write();
        }
    }
}
