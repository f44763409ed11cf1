/*
 * Links a web service getter and a set of gripper bodies to an injected UCWSToGraspManipulator,
 * which performs the grasp and ungrasp calls. Registration happens right after injection, and the
 * grasp services forward to the component's Grasp and Ungrasp tasks.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using UnityEngine;
using xde.client.core;
using RalmeTor.Core.Component;
using Zenject;

namespace RalmeTor.Core {
    [AddComponentMenu("XDE/Webservice/Xde WS To GraspManipulator")]
    public class XdeWSToGraspManipulator : XdeWSComponent {
        [Inject]
        private UCWSToGraspManipulator m_component;

        public XdeWebServiceGet webserviceGetter;
        public List<XdeRigidBody> gripperParts = new List<XdeRigidBody>();
        public float gripperTolerance = 0.1f;
        public XdeRigidBody gripper;
        public double gripperOffset = 0.0;
        public string gripperPointer = "";
        public double gripperScale = 1;
        public bool weldParts = true;

        /// <summary>
        /// Runs after injection; only behaviours enabled in the hierarchy register.
        /// </summary>
        [Inject]
        private void Register() {
            if (EnabledInHierarchy(this))
                m_component.RegisterBehaviour(this);
        }

        public override IUnityComponent UnityComponent {
            get { return m_component; }
        }

        public UCWSToGraspManipulator Component {
            get { return m_component; }
        }

        public override WsComponent WsComponent {
            get { return m_component.ClientComponent; }
        }

        /// <summary>
        /// Editor Reset hook: fills the getter and the gripper body from the same GameObject.
        /// </summary>
        public void Reset() {
            webserviceGetter = GetComponent<XdeWebServiceGet>();
            gripper = GetComponent<XdeRigidBody>();
        }

        #region Services

        #region Grasp
        /// <summary>
        /// Fire-and-forget form for event hooks; the boolean result of GraspAsync is discarded.
        /// </summary>
        public async void Grasp() {
            await GraspAsync();
        }

        public async Task<bool> GraspAsync() {
            // With no injected component nothing is done and true is returned, so the call reads
            // as a success.
            if (m_component == null) return true;
            return await m_component.Grasp();
        }
        #endregion

        #region Ungrasp
        public async void Ungrasp() {
            await UngraspAsync();
        }

        public async Task<bool> UngraspAsync() {
            // Same rule as GraspAsync: no component means true without any call.
            if (m_component == null) return true;
            return await m_component.Ungrasp();
        }
        #endregion
        #endregion
    }
}
