/*
 * Exchanges a double through an injected UCVariableDouble, keeping offset and scale settings next
 * to the sent and received values. This class never applies offset or scale itself. WriteValue
 * records sentValue and then triggers the component's Write.
 */
using System;
using UnityEngine;
using Zenject;
using XdeNetwork;
using RalmeTor.Core.Component;

namespace RalmeTor.Core
{
    [AddComponentMenu("XDE/Network/Xde Variable Double")]
    public class XdeVariableDouble : XdeVariable {
        #region fields
        [Inject] private UCVariableDouble m_component = null;

        #region inspector settings
        public double offset = 0;
        [Header("scaling")]
        public double scale = 1;
        [Header("send/receive")]
        [ReadOnly] public double receivedValue = 0.0;
        [Tooltip("value to be send")]
        public double sentValue = 0.0;
        #endregion
        #endregion

        #region init

        [Inject]
        private void Register() {
	        // Runs after field injection, so m_component is available. Registration happens only
	        // when enabled in the hierarchy.
	        if (XdeBehaviour.EnabledInHierarchy(this)) m_component.RegisterBehaviour(this);
        }

        #endregion

        #region public
        public UCVariableDouble Component { get { return m_component; } }

        public override IUnityComponent UnityComponent { get { return m_component; } }

        public void WriteValue(double v)
        {
            sentValue = v;
            // Skipped when no component was injected. sentValue still keeps the new value.
            m_component?.Write();
        }

        #endregion
    }

}
