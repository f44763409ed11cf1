/*
 * Flattens an entity tree into an index-based list that can be serialized, and rebuilds in-memory
 * links from such a list. Each EntityRecord gets its list position in index and refers to others
 * through parent, child (first child) and sibling (next sibling) indexes, with -1 meaning none.
 * One constructor walks, breadth-first, records built from a live SceneEntity tree. The other
 * orders records given by the serializer depth-first. RepairHierarchy turns the child and sibling
 * indexes back into Children lists.
 */
using System.Collections.Generic;
using System;

namespace XRTwin.Data
{
    /// <summary>
    /// Serializable representation of the XR datamodel.
    /// </summary>
    [Serializable]
    public class DatamodelRecord
    {
        /// <summary>
        /// Flat list whose order matches each record's index field.
        /// </summary>
        public List<EntityRecord> entities;

        /// <summary>
        /// The constructor used when the record is built from the actual datamodel.
        /// </summary>
        public DatamodelRecord(SceneEntity p_entity)
        {
            entities = new List<EntityRecord>();

            int l_index = 0;
            EntityRecord l_current = new EntityRecord(p_entity);

            entities.Add(l_current);
            // Breadth-first walk: the list grows while it is read, because each record appends its
            // children. For root R with children A and B, where A holds C, the list becomes R, A,
            // B, C; R.child = 1, A.sibling = 2, C.parent = 1, and B.sibling stays -1 because C has
            // another parent.
            for (; l_index < entities.Count; l_index++)
            {
                l_current = entities[l_index];
                entities.AddRange(l_current.Children);
                l_current.index = l_index;

                if (l_current.Parent != null)
                {
                    l_current.parent = l_current.Parent.index;
                    if (l_current.Parent.child == -1)
                    {
                        l_current.Parent.child = l_current.index;
                    }
                }

                // Children of one parent are appended together, so a sibling is always the next
                // entry with the same Parent.
                if (l_current.index < entities.Count - 1 && ReferenceEquals(entities[l_current.index + 1].Parent, l_current.Parent))
                {
                    l_current.sibling = l_current.index + 1;
                }
            }
        }

        /// <summary>
        /// The constructor used when the record is provided by the serializer and needs to be loaded before being applied to the XR datamodel.
        /// </summary>
        public DatamodelRecord(List<EntityRecord> p_record)
        {
            entities = new List<EntityRecord>();

            int l_index = 0;
            EntityRecord l_lastSibling = null;

            // Records pop in reverse of the given order, and children pushed after their parent
            // pop before anything below them, giving a depth-first walk in which each record gets
            // its index as it is popped.
            Stack<EntityRecord> l_dfsContainer = new Stack<EntityRecord>(p_record);
            Stack<EntityRecord> l_visitedWithParent = new Stack<EntityRecord>();

            while (l_dfsContainer.Count > 0)
            {
                EntityRecord l_current = l_dfsContainer.Pop();
                l_current.index = l_index++;
                if (l_lastSibling != null && ReferenceEquals(l_lastSibling.Parent, l_current.Parent))
                {
                    l_lastSibling.sibling = l_current.index;
                }
                else if (l_visitedWithParent.Count > 0 && ReferenceEquals(l_current.Parent, l_visitedWithParent.Peek().Parent))
                {
                    l_visitedWithParent.Pop().sibling = l_current.index;
                }
                else
                {
                    l_current.parent = l_current.Parent?.index ?? -1;
                }

                entities.Add(l_current);
                l_lastSibling = l_current;

                int l_nbChildren = 0;
                foreach (EntityRecord l_child in l_current.Children)
                {
                    l_dfsContainer.Push(l_child);
                    l_nbChildren++;
                }

                if (l_nbChildren > 0)
                {
                    l_visitedWithParent.Push(l_current);
                }
            }
        }

        /// <summary>
        /// Reestablishes links between entities.
        /// </summary>
        public void RepairHierarchy()
        {
            // Each call appends to the Children lists, so calling it twice adds every child twice.
            foreach (var l_entity in entities)
            {
                if (l_entity.child != -1)
                {
                    int l_next = l_entity.child;
                    while (l_next != -1)
                    {
                        EntityRecord l_child = entities[l_next];
                        l_entity.AddChild(l_child);
                        l_next = l_child.sibling;
                    }
                }
            }
        }
    }
}
