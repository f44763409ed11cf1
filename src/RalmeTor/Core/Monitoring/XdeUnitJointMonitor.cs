/*
 * Holds the current position and velocity of a unit joint, filled in by the component and shown
 * read-only. The joint is required on the same object, and Reset points targetJoint at it by
 * default.
 */
using UnityEngine;
using Zenject;

namespace RalmeTor.Core.Monitoring
{
    [RequireComponent(typeof(XdeUnitJoint))]
    [AddComponentMenu("XDE/Monitoring/Xde Unit Joint Monitor")]
    public class XdeUnitJointMonitor : XdeBehaviour
    {
        [Inject]
        private RalmeTor.Core.Component.UCUnitJointMonitor m_component;
        public XdeUnitJoint targetJoint;

        [Inject]
        private void Register()
        {
            // Registered only if enabled in the hierarchy at injection.
            if(EnabledInHierarchy(this)) m_component.RegisterBehaviour(this);
        }
        
        [ReadOnly,Tooltip("Position of the joint (degrees or meters)")]
        public double currentPosition;
        [ReadOnly,Tooltip("Velocity of the joint (degrees or meters/sec)")]
        public double currentVelocity;
        public override RalmeTor.Core.Component.IUnityComponent UnityComponent { get { return m_component; } }

        private void Reset()//default
        {
            targetJoint = GetComponent<XdeUnitJoint>();
        }
    }
}
