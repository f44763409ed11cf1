/*
 * Holds the tree of scene entities. Each entity keeps a parent link, an ordered child list, and
 * features paired with behaviour objects that store per-feature data. Reparenting methods detach a
 * child from its old parent through RemoveChild, set the new parent with SetParent, which may
 * raise EntityReParented, and then update the child list. Some of them also call the abstract
 * ReparentScenePart so subclasses can move the matching scene object. Path, Depth, IsVisible and
 * IsCombined walk up the parent chain, while GetDeepChildren and IsDescendant walk down it.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using System.Linq;

namespace XRTwin.Data
{
    public abstract class Entity : IEntityBase
    {
        public abstract string Name { get; set; }

        private readonly int m_id;
        public int Id => m_id;

        public string Icon { get; set; }

        /// <summary>
        /// Built recursively from the top. An entity named B under A under the parentless top gives
        /// "root/A/B", because the top entity always yields "root" whatever its name.
        /// </summary>
        public string Path => Parent != null ? Parent.Path + "/" + Name : "root";

        /// <summary>
        /// Keeps insertion order, and GetChildIndex and the insert methods rely on it.
        /// </summary>
        protected readonly List<Entity> m_children;

        protected readonly IEntityManager m_manager;

        /// <summary>
        /// Parallel to m_featureType: a feature can be listed here without a behaviour when the
        /// factory returns none.
        /// </summary>
        protected readonly List<Behaviour> m_behaviour;

        private Entity m_parent;

        public HierarchyConfiguration HierarchyConfiguration { get; set; }
        public InspectorConfiguration InspectorConfiguration { get; set; }

        public event Action<bool> VisibilityChanged;

        public event Action<string> NameChanged;

        public event EntityParentChangedHandler EntityReParented;

        /// <summary>
        /// Returns the type of the entity
        /// </summary>
        public virtual EntityType EntityType => EntityType.NODE;

        private readonly List<Feature> m_featureType;

        public List<Behaviour> Behaviours => m_behaviour;
        public List<Feature> FeaturesTypes => m_featureType;

        public Entity Parent => m_parent;

        public bool HasParent => Parent != null;
        /// <summary>
        /// Direct children of the parentless top also count as root, so Depth starts at 0 for them.
        /// </summary>
        public bool IsRoot => (Parent == null || Parent.Parent == null);
        public int Depth
        {
            get
            {
                // For top > A > B, B has depth 1 + A.Depth (0) = 1.
                if (IsRoot)
                    return 0;
                else
                    return 1 + Parent.Depth;
            }
        }

        /// <summary>
        /// True if any ancestor, at any level, carries COMBINED.
        /// </summary>
        public bool IsCombined => Parent != null && (Parent.HasFeature(Feature.COMBINED) || Parent.IsCombined);

        /// <summary>
        /// Returns a copy, so callers cannot change the child list through it.
        /// </summary>
        public Entity[] Children => m_children.ToArray();

        /// <summary>
        /// Returns true is the object has at least one child
        /// </summary>
        public bool HasChildren => m_children.Count != 0;

        public abstract void ReparentScenePart(Entity p_child);
        public abstract void Clone();

        public IEntityManager Manager => m_manager;

        public bool IsVisible
        {
            get
            {
                // Requires an IDENTITY behaviour. Visible only when this entity and every ancestor
                // have their own flag set.
                TryGetBehaviour<IdentityBehaviour>(Feature.IDENTITY, out IdentityBehaviour identityBehaviour);
                if (identityBehaviour.isSelfVisible)
                {
                    bool? isParentVisible = Parent?.IsVisible;
                    return isParentVisible ?? true;
                }

                return false;
            }
            set
            {
                // Stores only this entity's own flag and lets the manager show or hide it.
                // Ancestors and descendants keep their flags.
                TryGetBehaviour<IdentityBehaviour>(Feature.IDENTITY, out IdentityBehaviour identityBehaviour);
                identityBehaviour.isSelfVisible = value;
                Manager.ShowEntity(this, value);
            }
        }

        /// <summary>
        /// Entity with id 0, no manager and no icon.
        /// </summary>
        protected Entity()
        {
            m_id = 0;
            m_children = new List<Entity>();
            m_manager = null;
            m_behaviour = new List<Behaviour>();
            m_featureType = new List<Feature>();
            SetParent(null, false);
        }
        protected Entity(IEntityManager p_manager)
        {
            // Fresh id from the shared generator. The other constructor reuses a known id instead.
            m_id = EntityGenerator.Instance.GetId();
            m_children = new List<Entity>();
            m_manager = p_manager;
            m_behaviour = new List<Behaviour>();
            m_featureType = new List<Feature>();
            SetParent(null, false);
            Icon = p_manager.IconName;
        }

        protected Entity(IEntityManager p_manager, int p_id)
        {
            m_id = p_id;
            m_children = new List<Entity>();
            m_manager = p_manager;
            m_behaviour = new List<Behaviour>();
            m_featureType = new List<Feature>();
            SetParent(null, false);
            Icon = p_manager.IconName;
        }

        /// <summary>
        /// Only the parent link changes. The child lists are left to the caller, and the event
        /// fires only when asked and someone listens.
        /// </summary>
        internal void SetParent(Entity p_parent, bool p_notify = true)
        {
            Entity previousParent = m_parent;
            m_parent = p_parent;

            if (p_notify && EntityReParented != null)
            {
                EntityReParented.Invoke(this, previousParent, p_parent);
            }
        }

        public abstract void Destroy(HashSet<IEntityManager> p_managers);

        public abstract void Clean();

        public abstract void RefreshTransformHandler();

        /// <summary>
        /// Checks ancestors only; this entity's own type is ignored.
        /// </summary>
        public bool HasRigidbodyInParents()
        {
            if (Parent == null)
                return false;
            if (Parent.EntityType == EntityType.RIGIDBODY)
                return true;
            return Parent.HasRigidbodyInParents();
        }

        /// <summary>
        /// Returns the index of a direct child control in this control.
        /// </summary>
        public int GetChildIndex(Entity p_child)
        {
            return m_children.IndexOf(p_child);
        }

        /// <summary>
        /// Always appends at the end, after detaching the child from any previous parent.
        /// </summary>
        public void AddChildToRoot(Entity p_child, bool p_notify = true)
        {
            if (p_child.HasParent)
            {
                p_child.Parent.RemoveChild(p_child);
            }

            p_child.SetParent(this, p_notify);
            m_children.Add(p_child);
            ReparentScenePart(p_child);
        }

        /// <summary>
        /// Adds a child at a specific location
        /// </summary>
        public void AddChild(Entity p_child, int p_index, bool p_notify = true)
        {
            if (p_child.HasParent)
            {
                p_child.Parent.RemoveChild(p_child);
            }

            p_child.SetParent(this, p_notify);

            // An index past the end appends. With 3 children, index 7 appends, while index 3
            // inserts at the end through Insert. A negative index makes Insert throw.
            if (m_children.Count < p_index)
            {
                m_children.Add(p_child);
            }
            else
            {
                m_children.Insert(p_index, p_child);
            }

            ReparentScenePart(p_child);
        }

        /// <summary>
        /// p_oldEntity must be a child, since FindIndex returns -1 otherwise and Insert throws.
        /// Inserting at its index pushes it one slot down, and it is then removed, so the new child
        /// takes its exact position. The new parent is notified, but the old child is detached
        /// silently.
        /// </summary>
        public virtual void ReplaceChild(Entity p_newChild, Entity p_oldEntity)
        {
            if (p_newChild.HasParent)
            {
                p_newChild.Parent.RemoveChild(p_newChild, false);
            }
            p_newChild.SetParent(this);
            m_children.Insert(m_children.FindIndex(p_entity => p_entity == p_oldEntity), p_newChild);

            p_oldEntity.SetParent(null, false);
            m_children.Remove(p_oldEntity);
        }

        /// <summary>
        /// Removes the specified control from this control.
        /// </summary>
        public virtual void RemoveChild(Entity p_child, bool p_resetTransform = false)
        {
            // Detaches silently: no EntityReParented event is raised.
            p_child.SetParent(null, false);
            m_children.Remove(p_child);
        }

        /// <summary>
        /// Inserts a child at a certain index
        /// </summary>
        public virtual void InsertChild(Entity p_child, int p_index)
        {
            if (p_child.HasParent)
            {
                p_child.Parent.RemoveChild(p_child, false);
            }

            // Notifies listeners but does not call ReparentScenePart. p_index must lie between 0
            // and the child count.
            p_child.SetParent(this);
            m_children.Insert(p_index, p_child);
        }

        /// <summary>
        /// Removes all controls in this control.
        /// </summary>
        public virtual void Clear()
        {
            // Detaches this entity from its parent and all direct children from it. Grandchildren
            // stay attached to their own parents.
            if (HasParent)
                Parent.RemoveChild(this, false);

            foreach (Entity child in m_children)
            {
                child.SetParent(null, false);
            }

            m_children.Clear();
        }

        /// <summary>
        /// Returns all children and child controls in this control.
        /// </summary>
        public Entity[] GetDeepChildren()
        {
            // Order is post-order and excludes this entity. For A > B > C, A returns [C, B].
            List<Entity> children = new List<Entity>();
            foreach (Entity child in m_children)
            {
                child.FetchChildren(children);
            }

            return children.ToArray();
        }

        public Entity[] GetAllParents()
        {
            // Ordered from the topmost ancestor down to the direct parent, excluding this entity.
            // For top > A > B, B returns [top, A].
            if (Parent == null)
                return new Entity[0];

            List<Entity> parents = new List<Entity>();
            Parent.FetchParents(parents);

            return parents.ToArray();
        }

        /// <summary>
        /// Returns true if p_child is a descendant of this entity.
        /// </summary>
        public bool IsDescendant(Entity p_child)
        {
            // Depth-first search through all levels below this entity.
            return m_children.Contains(p_child) ||
                m_children.Any(p_directChild => p_directChild.IsDescendant(p_child));
        }

        /// <summary>
        /// Called by GetDeepChildren() to collect all child controls recursively.
        /// </summary>
        protected virtual void FetchChildren(List<Entity> p_entities)
        {
            foreach (Entity child in m_children)
            {
                child.FetchChildren(p_entities);
            }

            p_entities.Add(this);
        }

        /// <summary>
        /// Called by GetAllParents() to collect all parent controls recursively.
        /// </summary>
        protected virtual void FetchParents(List<Entity> p_entities)
        {
            if (Parent != null)
            {
                Parent.FetchParents(p_entities);
            }

            p_entities.Add(this);
        }

        public bool HasFeature(Feature p_feature)
        {
            return m_featureType.Contains(p_feature);
        }

        public bool TryGetBehaviour<T>(Feature p_feature, out T p_behaviour) where T : Behaviour
        {
            // Takes the first behaviour for the feature. It returns false when none exists or the
            // type does not match T.
            Behaviour behaviour = m_behaviour.Find(a => a.Feature == p_feature);
            p_behaviour = behaviour as T;
            return p_behaviour != null;
        }

        public void AddFeature(Feature p_feature)
        {
            // The feature is always listed, even when no behaviour is created for it. Callers
            // check HasFeature first to avoid duplicates.
            m_featureType.Add(p_feature);
            Behaviour newBehaviour = Behaviour.CreateBehaviour(p_feature, EntityType);
            if (newBehaviour != null)
            {
                m_behaviour.Add(newBehaviour);
            }
        }

        public void RemoveFeature(Feature p_feature, int p_index = 0)
        {
            // Removes only the first matching behaviour and the first occurrence of the feature.
            if (TryGetBehaviour(p_feature, out Behaviour l_behaviour))
            {
                m_behaviour.Remove(l_behaviour);
            }
            m_featureType.Remove(p_feature);
        }

        public void CopyFeature(List<Behaviour> p_features, bool p_updateFeature = true)
        {
            foreach (Behaviour l_feature in p_features)
            {
                Behaviour existingFeature = m_behaviour.Find(p_behaviour => p_behaviour.Feature == l_feature.Feature);
                if (existingFeature != null)
                {
                    // An existing behaviour takes on the values. A missing one is added as the
                    // same instance passed in, so both entities then share that object.
                    existingFeature.Copy(l_feature);
                }
                else
                {
                    m_behaviour.Add(l_feature);
                    m_featureType.Add(l_feature.Feature);
                }
            }
        }

        protected virtual void OnNameChanged(string p_name)
        {
            NameChanged?.Invoke(p_name);
        }

        public void SetVisibility(bool p_value)
        {
            IsVisible = p_value;
        }

        public void ToggleVisibility()
        {
            // Reads the effective visibility. If a parent is hidden, IsVisible is false, so the
            // toggle sets this entity's own flag to true.
            IsVisible = !IsVisible;
        }
    }
}
