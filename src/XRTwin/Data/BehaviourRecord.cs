/*
 * Holds a behaviour's Feature plus a JSON string that Unity's JsonUtility produces after
 * converting the behaviour to p_type.
 */
using System;
using UnityEngine;

namespace XRTwin.Data
{
    [Serializable]
    public class BehaviourRecord
    {
        [SerializeField]
        public Feature m_feature;

        [SerializeField]
        public string m_data;

        public BehaviourRecord(Behaviour p_behaviour, Type p_type)
        {
            m_feature = p_behaviour.Feature;
            m_data = JsonUtility.ToJson(Convert.ChangeType(p_behaviour, p_type));
        }
    }
}
