/*
 * Holds a read-only wrench for the XdeInternalPDcoupling it refers to and registers with its
 * injected component while active in the hierarchy.
 */
using UnityEngine;

namespace RalmeTor.Core.Monitoring
{
    [RequireComponent(typeof(XdeInternalPDcoupling))]
    [AddComponentMenu("XDE/Bodies/Xde Internal PD Coupling Monitor")]
	public class XdeInternalPDCouplingMonitor : XdeBehaviour
    {

        // ********  UC component ********
        [Zenject.Inject]
        private RalmeTor.Core.Component.UCInternalPDCouplingMonitor m_component;

        // Injection method to set by framework
        [Zenject.Inject]
        void Register(){
            if( EnabledInHierarchy(this)){
                m_component.RegisterBehaviour( this);
            }
        }

        // Public Access
        public RalmeTor.Core.Component.UCInternalPDCouplingMonitor Component { get => m_component; }

        public override RalmeTor.Core.Component.IUnityComponent UnityComponent { get => m_component; }
        // ******** End UC management ********

        public XdeInternalPDcoupling     coupling;
        /// <summary>
        /// Read-only in the inspector; nothing here writes it.
        /// </summary>
        [ReadOnly]
        public xde.unity.math.Wrench wrench;

        /// <summary>
        /// Defaults to the required coupling on the same GameObject, keeping a value already set.
        /// </summary>
        void Reset() {
            if( coupling == null)
                coupling = GetComponent<XdeInternalPDcoupling>();
        }
	}

}
