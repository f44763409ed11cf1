/*
 * Exchanges a float through an injected UCVariableFloat, with float offset and scale settings that
 * this class stores but does not apply. WriteValue records sentValue and then asks the component
 * to write.
 */
using UnityEngine;
using Zenject;
using XdeNetwork;
using RalmeTor.Core.Component;

namespace RalmeTor.Core
{
    [AddComponentMenu("XDE/Network/Xde Variable FLoat")]
    public class XdeVariableFloat : XdeVariable
    {
        #region fields
        [Inject] private UCVariableFloat m_component = null;

        #region inspector settings
        public float offset = 0;
        [Header("scaling")]
        public float scale = 1.0f;
        [Header("send/receive")]
        [ReadOnly] public float receivedValue = 0.0f;
        [Tooltip("value to be send")]
        public float sentValue = 0.0f;
        #endregion
        #endregion

        #region init
        [Inject]
        private void Register() {
	        // Called by Zenject once fields are injected. It registers only when the behaviour is
	        // enabled in the hierarchy.
	        if (XdeBehaviour.EnabledInHierarchy(this)) m_component.RegisterBehaviour(this);
        }
        #endregion

        #region public
        public UCVariableFloat Component { get { return m_component; } }

        public override IUnityComponent UnityComponent { get { return m_component; } }

        public void WriteValue(float v)
        {
            sentValue = v;
            // The value is kept even when no component exists. The null-conditional operator then
            // skips the write.
            m_component?.Write();
        }

        #endregion
    }

}
