/*
 * Exchanges an Int8 variable through an injected UCVariableInt8, holding it in int fields. Offset
 * and scale are stored but not applied here. WriteValue records sentValue and then asks the
 * component to write.
 */
using UnityEngine;
using Zenject;
using XdeNetwork;
using RalmeTor.Core.Component;

namespace RalmeTor.Core
{
    [AddComponentMenu("XDE/Network/Xde Variable Int8")]
    public class XdeVariableInt8 : XdeVariable {
        #region fields
        [Inject] private UCVariableInt8 m_component = null;
        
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
	        // Runs after Zenject fills m_component. It registers only when the behaviour is
	        // enabled in the hierarchy.
	        if (XdeBehaviour.EnabledInHierarchy(this)) m_component.RegisterBehaviour(this);
        }
        
        #endregion

        #region public
        public UCVariableInt8 Component { get { return m_component; } }

        public override IUnityComponent UnityComponent { get { return m_component; } }

        public void WriteValue(int v)
        {
            sentValue = v;
            // When no component was injected, the new value is stored and nothing more happens.
            m_component?.Write();
        }

        #endregion
    }

}
