/*
 * Base for behaviours carrying a serialized integer id. Around serialization and deserialization,
 * the object registers with XsmUIDManager when its id is 0 or differs from the last value set
 * through Id. It unregisters when destroyed.
 */
using System;
using UnityEngine;

namespace RalmeTor.Core
{
    [Serializable]
    public abstract class XsmUniqueBehaviour : MonoBehaviour, ISerializationCallbackReceiver
    {
        public delegate void XUBHandler(XsmUniqueBehaviour aID);
        public static XUBHandler registerHandler;
        public static XUBHandler deregisterHandler;

        [SerializeField]
        [ReadOnly]
        [HideInInspector]
        int m_id;
        /// <summary>
        /// This isn't serialized, so after a load it is -1. A loaded object with id 42 therefore
        /// registers, because 42 differs from -1.
        /// </summary>
        int m_init = -1;

        public int Id
        {
            get
            {
                return m_id;
            }
        
            set
            {
                // Setting both fields keeps the serialization callbacks from registering again
                // until the stored id changes.
                m_id = value;
                m_init = value;
            }
        }

        public void OnAfterDeserialize()
        {
            if (m_id == 0 || m_id != m_init)
                XsmUIDManager.RegisterID(this);
        }

        public void OnBeforeSerialize()
        {
            if (m_id == 0 || m_id != m_init)
                XsmUIDManager.RegisterID(this);
        }

        void OnDestroy()
        {
            XsmUIDManager.UnregisterID(this);
        }
    }
}
