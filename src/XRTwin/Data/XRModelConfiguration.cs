using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace XRTwin.Data
{
    /// <summary>
    /// A Scriptable object with the aim of providing the XR model configuration with an asset.
    /// </summary>
    [CreateAssetMenu(fileName = "XRModelConfiguration", menuName = "XRTwin/XRModelConfiguration", order = 0)]
    public class XRModelConfiguration : ScriptableObject, IModelConfiguration, ISerializationCallbackReceiver
    {
        /// <summary>
        /// This fallback is used for any EntityType that has no entry in m_content.
        /// </summary>
        private readonly HierarchyConfiguration m_defaultHierarchyConfiguration;
        private readonly InspectorConfiguration m_defaultInspectorConfiguration;

        /// <summary>
        /// Unity can't serialize a dictionary.
        /// Therefore, a list is used as a serialization.
        /// </summary>
        private Dictionary<EntityType, EntityModelConfiguration> m_content;
        /// <summary>
        /// This list is the only serialized form of m_content. The two are kept in sync by the
        /// serialization callbacks below.
        /// </summary>
        [SerializeField] private List<EntityModelConfiguration> m_entityConfigurations;

        [System.Serializable]
        private struct EntityModelConfiguration
        {
            public EntityType type;
            public HierarchyConfiguration hierarchyConfiguration;
            public InspectorConfiguration inspectorConfiguration;
        }

        /// <summary>
        /// Constructor.
        /// </summary>
        private XRModelConfiguration()
        {
            // The fields are set here, so the collections exist before Unity runs the
            // deserialization callback.
            m_content = new Dictionary<EntityType, EntityModelConfiguration>();
            m_entityConfigurations = new List<EntityModelConfiguration>();
            m_defaultHierarchyConfiguration = HierarchyConfiguration.Default();
            m_defaultInspectorConfiguration = InspectorConfiguration.Default();
        }

        /// <summary>
        /// Gets the Configuration of the hierarchy for every EntityType.
        /// </summary>
        /// <param name="p_type">EntityType for Configuration.</param>
        /// <returns>HierarchyConfiguration</returns>
        public HierarchyConfiguration GetHierarchyConfiguration(EntityType p_type)
        {
            // A type is matched by exact key. A combined-flag type falls back to the defaults
            // unless it has its own entry.
            if (m_content.ContainsKey(p_type))
            {
                return m_content[p_type].hierarchyConfiguration;
            }
            return m_defaultHierarchyConfiguration;
        }

        /// <summary>
        /// Gets the Configuration of the inspector for every EntityType.
        /// </summary>
        /// <param name="p_type">EntityType for Configuration.</param>
        /// <returns>InspectorConfiguration</returns>
        public InspectorConfiguration GetInspectorConfiguration(EntityType p_type)
        {
            if (m_content.ContainsKey(p_type))
            {
                return m_content[p_type].inspectorConfiguration;
            }
            return m_defaultInspectorConfiguration;
        }

        #region Serialization
        /// <summary>
        /// OnBeforeSerialize saves the content in a format that is supported by Unity.
        /// Since a dictionary is not supported, a list is used.
        /// </summary>
        public void OnBeforeSerialize()
        {
            // The list is rebuilt from the dictionary on every save, so edits made only to the
            // list before saving are overwritten.
            m_entityConfigurations.Clear();
            m_entityConfigurations.AddRange(m_content.Values);
        }

        /// <summary>
        /// OnAfterDeserialize loads the content from its Unity format into a dictionary.
        /// </summary>
        public void OnAfterDeserialize()
        {
            m_content.Clear();

            int length = m_entityConfigurations.Count;
            // Duplicates by type are removed so that Dictionary.Add below cannot throw. The first
            // entry of each type is kept.
            m_entityConfigurations = m_entityConfigurations.Distinct(new EntityConfigurationComparer()).ToList();

            if (m_entityConfigurations.Count < length)
            {

                Debug.LogWarning("Redundant element has been found. The redundancy has been removed. Data might have been lost");
                // After duplicates are removed, a default entry with type NONE is added if none
                // exists. That entry has every permission false.
                if (!m_entityConfigurations.Exists((config) => config.type == EntityType.NONE))
                    m_entityConfigurations.Add(new EntityModelConfiguration());
            }

            length = m_entityConfigurations.Count;
            for (int i = 0; i < length; ++i)
            {
                // The keys are unique here because of the Distinct step above.
                m_content.Add(m_entityConfigurations[i].type, m_entityConfigurations[i]);
            }

        }

        private class EntityConfigurationComparer : IEqualityComparer<EntityModelConfiguration>
        {
            public bool Equals(EntityModelConfiguration first, EntityModelConfiguration second)
            {
                if (first.type == second.type)
                    return true;

                return false;
            }

            public int GetHashCode(EntityModelConfiguration obj)
            {
                // A constant hash sends every element through Equals, so Distinct compares entries
                // only by type.
                return 0;
            }
        }
        #endregion
    }
}
