/*
 * Names a web service and a resource for an injected UCWebServiceGet and registers itself with
 * that component after injection.
 */
using UnityEngine;
using xde.client.core;
using RalmeTor.Core.Component;
using Zenject;

namespace RalmeTor.Core {

    [AddComponentMenu("XDE/Webservice/Xde Web Service Get")]
    public class XdeWebServiceGet : XdeBehaviour {
        [Inject]
        private UCWebServiceGet m_component;

        public XdeWebService webservice;
        public string resource;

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

        public UCWebServiceGet Component {
            get { return m_component; }
        }
    }
}
