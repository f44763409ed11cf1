/*
 * Pairs a web service getter with an XdeRigidBodySlidingVelocity and the velocity offset, scale
 * and pointer settings, all held for an injected UCWSToRigidBodySlidingVelocity that this
 * behaviour registers with after injection.
 */
using UnityEngine;
using xde.client.core;
using RalmeTor.Core.Component;
using Zenject;

namespace RalmeTor.Core {
    [AddComponentMenu("XDE/Webservice/Xde WS To RigidBodySlidingVelocity")]
    public class XdeWSToRigidBodySlidingVelocity : XdeWSComponent {
        [Inject]
        private UCWSToRigidBodySlidingVelocity m_component;

        public XdeWebServiceGet webserviceGetter;
        public XdeRigidBodySlidingVelocity rbSlidingVelocity;
        public double velocityOffset = 0.0;
        public string velocityPointer = "";
        public double velocityScale = 1;

        /// <summary>
        /// Called by Zenject after injection; registers only if enabled in the hierarchy.
        /// </summary>
        [Inject]
        private void Register() {
            if (EnabledInHierarchy(this))
                m_component.RegisterBehaviour(this);
        }

        public override IUnityComponent UnityComponent {
            get { return m_component; }
        }

        public UCWSToRigidBodySlidingVelocity Component {
            get { return m_component; }
        }

        public override WsComponent WsComponent {
            get { return m_component.ClientComponent; }
        }

        /// <summary>
        /// Editor Reset hook: fills both references from components on the same GameObject.
        /// </summary>
        public void Reset() {
            webserviceGetter = GetComponent<XdeWebServiceGet>();
            rbSlidingVelocity =  GetComponent<XdeRigidBodySlidingVelocity>();
        }
    }
}
