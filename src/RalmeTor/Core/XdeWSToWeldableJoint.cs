/*
 * Links a web service getter, a list of assembly parts and a weldable joint to an injected
 * UCWSToWeldableJoint. It registers with that component after injection, and its weld services
 * forward to the component's Weld and Unweld tasks.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using UnityEngine;
using xde.client.core;
using RalmeTor.Core.Component;
using Zenject;

namespace RalmeTor.Core {

    [AddComponentMenu("XDE/Webservice/Xde WS To WeldableJoint")]
    public class XdeWSToWeldableJoint : XdeWSComponent {
        [Inject]
        private UCWSToWeldableJoint m_component;

        public XdeWebServiceGet webserviceGetter;
        public List<XdeRigidBody> assemblyParts = new List<XdeRigidBody>();
        public float partTolerance = 0.1f;
        public XdeWeldableJoint part;
        public double partOffset = 0.0;
        public string partPointer = "";
        public double partScale = 1;

        /// <summary>
        /// Zenject calls this after injection; disabled behaviours are not registered.
        /// </summary>
        [Inject]
        private void Register() {
            if (EnabledInHierarchy(this))
                m_component.RegisterBehaviour(this);
        }

        public override IUnityComponent UnityComponent {
            get { return m_component; }
        }

        public UCWSToWeldableJoint Component {
            get { return m_component; }
        }

        public override WsComponent WsComponent {
            get { return m_component.ClientComponent; }
        }

        /// <summary>
        /// Editor Reset hook: fills the getter and the joint from the same GameObject.
        /// </summary>
        public void Reset() {
            webserviceGetter = GetComponent<XdeWebServiceGet>();
            part = GetComponent<XdeWeldableJoint>();
        }

        #region Services
        #region Weld
        /// <summary>
        /// Fire-and-forget form; the result of WeldAsync is discarded.
        /// </summary>
        public async void Weld() {
            await WeldAsync();
        }

        public async Task<bool> WeldAsync() {
            // No injected component means no weld call, yet true is returned.
            if (m_component == null) return true;
            return await m_component.Weld();
        }
        #endregion
        #region Unweld

        public async void Unweld() {
            await UnweldAsync();
        }

        public async Task<bool> UnweldAsync() {
            // Same rule as WeldAsync for a missing component.
            if (m_component == null) return true;
            return await m_component.Unweld();
        }
        #endregion
        #endregion
    }
}
