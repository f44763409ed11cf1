/*
 * Holds web service getter settings and a read-only intState next to an injected UCWSToInt,
 * registering with that component once injection is done.
 */
using UnityEngine;
using xde.client.core;
using RalmeTor.Core.Component;
using Zenject;

namespace RalmeTor.Core {
    [AddComponentMenu("XDE/Webservice/Xde WS To Int")]
    public class XdeWSToInt : XdeWSComponent {
        [Inject]
        private UCWSToInt m_component;

        public XdeWebServiceGet webserviceGetter;
        public double intOffset = 0.0;
        public string intPointer = "";
        public double intScale = 1;
        [ReadOnly]
        public int intState = 0;

        /// <summary>
        /// Zenject calls this after injection; behaviours disabled in the hierarchy are skipped.
        /// </summary>
        [Inject]
        private void Register() {
            if (EnabledInHierarchy(this))
                m_component.RegisterBehaviour(this);
        }

        public override IUnityComponent UnityComponent {
            get { return m_component; }
        }

        public UCWSToInt Component {
            get { return m_component; }
        }

        public override WsComponent WsComponent {
            get { return m_component.ClientComponent; }
        }

        /// <summary>
        /// Editor Reset hook: takes the XdeWebServiceGet from this GameObject.
        /// </summary>
        public void Reset() {
            webserviceGetter = GetComponent<XdeWebServiceGet>();
        }
    }
}
