/*
 * Exchanges a double through an injected UCVariableDoubleUInt16. The sent and received values are
 * double fields, with offset and scale settings kept beside them but never applied in this class.
 * WriteValue stores sentValue and then calls the component's Write.
 */
using System;
using UnityEngine;
using Zenject;
using XdeNetwork;
using RalmeTor.Core.Component;

namespace RalmeTor.Core
{
    [AddComponentMenu("XDE/Network/Xde Variable Double UInt16")]
    public class XdeVariableDoubleUInt16 : XdeVariable {
        #region fields
        [Inject] private UCVariableDoubleUInt16 m_component = null;

        #region inspector settings
        public double offset = 0;
        [Header("scaling")]
        public double scale = 1;
        [Header("send/receive")]
        [ReadOnly] public double receivedValue = 0;
        [Tooltip("value to be send")]
        public double sentValue = 0;
        #endregion
        #endregion

        #region init
        
        [Inject]
        private void Register() {
	        // Zenject runs this after field injection. A behaviour disabled in the hierarchy stays
	        // unregistered.
	        if (XdeBehaviour.EnabledInHierarchy(this)) m_component.RegisterBehaviour(this);
        }
        
        #endregion

        #region public
        public UCVariableDoubleUInt16 Component { get { return m_component; } }

        public override IUnityComponent UnityComponent { get { return m_component; } }

        public void WriteValue(double v)
        {
            sentValue = v;
            // When m_component is null, only sentValue changes and nothing is written.
            m_component?.Write();
        }
        #endregion
    }

}
