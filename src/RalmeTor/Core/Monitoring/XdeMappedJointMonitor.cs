/*
 * Holds a read-only current position for the XdeMappedJoint on the same GameObject and registers
 * with its injected component while active in the hierarchy.
 */
using UnityEngine;

namespace RalmeTor.Core.Monitoring {
    [DisallowMultipleComponent]
    [RequireComponent(typeof(XdeMappedJoint))]
    public class XdeMappedJointMonitor : XdeBehaviour {
        // ********  UC component ********
        [Zenject.Inject]
        private RalmeTor.Core.Component.UCMappedJointMonitor m_component;

        public override RalmeTor.Core.Component.IUnityComponent UnityComponent { get => m_component; }

        // Injection method to set by framework
        [Zenject.Inject]
        void Register(){
            if( EnabledInHierarchy(this)){
                m_component.RegisterBehaviour( this);
            }
        }
        // ******** End UC management ********

        public XdeMappedJoint     targetJoint;

        /// <summary>
        /// Read-only in the inspector; nothing here writes it.
        /// </summary>
        [ReadOnly]
        public double currentPosition;

        /// <summary>
        /// Overwrites targetJoint even when it is already set.
        /// </summary>
        void Reset() {
            targetJoint = this.GetComponent<XdeMappedJoint>();
        }

    }
}
