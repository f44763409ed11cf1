/*
 * Holds web service getter settings and a read-only boolState next to an injected UCWSToBool, and
 * registers itself with that component after injection.
 */
using UnityEngine;
using xde.client.core;
using RalmeTor.Core.Component;
using Zenject;

namespace RalmeTor.Core {
    [AddComponentMenu("XDE/Webservice/Xde WS To Bool")]
    public class XdeWSToBool : XdeWSComponent {
        [Inject]
        private UCWSToBool m_component;

        public XdeWebServiceGet webserviceGetter;
        public double boolOffset = 0.0;
        public string boolPointer = "";
        public double boolScale = 1;
        [ReadOnly]
        public bool boolState = false;

        /// <summary>
        /// Zenject calls this after injecting m_component; behaviours disabled in the hierarchy are
        /// not registered.
        /// </summary>
        [Inject]
        private void Register() {
            if (EnabledInHierarchy(this))
                m_component.RegisterBehaviour(this);
        }

        public override IUnityComponent UnityComponent {
            get { return m_component; }
        }

        public UCWSToBool Component {
            get { return m_component; }
        }

        public override WsComponent WsComponent {
            get { return m_component.ClientComponent; }
        }

        /// <summary>
        /// Unity editor Reset hook: picks up the XdeWebServiceGet on the same GameObject.
        /// </summary>
        public void Reset() {
            webserviceGetter = GetComponent<XdeWebServiceGet>();
        }
    }
}
