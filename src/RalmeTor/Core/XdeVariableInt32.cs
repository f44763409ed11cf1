/*
 * Exchanges an Int32 value through an injected UCVariableInt32. Offset and scale sit beside the
 * sent and received values, and this class does not use them. WriteValue stores sentValue and then
 * calls the component's Write.
 */
using System;
using UnityEngine;
using Zenject;
using XdeNetwork;
using RalmeTor.Core.Component;

namespace RalmeTor.Core
{
    [AddComponentMenu("XDE/Network/Xde Variable Int32")]
    public class XdeVariableInt32 : XdeVariable {
        #region fields
        [Inject] private UCVariableInt32 m_component = null;
        
        #region inspector settings
        public int offset = 0;
        [Header("scaling")]
        public int scale = 1;
        [Header("send/receive")]
        [ReadOnly] public int receivedValue = 0;
        [Tooltip("value to be send")]
        public int sentValue = 0;
        #endregion
        #endregion

        #region init
        
        [Inject]
        private void Register() {
	        // Zenject invokes this after field injection. Nothing is registered for a behaviour
	        // disabled in the hierarchy.
	        if (XdeBehaviour.EnabledInHierarchy(this)) m_component.RegisterBehaviour(this);
        }
        
        #endregion

        #region public
        public UCVariableInt32 Component { get { return m_component; } }

        public override IUnityComponent UnityComponent { get { return m_component; } }

        public void WriteValue(int v)
        {
            sentValue = v;
            // The null-conditional call leaves sentValue set even when nothing is sent.
            m_component?.Write();
        }

        #endregion
    }

}
