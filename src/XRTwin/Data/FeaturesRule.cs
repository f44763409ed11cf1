/*
 * Grants a set of features only when every one of its conditions holds for an entity.
 */
using System.Collections.Generic;

namespace XRTwin.Data
{
    [System.Serializable]
    public class FeaturesRule
    {
        public Feature[] availableFeatures;
        [UnityEngine.SerializeReference]
        private List<IModelCondition> m_conditions;

        public FeaturesRule(Feature[] p_availableFeatures, List<IModelCondition> p_conditions)
        {
            availableFeatures = p_availableFeatures;
            m_conditions = p_conditions;
        }

        public Feature[] Evaluate(Entity p_entity)
        {
            // Stops at the first failing condition and returns an empty array. With no conditions,
            // or when all pass, the stored array instance itself is returned.
            foreach (IModelCondition condition in m_conditions)
            {
                if (!condition.Evaluate(p_entity))
                    return new Feature[0];
            }
            return availableFeatures;
        }
    }
}
