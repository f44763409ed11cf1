/*
 * Sends or reads the value held in newLmdValue for body1 and body2 through an injected
 * UCLMDOverride. Both operations are skipped when the component or its client component is
 * missing.
 */
using System.Threading.Tasks;
using UnityEngine;
using RalmeTor.Core.Component;
using Zenject;

namespace RalmeTor.Core
{
    [AddComponentMenu("XDE/Bodies/Xde LMD Override")]
    public class XdeLMDOverride : XdeBehaviour
    {
        [Inject]
        UCLMDOverride m_component;

        public XdeRigidBody body1;
        public XdeRigidBody body2;

        /// <summary>
        /// This variable is write/read when <see cref="WriteDesiredValue"/> and <see cref="GetLMDValueAsync"/> are called.
        /// </summary>
        public double newLmdValue;

        public override IUnityComponent UnityComponent
        {
            get { return m_component; }
        }

        [Inject]
        private void Register()
        {
            if (XdeBehaviour.EnabledInHierarchy(this))
            {
                m_component.RegisterBehaviour(this);
            }
        }

        private bool HasComponent
        {
            get { return m_component != null && m_component.ClientComponent != null; }
        }

        /// <summary>
        /// Write is issued only when a client component exists; otherwise the call does nothing.
        /// </summary>
        public void WriteDesiredValue()
        {
            if (HasComponent)
            {
                m_component.Write();
            }
        }

        /// <summary>
        /// The threshold returned by the call overwrites newLmdValue before being returned. Without
        /// a client component, the stored value is returned as it is.
        /// </summary>
        public async Task<double> GetLMDValueAsync()
        {
            if (HasComponent)
            {
                newLmdValue = await m_component.ClientComponent.call_getLMDThresholdAsync();
            }

            return newLmdValue;
        }
    }
}
