using System;
using System.Collections.Generic;

namespace XRTwin.Data
{
    /// <summary>
    /// Serializable representation of an entity and it's behaviours.
    /// </summary>
    [Serializable]
    public class EntityRecord
    {
        public EntityType entityType;
        public List<BehaviourRecord> behaviours;
        public int index;
        public int parent;
        public int child;
        public int sibling;

        EntityRecord m_parent;
        public EntityRecord Parent => m_parent;

        /// <summary>
        /// Children are not serialized; the hierarchy is stored through index, parent, child and
        /// sibling and restored by RepairHierarchy.
        /// </summary>
        [NonSerialized]
        List<EntityRecord> m_children;
        public IEnumerable<EntityRecord> Children => m_children;

        public EntityRecord()
        {
            m_parent = null;
            m_children = new List<EntityRecord>();
        }

        /// <summary>
        /// Generates an Entity record from the datamodel
        /// </summary>
        /// <param name="p_entity">The XR entity</param>
        /// <param name="p_parent">The entity parent</param>
        public EntityRecord(SceneEntity p_entity, EntityRecord p_parent = null)
        {
            entityType = p_entity.EntityType;
            behaviours = new List<BehaviourRecord>(p_entity.Behaviours.Count);
            foreach (var l_behaviour in p_entity.Behaviours)
            {
                // Resolves the behaviour type from the entity's own type, so root entities
                // need no parent record.
                Type l_type = Behaviour.GetType(l_behaviour.Feature, entityType);
                // Behaviours whose type cannot be resolved are dropped from the record.
                if (l_type != null)
                {
                    behaviours.Add(new BehaviourRecord(l_behaviour, l_type));
                }
            }

            // -1 marks every link as unset until the datamodel record assigns indices.
            index = -1;
            parent = -1;
            child = -1;
            sibling = -1;

            m_parent = p_parent;
            m_children = new List<EntityRecord>(p_entity.Children.Length);
            foreach (var l_entity in p_entity.Children)
            {
                // Only SceneEntity children are recorded; other child kinds are skipped.
                if (l_entity is SceneEntity l_childEntity)
                {
                    m_children.Add(new EntityRecord(l_childEntity, this));
                }
            }
        }

        /// <summary>
        /// Generates a new Entity record from a list of behaviours
        /// </summary>
        /// <param name="p_behaviours">The list of behaviours</param>
        /// <param name="p_entityType">The type of the entity</param>
        /// <param name="p_parent">The record of the entity parent</param>
        public EntityRecord(List<Behaviour> p_behaviours, EntityType p_entityType, EntityRecord p_parent = null)
        {
            entityType = p_entityType;
            behaviours = new List<BehaviourRecord>(p_behaviours.Count);
            foreach (var l_behaviour in p_behaviours)
            {
                Type l_type = Behaviour.GetType(l_behaviour.Feature, entityType);
                if (l_type != null)
                {
                    behaviours.Add(new BehaviourRecord(l_behaviour, l_type));
                }
            }

            index = -1;
            parent = -1;
            child = -1;
            sibling = -1;

            m_parent = p_parent;
            m_children = new List<EntityRecord>();
        }

        ///<summary>
        ///Adds a child to the record (in memory)
        ///</summary>
        public void AddChild(EntityRecord p_record)
        {
            // Sets the back reference too, so Parent is valid after RepairHierarchy.
            p_record.m_parent = this;
            m_children.Add(p_record);
        }
    }
}
