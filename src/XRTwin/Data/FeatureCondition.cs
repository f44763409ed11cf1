using System;
using UnityEngine;

namespace XRTwin.Data
{
    /// <summary>
    /// FeatureCondition is an IModelCondition that checks the presence of a certain Feature in a Entity instance or it's part. 
    /// </summary>
    [System.Serializable]
    public class FeatureCondition : IModelCondition
    {
        [SerializeField] private Scope m_scope;

        [SerializeField] private Feature m_feature;
        [SerializeField] private bool m_hasFeature;

        public Scope Scope { get { return m_scope; } }

        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="p_scope">The scope in which to Evaluate</param>
        /// <param name="p_feature">The feature to evaluate</param>
        public FeatureCondition(Scope p_scope, Feature p_feature, bool p_hasFeature)
        {
            m_scope = p_scope;
            m_feature = p_feature;
            m_hasFeature = p_hasFeature;

        }

        /// <summary>
        /// Evaluates the FeatureCondition in the Entity instance.
        /// </summary>
        /// <param name="p_entity">The entity on which to evaluate the condition</param>
        /// <returns>True if conditions is respected, false otherwise</returns>
        public bool Evaluate(Entity p_entity)
        {
            switch (Scope)
            {
                case Scope.SELF:
                    // The result is true when the presence of the feature on the entity equals the
                    // m_hasFeature setting. So false means "must not have" the feature.
                    return p_entity.HasFeature(m_feature) == m_hasFeature; // if the Entity has the Feature

                case Scope.PARENTS:
                    // Only the first parent carrying the feature matters. If no parent carries it,
                    // or there are no parents, the result is !m_hasFeature.
                    foreach (var parent in p_entity.GetAllParents())
                    {
                        if (parent.HasFeature(m_feature))
                            return m_hasFeature; // if one of the parents has the feature, m_hasFeature is returned
                    }
                    // otherwise, the opposite of m_hasFeature is returned
                    return !m_hasFeature; // if the Entity had no parents, this will return true.

                case Scope.CHILDREN:
                    foreach (var part in p_entity.GetDeepChildren())
                    {
                        // The loop stops at the first child carrying the feature. With
                        // m_hasFeature false, one child with the feature is enough to return
                        // false.
                        if (part.HasFeature(m_feature))
                            return m_hasFeature;
                    }
                    return !m_hasFeature;

                // An unknown scope never satisfies the condition.
                default: return false;
            }
        }
    }
}
