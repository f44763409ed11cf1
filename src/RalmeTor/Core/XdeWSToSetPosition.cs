/*
 * Links a web service getter, a list of target transforms and a weldable joint to an injected
 * UCWSToSetPosition. The behaviour registers with that component after injection, and SetPosition
 * forwards a position index to the component's SetPosition task.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using UnityEngine;
using xde.client.core;
using RalmeTor.Core.Component;
using Zenject;

namespace RalmeTor.Core {

    [AddComponentMenu("XDE/Webservice/Xde WS To SetPosition")]
    public class XdeWSToSetPosition : XdeWSComponent {
        [Inject]
        private UCWSToSetPosition m_component;

        public XdeWebServiceGet webserviceGetter;
        public List<Transform> partPositions = new List<Transform>();
        public XdeWeldableJoint part;
        public double posOffset = 0.0;
        public string posPointer = "";
        public double posScale = 1;

        /// <summary>
        /// Runs after injection; behaviours disabled in the hierarchy stay unregistered.
        /// </summary>
        [Inject]
        private void Register() {
            if (EnabledInHierarchy(this))
                m_component.RegisterBehaviour(this);
        }

        public override IUnityComponent UnityComponent {
            get { return m_component; }
        }

        public UCWSToSetPosition Component {
            get { return m_component; }
        }

        public override WsComponent WsComponent {
            get { return m_component.ClientComponent; }
        }

        /// <summary>
        /// Editor Reset hook: fills the getter and the weldable joint from the same GameObject.
        /// </summary>
        public void Reset() {
            webserviceGetter = GetComponent<XdeWebServiceGet>();
            part = GetComponent<XdeWeldableJoint>();
        }

        #region Services

        #region SetPosition
        /// <summary>
        /// Fire-and-forget form; the boolean outcome is dropped.
        /// </summary>
        public async void SetPosition(int posId) {
            await SetPositionAsync(posId);
        }

        public async Task<bool> SetPositionAsync(int posId) {
            // With no injected component nothing moves and true is returned.
            if (m_component == null) return true;
            return await m_component.SetPosition(posId);
        }
        #endregion
        #endregion
    }
}
