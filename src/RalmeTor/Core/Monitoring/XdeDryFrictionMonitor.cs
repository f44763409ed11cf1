/*
 * Exposes the effort of a joint dry friction control as a read-only inspector value, and hands
 * itself to an injected UCDryFrictionMonitor, which it also returns as its UnityComponent.
 */
using UnityEngine;
using RalmeTor.Core.Component;

namespace RalmeTor.Core.Monitoring
{
    [AddComponentMenu("XDE/Monitoring/Xde Dry Friction Monitor")]
    public class XdeDryFrictionMonitor : XdeBehaviour
    {
        [Zenject.Inject] private UCDryFrictionMonitor m_component;

        public XdeJointDryFrictionControl controller;

        /// <summary>
        /// Effort exerted by the dry friction control
        /// </summary>
        [ReadOnly]
        [Tooltip("Effort exerted by the dry friction control")]
        public double effort;

        public override IUnityComponent UnityComponent
        {
            get { return m_component; }
        }
        /// <summary>
        /// Runs after injection has set m_component; a behaviour disabled in the hierarchy at that
        /// moment is not registered.
        /// </summary>
        [Zenject.Inject] void Register()
        {
            if (EnabledInHierarchy(this)) m_component.RegisterBehaviour(this);
        }

        public void Reset()
        {
            // Editor Reset fills controller from the same GameObject only when it is empty.
            if (controller == null)
            {
                controller = GetComponent<XdeJointDryFrictionControl>();
            }
        }
    }
}
