using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace XRTwin.Data
{
    /// <summary>
    /// CadPropertiesBehaviour is a Behaviour that stores cad properties.
    /// </summary>
    [System.Serializable]
    public class CadPropertiesBehaviour : Behaviour
    {
        /// <summary>
        /// The keys and values are parallel lists. The same index in both forms one property, so
        /// both lists must always be changed together.
        /// </summary>
        [BinaryField(0)][SerializeField] private List<string> m_keys;
        [BinaryField(1)][SerializeField] private List<string> m_values;

        /// <summary>
        /// Constructor.
        /// </summary>
        public CadPropertiesBehaviour(Feature p_feature) : base(p_feature)
        {
            m_keys = new List<string>();
            m_values = new List<string>();
        }

        /// <summary>
        /// Copy constructor.
        /// </summary>
        public CadPropertiesBehaviour(CadPropertiesBehaviour p_behaviour) : base(p_behaviour)
        {
            // ToList gives the copy its own lists. The strings themselves are shared, since
            // strings are immutable.
            m_keys = p_behaviour.m_keys.ToList();
            m_values = p_behaviour.m_values.ToList();
        }

        /// <summary>
        /// Clones the CadPropertiesBehaviour.
        /// </summary>
        /// <returns>The clone</returns>
        public override Behaviour Clone()
        {
            return new CadPropertiesBehaviour(Feature)
            {
                m_keys = m_keys.ToList(),
                m_values = m_values.ToList()
            };
        }

        /// <summary>
        /// Adds a new key-value pair
        /// </summary>
        /// <param name="p_key"></param>
        /// <param name="p_value"></param>
        public void AddProperty(string p_key, string p_value)
        {
            // Duplicate keys are accepted here, but BuildMap will then throw on Dictionary.Add.
            m_keys.Add(p_key);
            m_values.Add(p_value);
        }

        /// <summary>
        /// Builds a new Dictionnary with the key-value pairs
        /// </summary>
        /// <returns></returns>
        public Dictionary<string, string> BuildMap()
        {
            Dictionary<string, string> map = new Dictionary<string, string>();
            for (int i = 0; i < m_keys.Count; ++i)
            {
                // If the values list is shorter than the keys list, the indexing throws.
                map.Add(m_keys[i], m_values[i]);
            }
            return map;
        }

        /// <summary>
        /// Modifies a value associated to the key given in parameter.
        /// Returns true if the modification was successful.
        /// </summary>
        /// <param name="p_key"></param>
        /// <param name="p_value"></param>
        /// <returns></returns>
        public bool SetValue(string p_key, string p_value)
        {
            // Only the first occurrence of a duplicated key is updated.
            int index = m_keys.IndexOf(p_key);
            if (index == -1)
            {
                return false;
            }
            m_values[index] = p_value;
            return true;
        }


    }
}
