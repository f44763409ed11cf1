using System;
using UnityEngine;

namespace XRTwin.Data
{
    /// <summary>
    /// EntityCondition is an IModelCondition that checks the presence of any EntityType in an Entity instance and itself or it's part.
    /// </summary>
    [System.Serializable]
    public class EntityCondition : IModelCondition
    {
        [SerializeField] private Scope m_scope;

        [SerializeField] private EntityType m_typeFlag;
        [SerializeField] private bool m_hasType;

        public Scope Scope { get { return m_scope; } }

        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="p_scope">The scope in which to Evaluate</param>
        /// <param name="p_typeFlag">The type to evaluate</param>
        public EntityCondition(Scope p_scope, EntityType p_typeFlag, bool hasType)
        {
            m_scope = p_scope;
            m_typeFlag = p_typeFlag;
            m_hasType = hasType;

        }

        /// <summary>
        /// Evaluates the EntityCondition in the Entity instance.
        /// </summary>
        /// <param name="p_entity">The entity on which to evaluate the condition</param>
        /// <returns>True if conditions is respected, false otherwise</returns>
        public bool Evaluate(Entity p_entity)
        {
            switch (Scope)
            {
                case Scope.SELF:
                    // HasFlag is called on the configured mask with the entity's type as argument,
                    // so this is true when every bit of the entity's type lies inside m_typeFlag.
                    // An entity type of NONE (zero) always passes HasFlag.
                    return m_typeFlag.HasFlag(p_entity.EntityType) == m_hasType; // if the Entity has the EntityType

                case Scope.PARENTS:
                    // The first parent whose type is covered by the mask decides the result. With
                    // no matching parent the result is the negation of m_hasType.
                    foreach (var parent in p_entity.GetAllParents())
                    {
                        if (m_typeFlag.HasFlag(parent.EntityType))
                            return m_hasType; // if one of the parents has the type, m_hasType is returned
                    }
                    // otherwise, the opposite of m_hasType is returned
                    return !m_hasType; // if the Entity had no parents, this will return true.

                case Scope.CHILDREN:
                    // The first child whose type is covered by the mask decides the result. With
                    // no matching child (or no children) the result is !m_hasType.
                    foreach (var part in p_entity.GetDeepChildren())
                    {
                        if (m_typeFlag.HasFlag(part.EntityType))
                            return m_hasType;
                    }
                    return !m_hasType;

                // Any other scope value makes the condition fail rather than pass.
                default: return false;

            }
        }
    }
}
