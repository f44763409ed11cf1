/*
 * An entity that may be bound to a Unity GameObject, its scene part. The IDENTITY behaviour holds
 * the name, visibility and instance id of that GameObject, and the TRANSFORM behaviour holds its
 * local transform; both are ensured during construction. Binding sets the scene part, copies its
 * name and lets the parent reparent it. It then optionally applies stored data, creates the
 * handlers, initialises behaviours and finally calls the subclass hook. Child operations keep
 * GameObject parenting in step with the entity hierarchy, and Clone, Destroy and Clean defer to
 * the owning manager.
 */
namespace XRTwin.Data
{
    using Battlehub.RTHandles;
    using System.Collections.Generic;
    using System.Linq;
    using UnityEngine;
    using UnityEngine.SceneManagement;

    public class SceneEntity : Entity
    {
        #region PROPERTIES

        #region OVERRIDE

        /// <summary>
        /// Handle also the renaming of the scene part
        /// </summary>
        public sealed override string Name
        {
            get
            {
                // The name is read from the IDENTITY behaviour, not from the GameObject.
                TryGetBehaviour(Feature.IDENTITY, out IdentityBehaviour l_identity);
                return l_identity.name;
            }
            set
            {
                TryGetBehaviour(Feature.IDENTITY, out IdentityBehaviour l_identity);
                l_identity.name = value;
                // The GameObject rename and OnNameChanged happen only when a scene part is bound;
                // an unbound entity just updates its identity data.
                if (ScenePart != null)
                {
                    ScenePart.name = value;
                    OnNameChanged(value);
                }
            }
        }

        #endregion

        #region SCENE ENTITY

        public GameObject ScenePart
        {
            get
            {
                return m_scenePart;
            }
            protected set
            {
                m_scenePart = value;
                if (value != null)
                {
                    TryGetBehaviour(Feature.IDENTITY, out IdentityBehaviour l_identity);
                    // The instance id is stored, and the polygon count is recomputed only when the
                    // id changes. Reassigning the same GameObject therefore triggers no recount.
                    if (l_identity.scenePart != value.GetInstanceID())
                    {
                        l_identity.scenePart = value.GetInstanceID();
                        if (TryGetBehaviour(Feature.STATISTICS, out StatisticsBehaviour l_statistics))
                        {
                            l_statistics.ComputePolygoneCount(value);
                        }
                    }
                }
                else
                {
                    TryGetBehaviour(Feature.IDENTITY, out IdentityBehaviour l_identity);
                    // Unbinding records -1 as the scene part id and passes null to the polygon
                    // count.
                    l_identity.scenePart = -1;
                    if (TryGetBehaviour(Feature.STATISTICS, out StatisticsBehaviour l_statistics))
                    {
                        l_statistics.ComputePolygoneCount(null);
                    }
                }
            }
        }

        public ITransformHandler TransformHandler
        {
            get
            {
                return m_transformHandler;
            }
            private set
            {
                // A null handler is ignored and the current one is kept.
                if (value == null) { return; }

                m_transformHandler = value;
                // Without a scene part only the handler is stored; the GameObject and the
                // TRANSFORM behaviour are left unchanged.
                if (ScenePart == null) { return; }

                // Applies the handler's position, Euler rotation and scale as local values,
                // mirrors them into the TRANSFORM behaviour, then raises TransformUpdated with a
                // null handle.
                ScenePart.transform.SetLocalPositionAndRotation(value.Position, Quaternion.Euler(value.Rotation));
                ScenePart.transform.localScale = value.Scale;
                if (TryGetBehaviour(Feature.TRANSFORM, out TransformBehaviour l_transformBehaviour))
                {
                    l_transformBehaviour.position = value.Position;
                    l_transformBehaviour.rotation = value.Rotation;
                    l_transformBehaviour.scale = value.Scale;
                }
                TransformUpdated?.Invoke(null);
            }
        }

        #region NETWORK

        public NetworkSubscriberHandler NetworkSubscriberHandler 
        {
            get
            {
                return m_networkSubscriberHandler;
            }
        }

        public NetworkPublisherHandler NetworkPublisherHandler
        {
            get
            {
                return m_networkPublisherHandler;
            }
        }

        #endregion


        #region PARTSOURCE

        public PartSourceHandler PartSourceHandler
        {
            get
            {
                return m_partSourceHandler;
            }
        }

        #endregion

        #endregion

        #endregion

        #region ATTRIBUTES

        private GameObject m_scenePart;
        protected ITransformHandler m_transformHandler;
        protected NetworkSubscriberHandler m_networkSubscriberHandler;
        protected NetworkPublisherHandler m_networkPublisherHandler;
        PartSourceHandler m_partSourceHandler;

        #endregion

        #region EVENTS

        /// <summary>
        /// Is raised when the transform properties for this entity have been
        /// changed due to external calls or through the transform handling
        /// </summary>
        public event System.Action<BaseHandle> TransformUpdated;

        #endregion

        #region CONSTRUCTORS

        /// <summary>
        /// Entity with no scenePart attached
        /// </summary>
        public SceneEntity() : base()
        {
            // ConfigureFeatures must run first, because setting ScenePart to null writes to the
            // IDENTITY behaviour. The initial handler has no Transform and uses the default
            // hierarchy configuration. All three constructors share this body.
            ConfigureFeatures();
            ScenePart = null;
            if (TryGetBehaviour(Feature.TRANSFORM, out TransformBehaviour l_transform))
            {
                TransformHandler = new TransformHandler(l_transform, null, HierarchyConfiguration.Default());
            }
        }

        /// <summary>
        /// Entity with no scenePart attached
        /// </summary>
        public SceneEntity(IEntityManager p_manager) : base(p_manager)
        {
            ConfigureFeatures();
            ScenePart = null;
            if (TryGetBehaviour(Feature.TRANSFORM, out TransformBehaviour l_transform))
            {
                TransformHandler = new TransformHandler(l_transform, null, HierarchyConfiguration.Default());
            }
        }

        /// <summary>
        /// Entity with no scenePart attached
        /// </summary>
        public SceneEntity(IEntityManager p_manager, int p_id) : base(p_manager, p_id)
        {
            ConfigureFeatures();
            ScenePart = null;
            if (TryGetBehaviour(Feature.TRANSFORM, out TransformBehaviour l_transform))
            {
                TransformHandler = new TransformHandler(l_transform, null, HierarchyConfiguration.Default());
            }
        }
        #endregion

        #region METHODS

        #region FILE IO

        /// <summary>
        /// Called for newly created SceneEntity or when the scenePart does not hold the data for example when the scene is loaded
        /// Creates the necessary handlers and features for this SceneEntity. 
        /// The Features are required to be setup before using this call.
        /// </summary>
        /// <param name="p_scenePart">Object to attach to this SceneEntity</param>
        public void BindScenePart(GameObject p_scenePart, bool p_resetScenePartFromData = false)
        {
            // A null scene part leaves the entity unbound and unchanged.
            if (p_scenePart == null) { return; }

            ScenePart = p_scenePart;
            // The Name setter also sets the GameObject name to the same value and raises
            // OnNameChanged.
            Name = ScenePart.name;


            // Reparenting under the parent's GameObject happens before the stored data is applied.
            // Stored positions are local, so they must be written once the final parent is in
            // place.
            if (Parent != null)
            {
                Parent.ReparentScenePart(this);
            }

            if (p_resetScenePartFromData)
            {
                ResetScenePartFromData();
            }

            // ConfigureHandlers reads ScenePart.transform, so it must run after ScenePart is set.
            ConfigureHandlers();
            InitFeatures();
            ConfigureScenePart(p_scenePart);
        }

        /// <summary>
        /// Only sets the GameObject and the name; handlers and behaviours stay unconfigured until
        /// ConfigureScenePart runs.
        /// </summary>
        internal void AttachScenePart(GameObject p_scenePart)
        {
            if (p_scenePart == null) { return; }

            ScenePart = p_scenePart;
            Name = ScenePart.name;
        }

        /// <summary>
        /// Called when a SceneEntity is resucritated from memory. It Configures all the previous attributes of this SceneEntity.
        /// It should not be called for a newly created SceneEntity.
        /// </summary>
        internal void ConfigureScenePart()
        {
            // Same sequence as BindScenePart with p_resetScenePartFromData true, but on the scene
            // part already attached.
            if (ScenePart == null) { return; }

            if (Parent != null)
            {
                Parent.ReparentScenePart(this);
            }
            ResetScenePartFromData();
            ConfigureHandlers();
            InitFeatures();
            ConfigureScenePart(ScenePart);
        }

        /// <summary>
        /// Used when the object is loaded from file and its transform holds no information
        /// </summary>
        private void ResetScenePartFromData()
        {
            ResetTransformToData();
            TryGetBehaviour(Feature.IDENTITY, out IdentityBehaviour l_identity);
            // Active state follows the stored isSelfVisible flag.
            ScenePart.SetActive(l_identity.isSelfVisible);
        }


        /// <summary>
        /// Used when the object is loaded from file and its transform holds no information
        /// </summary>
        private void ResetTransformToData()
        {
            TryGetBehaviour(Feature.TRANSFORM, out TransformBehaviour l_transform);
            ScenePart.transform.localPosition = l_transform.position;
            // The rotation is stored as Euler angles and converted to a quaternion here.
            ScenePart.transform.localRotation = Quaternion.Euler(l_transform.rotation);
            ScenePart.transform.localScale = l_transform.scale;
        }
        #endregion



        protected virtual void ConfigureScenePart(GameObject p_scenePart)
        {

        }

        protected virtual void ConfigureFeatures()
        {
            if (!HasFeature(Feature.IDENTITY))
            {
                AddFeature(Feature.IDENTITY);
            }
            if (!HasFeature(Feature.TRANSFORM))
            {
                AddFeature(Feature.TRANSFORM);
            }
        }

        protected virtual void ConfigureHandlers()
        {
            if (TryGetBehaviour(Feature.TRANSFORM, out TransformBehaviour l_transform))
            {
                // Replaces the constructor's detached handler with one bound to the GameObject
                // transform and this entity's HierarchyConfiguration. The network and part-source
                // handlers receive this handler, so they are built after it.
                TransformHandler = new TransformHandler(l_transform, ScenePart.transform, HierarchyConfiguration);
            }
            m_networkSubscriberHandler = new NetworkSubscriberHandler(this, TransformHandler);
            m_networkPublisherHandler = new NetworkPublisherHandler(this, TransformHandler);
            m_partSourceHandler = new PartSourceHandler(TransformHandler);
        }

        protected void InitFeatures()
        {
            foreach (Behaviour l_behaviour in Behaviours)
            {
                // Each behaviour is initialised with this entity as owner.
                l_behaviour.Init(this);
            }
        }

        public override void ReplaceChild(Entity p_newChild, Entity p_oldEntity)
        {
            base.ReplaceChild(p_newChild, p_oldEntity);
            if (p_newChild is SceneEntity l_newSceneEntity)
            {
                if (p_oldEntity is SceneEntity l_oldSceneEntity)
                {
                    // Only when both entities have distinct, non-null GameObjects: the new one
                    // goes under this scene part, and the old one is detached to the scene root,
                    // keeping its world pose.
                    if (l_newSceneEntity.ScenePart != null && l_oldSceneEntity.ScenePart != null && l_newSceneEntity.ScenePart != l_oldSceneEntity.ScenePart)
                    {
                        ReparentScenePart(l_newSceneEntity);
                        l_oldSceneEntity.ScenePart.transform.SetParent(null, true);
                    }
                }
            }
        }

        public override void RemoveChild(Entity p_child, bool p_resetTransform = false)
        {
            base.RemoveChild(p_child);
            // When p_resetTransform is set, the child's GameObject is detached to the scene root,
            // keeping its world pose; otherwise it stays parented.
            if (p_resetTransform)
            {
                if (p_child is SceneEntity l_sceneChild && l_sceneChild.ScenePart != null)
                {
                    l_sceneChild.ScenePart.transform.SetParent(null, true);
                }
            }

            
        }

        public override void InsertChild(Entity p_child, int p_index)
        {
            base.InsertChild(p_child, p_index);
            // The cast requires the child to be a SceneEntity; any other Entity type throws
            // InvalidCastException.
            ReparentScenePart((SceneEntity)p_child);
        }



        /// <summary>
        /// <inheritdoc/>
        /// </summary>
        public override void Clone()
        {
            // Cloning, destruction and cleaning are carried out by the owning manager.
            m_manager.CloneEntity(this);
        }

        /// <summary>
        /// <inheritdoc/>
        /// </summary>
        /// <param name="p_managers"></param>
        public override void Destroy(HashSet<IEntityManager> p_managers)
        {
            m_manager.DestroyEntity(this, p_managers);
        }

        public override void Clean()
        {
            m_manager.CleanEntity(this);
        }

        /// <summary>
        /// Destroy properly this SceneEntity
        /// </summary>
        public override void Clear()
        {
            // Base cleanup runs first. The GameObject is then removed by the manager's
            // ScenePartDestructor if one is set, otherwise by Object.Destroy.
            base.Clear();

            if (ScenePart != null)
            {
                if (m_manager.ScenePartDestructor != null)
                {
                    m_manager.ScenePartDestructor(this);
                }
                else
                {
                    Object.Destroy(m_scenePart);
                }
            }
        }

        public void ClearScenePart(bool p_clearInChildren = true)
        {
            // Only drops the reference; the GameObject is not destroyed. The children are iterated
            // over a copied array, and each must be a SceneEntity for the Cast.
            ScenePart = null;
            if (p_clearInChildren)
            {
                foreach (var l_child in m_children.Cast<SceneEntity>().ToArray())
                {
                    l_child.ClearScenePart(true);
                }
            }
        }

        /// <summary>
        /// Manages the parenting relation for the scene part
        /// </summary>
        public override void ReparentScenePart(Entity p_child)
        {
            if (p_child is SceneEntity l_sceneChild)
            {
                // SetParent keeps world position, so the child's pose in the world is unchanged
                // while its local transform is recomputed. Nothing happens if either entity is
                // unbound or the child's configuration forbids reparenting.
                if (ScenePart != null && l_sceneChild.ScenePart != null && l_sceneChild.HierarchyConfiguration.canReparentScenePart)
                {
                    l_sceneChild.ScenePart.transform.SetParent(ScenePart.transform, true);
                }
            }
        }

        /// <summary>
        /// Refresh this entity transform handler if has one
        /// </summary>
        public override void RefreshTransformHandler()
        {
            if (m_transformHandler != null)
            {
                m_transformHandler.Refresh();
            }
            // TransformUpdated is raised even when no handler exists.
            TransformUpdated?.Invoke(null);
        }

        /// <summary>
        /// Updates the position data and rise the transformUpdated event
        /// </summary>
        /// <param name="p_position">New position</param>
        public void OnPositionUpdated(Vector3 p_position)
        {
            // Each of the three update methods refreshes the whole transform handler and raises
            // TransformUpdated; the passed vector itself is not read here.
            RefreshTransformHandler();
        }

        /// <summary>
        /// Updates the rotation data and rise the transformUpdated event
        /// </summary>
        /// <param name="p_rotation"></param>
        public void OnRotationUpdated(Vector3 p_rotation)
        {
            RefreshTransformHandler();
        }

        /// <summary>
        /// Update the scale data and rise the transformUpdated event
        /// </summary>
        /// <param name="p_scale">New scale</param>
        public void OnScaleUpdated(Vector3 p_scale)
        {
            RefreshTransformHandler();
        }

        #endregion
    }
}
