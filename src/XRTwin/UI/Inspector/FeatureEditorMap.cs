/*
 * A ScriptableObject asset that pairs features with editor prefabs and holds the feature rules
 * that decide which features a selection offers. CreateRules replaces the rule list with a fresh
 * set from FeatureRuleFactory. Evaluate runs every rule on each entity and keeps only the features
 * that all entities share.
 */
using System.Collections.Generic;
using System.Linq;
using XRTwin.AppLogic;
using XRTwin.Data;

using UnityEngine;

namespace XRTwin.UI.Inspector
{
    [CreateAssetMenu(fileName = "FeatureEditorMap", menuName = "XRTwin/Library/FeatureEditor", order = 1)]
    public class FeatureEditorMap : ScriptableObject
    {
        /// <summary>
        /// One map entry: an editor prefab together with its feature, entity type,
        /// multiple-allowance flag and required features. It is exposed read-only through Map.
        /// </summary>
        [System.Serializable]
        public class FeatureEditor
        {
            public Feature m_feature = default;
            public EntityType m_entityType = default;
            public bool m_allowMultiple = default;
            public GameObject m_editor = default;
            public FeatureRegistry.Feature[] m_requiredFeatures;
        }

        [SerializeField]
        private List<FeatureEditor> m_map = default;

        [SerializeField]
        private List<FeaturesRule> m_featuresRules = default;

        public IEnumerable<FeatureEditor> Map => m_map;

        public void CreateRules()
        {
            m_featuresRules.Clear();
            FeatureRuleFactory l_featureRuleFactory = new FeatureRuleFactory();
            m_featuresRules = l_featureRuleFactory.CreateRules();
        }
        /// <summary>
        /// Returns true only when at least one feature is common to every entity, and p_features
        /// holds that intersection. Example: rules giving A {T,M} and B {T} return {T} and true;
        /// adding C {M} empties the set and returns false. An empty input also returns false.
        /// </summary>
        public bool Evaluate(IEnumerable<Entity> p_entity, out HashSet<Feature> p_features)
        {
            p_features = new HashSet<Feature>();

            // Reuses the input if it is already a list, so the sequence is not enumerated a second
            // time.
            List<Entity> l_entities = p_entity as List<Entity> ?? p_entity.ToList();
            if (l_entities.Count == 0)
            {
                return false;
            }

            IEnumerable<Feature> l_firstResult = m_featuresRules.SelectMany(p_rule => p_rule.Evaluate(l_entities[0])).Distinct();
            p_features.UnionWith(l_firstResult);

            if (p_features.Count == 0)
            {
                return false;
            }

            for (int l_index = 1; l_index < l_entities.Count; ++l_index)
            {
                Entity l_entity = l_entities[l_index];

                IEnumerable<Feature> l_nextResult = m_featuresRules.SelectMany(p_rule => p_rule.Evaluate(l_entity)).Distinct();
                // Each later entity narrows the set to the features it also yields.
                p_features.IntersectWith(l_nextResult);

                // Stops as soon as nothing is shared, because further intersections cannot add
                // features back.
                if (p_features.Count == 0)
                {
                    return false;
                }
            }

            return true;
        }
    }
}
