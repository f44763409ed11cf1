/*
 * Holds web service getter settings for position and velocity, plus an XdeUnitJointPDController,
 * next to an injected UCWSToUnitJointController that this behaviour registers with after
 * injection.
 */
using UnityEngine;
using xde.client.core;
using RalmeTor.Core.Component;
using Zenject;

namespace RalmeTor.Core {
    [AddComponentMenu("XDE/Webservice/Xde WS To UnitJointController")]
    public class XdeWSToUnitJointController : XdeWSComponent {
        [Inject]
        private UCWSToUnitJointController m_component;

        public XdeWebServiceGet webserviceGetter;
        public XdeUnitJointPDController controller;
        public double positionOffset = 0.0;
        public double velocityOffset = 0.0;
        public string positionPointer = "";
        public string velocityPointer = "";
        public double positionScale = 1;
        public double velocityScale = 1;
        /// <summary>
        /// Defaults to 2π, about 6.283.
        /// </summary>
        public double positionAmplitude = 2 * Mathf.PI;
        public bool useNearestPosition = false;

        /// <summary>
        /// Called by Zenject after injection; registers only when enabled in the hierarchy.
        /// </summary>
        [Inject]
        private void Register() {
            if (EnabledInHierarchy(this))
                m_component.RegisterBehaviour(this);
        }

        public override IUnityComponent UnityComponent {
            get { return m_component; }
        }

        public UCWSToUnitJointController Component {
            get { return m_component; }
        }

        public override WsComponent WsComponent {
            get { return m_component.ClientComponent; }
        }

        /// <summary>
        /// Editor Reset hook: takes the getter and the PD controller from this GameObject.
        /// </summary>
        public void Reset() {
            webserviceGetter = GetComponent<XdeWebServiceGet>();
            controller = GetComponent<XdeUnitJointPDController>();
        }
    }
}
