/*
 * Exchanges one boolean through an injected UCVariableBool. WriteValue stores the value to send in
 * sentValue and then asks the component to write it. receivedValue is read-only in the inspector.
 */
using UnityEngine;
using Zenject;
using XdeNetwork;
using RalmeTor.Core.Component;

namespace RalmeTor.Core
{
    [AddComponentMenu("XDE/Network/Xde Variable Bool")]
    public class XdeVariableBool : XdeVariable
    {
        #region fields
	    [Inject] private UCVariableBool m_component = null;

        #region inspector settings
        [Header("scaling")]
        public bool revert = false;
        [Header("send/receive")]
        [ReadOnly]
        public bool receivedValue = false;
        [Tooltip("value to be send")]
        public bool sentValue = false;
        #endregion
        #endregion

        #region init

        [Inject]
        private void Register() {
	        // Zenject calls [Inject] methods after injecting fields, so m_component is set here.
	        // Objects disabled in the hierarchy are never registered.
	        if (XdeBehaviour.EnabledInHierarchy(this)) m_component.RegisterBehaviour(this);
        }

        #endregion

        #region public
        public UCVariableBool Component { get { return m_component; } }

        public override IUnityComponent UnityComponent { get { return m_component; } }

        public void WriteValue(bool v)
        {
            // The value is stored even without a component. The null-conditional call then simply
            // does nothing.
            sentValue = v;
            m_component?.Write();
        }

        #endregion
    }

}
