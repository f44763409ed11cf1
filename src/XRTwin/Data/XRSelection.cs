using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace XRTwin.Data
{
    /// <summary>
    /// Ordered, duplicate-free list of selected scene entities that raises SelectionChanged after
    /// each mutation.
    /// </summary>
    public class XRSelection
    {
        public event Action SelectionChanged;

        private readonly List<SceneEntity> m_entities;

        /// <summary>
        /// Returns selected entities.
        /// </summary>
        public IEnumerable<SceneEntity> Entities
        {
            get => m_entities;
            set
            {
                SceneEntity[] l_newEntities = value.ToArray();
                m_entities.Clear();
                m_entities.AddRange(l_newEntities);

                // OnSelectionChanged takes the GameObjects snapshot after every change.
                OnSelectionChanged();
            }
        }

        /// <summary>
        /// Returns selected entities as GameObjects.
        /// </summary>
        public IEnumerable<GameObject> GameObjects { get; private set; }

        /// <summary>
        /// Constructor of <see cref="XRSelection"/> object.
        /// </summary>
        public XRSelection()
        {
            m_entities = new List<SceneEntity>();
            GameObjects = new List<GameObject>();
        }

        /// <summary>
        /// Clears selection.
        /// </summary>
        public void ClearSelection()
        {
            m_entities.Clear();
            // Fires even when the selection was already empty.
            OnSelectionChanged();
        }

        /// <summary>
        /// Removes p_entities from selection.
        /// </summary>
        /// <param name="p_entities">Entities to remove from selection.</param>
        public void RemoveEntities(IEnumerable<SceneEntity> p_entities)
        {
            // Go over the entities and remove them from selection.
            foreach (SceneEntity l_entity in p_entities)
            {
                m_entities.Remove(l_entity);
            }

            OnSelectionChanged();
        }

        public void RefreshSelection(IEnumerable<SceneEntity> p_entities)
        {
            // Removing and re-adding moves these entities to the end of the order and raises
            // SelectionChanged twice.
            RemoveEntities(p_entities);
            AddEntities(p_entities);
        }

        /// <summary>
        /// Adds p_entities to selection.
        /// </summary>
        /// <param name="p_entities">Entities to add to selection.</param>
        public void AddEntities(IEnumerable<SceneEntity> p_entities)
        {
            // Go over the entities and add them to selection if they are not already in there.
            foreach (SceneEntity l_entity in p_entities)
            {
                // Linear Contains keeps duplicates out, at quadratic cost for large selections.
                if (!m_entities.Contains(l_entity))
                {
                    m_entities.Add(l_entity);
                }
            }

            OnSelectionChanged();
        }

        /// <summary>
        /// Replaces the selection with p_entities and notifies the change.
        /// </summary>
        /// <param name="p_entities">Entities to set as selection.</param>
        public void UpdateSelectionIfNecessary(IEnumerable<SceneEntity> p_entities)
        {
            // Identity projection. The Entities setter copies the input before the current list is
            // cleared, so passing the selection's own Entities keeps it intact.
            IEnumerable<SceneEntity> l_selectedEntities = p_entities.Select(p_entity => p_entity);
            Entities = l_selectedEntities;
        }

        private void OnSelectionChanged()
        {
            GameObjects = m_entities.Select(p_o => p_o.ScenePart).ToArray();
            SelectionChanged?.Invoke();
        }

        /// <summary>
        /// Goes over selected entities and finds the one with highest parent that is also selected.
        /// </summary>
        /// <returns>A list of valid entities.</returns>
        public IEnumerable<SceneEntity> HighestSelectedEntities()
        {
            // All entities that are going to be returned
            HashSet<Entity> l_result = new HashSet<Entity>();

            // All entities that are going to be used but not going to be returned
            HashSet<Entity> l_visited = new HashSet<Entity>();

            // Go over entities
            foreach (SceneEntity l_entity in m_entities)
            {
                // Check if we've registered this entity.
                if (l_visited.Contains(l_entity))
                {
                    continue;
                }

                // Until we reach highest potential add it to visited and set l_currentParent to the above entity
                Entity l_currentParent = l_entity;
                // Walks to the root without stopping early, so the last hit is the topmost
                // selected ancestor. For example, with A > B > C and A and C selected, C resolves
                // to A.
                for (Entity l_parent = l_entity; l_parent.Parent != null; l_parent = l_parent.Parent)
                {
                    if (m_entities.Contains(l_parent.Parent))
                    {
                        l_currentParent = l_parent.Parent;
                    }
                }

                // Add current "correct" entity to results
                l_result.Add(l_currentParent);

                // Correct entity's all children has been merged with correct entity even if they are left out declaringly.
                l_visited.UnionWith(l_currentParent.GetDeepChildren().Intersect(m_entities).ToHashSet());
            }

            // Cast assumes every returned ancestor is a SceneEntity. Entries come from the
            // selection list or its parent chain.
            return l_result.Cast<SceneEntity>();
        }
    }
}
