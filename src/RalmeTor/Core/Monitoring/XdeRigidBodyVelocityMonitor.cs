/*
 * Holds the velocity of a rigid body, filled in by the component and shown read-only in the
 * inspector. Reset defaults targetBody to the body on the same object.
 */
using UnityEngine;
using Zenject;

namespace RalmeTor.Core.Monitoring
{
    [AddComponentMenu("XDE/Monitoring/Xde Rigid Body Velocity Monitor")]
    public class XdeRigidBodyVelocityMonitor : XdeBehaviour
    {
        [Inject]
        private RalmeTor.Core.Component.UCRigidBodyVelocityMonitor m_component;
        public XdeRigidBody targetBody;

        [Inject]
        private void Register()
        {
            // Registered only if enabled in the hierarchy at injection.
            if(EnabledInHierarchy(this)) m_component.RegisterBehaviour(this);
        }
        
        [ReadOnly,Tooltip("Velocity of the Body. Angular velocity is in *radian*, Linear velocity is in meters")]
        public xde.unity.math.Twist velocity;
        public override RalmeTor.Core.Component.IUnityComponent UnityComponent { get { return m_component; } }

        public void Reset()
        {
            targetBody = GetComponent<XdeRigidBody>();
        }
    }
}
