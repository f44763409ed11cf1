/*
 * Exchanges a string through an injected UCVariableString. It has no offset or scale settings,
 * only the received and sent text. WriteValue stores sentValue and then triggers the component's
 * Write.
 */
using System;
using UnityEngine;
using Zenject;
using XdeNetwork;
using RalmeTor.Core.Component;

namespace RalmeTor.Core
{
    [AddComponentMenu("XDE/Network/Xde Variable String")]
    public class XdeVariableString : XdeVariable {
        #region fields
        [Inject] private UCVariableString m_component = null;
        
        #region inspector settings
        [Header("Send/Receive")]
        [ReadOnly] public string receivedValue;
        [Tooltip("value to be sent")]
        public string sentValue;
        #endregion
        #endregion
        
        #region init
        
        [Inject]
        private void Register() {
	        // Zenject calls this after injecting fields. It registers only when the behaviour is
	        // enabled in the hierarchy.
	        if (XdeBehaviour.EnabledInHierarchy(this)) m_component.RegisterBehaviour(this);
        }
        
        #endregion

        #region public
        public UCVariableString Component { get { return m_component; } }

        public override IUnityComponent UnityComponent { get { return m_component; } }

        public void WriteValue(string v)
        {
            sentValue = v;
            // sentValue is assigned even when m_component is null. In that case the write is
            // skipped.
            m_component?.Write();
        }

        #endregion
    }

}
