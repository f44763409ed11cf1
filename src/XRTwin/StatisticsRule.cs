/*
 * Filters entities for statistics by dropping any whose EntityType shares a flag bit with the
 * serialized exclusion mask. Evaluate materializes the kept entities into an array.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using XRTwin.Data;

namespace XRTwin
{
    [CreateAssetMenu(fileName = "StatisticsRule", menuName = "XRTwin/StatisticsRule", order = 1)]
    public class StatisticsRule : ScriptableObject
    {
        [SerializeField]
        private EntityType m_excludedEntities;

        public Entity[] Evaluate(IEnumerable<Entity> p_entities)
        {
            return p_entities.Where(IsNotExcluded).ToArray();
        }

        private bool IsNotExcluded(Entity p_entity)
        {
            // Bitwise AND: an entity is kept only when none of its type bits are in the mask.
            return (p_entity.EntityType & m_excludedEntities) == 0;
        }
    }
}
