/*
 * Holds the current positions and velocities of a serial hinge, filled in by the component and
 * shown read-only. Each list is expected to hold one value per hinge axis. Reset defaults
 * targetJoint to the joint on the same object.
 */
using System.Collections.Generic;
using UnityEngine;
using Zenject;

namespace RalmeTor.Core.Monitoring
{
    [AddComponentMenu("XDE/Monitoring/Xde Serial Hinge Monitor")]
    public class XdeSerialHingeMonitor : XdeBehaviour
    {
        [Inject]
        private RalmeTor.Core.Component.UCSerialHingeMonitor m_component;
        public XdeSerialHinge targetJoint;

        [Inject]
        private void Register()
        {
            // Registered only if enabled in the hierarchy at injection.
            if(EnabledInHierarchy(this)) m_component.RegisterBehaviour(this);
        }
        
        [ReadOnly,Tooltip("Position of the joint (degrees or meters)")]
        public List<double> currentPosition;
        [ReadOnly, Tooltip("Velocity of the joint (degrees or meters/sec)")]
        public List<double> currentVelocity;
        public override RalmeTor.Core.Component.IUnityComponent UnityComponent { get { return m_component; } }

        private void Reset()//default
        {
            targetJoint = GetComponent<XdeSerialHinge>();
        }
    }
}
