using System;
using System.Collections.Generic;
using System.Linq;
using Interact;
using GARTATRO.RuntimeEditor;
using UnityEngine;
using UnityEngine.Events;
using XRTwin.Utilities;
#pragma warning disable 0067
#pragma warning disable 0108
#pragma warning disable 0114
#pragma warning disable 0219
#pragma warning disable 0649

namespace XRTwin.Data
{
    /// <summary>
    /// Manager to describe and control an entity before it is added to the graph, and to store it until it is
    /// deleted from the graph
    /// </summary>
    /// <typeparam name="T"><see cref="Type"/> of entity used into the manager</typeparam>
    public abstract class EntityManager<T> : IEntityManagerInternal, IEntityManager where T : SceneEntity
    {
        protected bool m_hasOperation;
        protected EntityOperation m_operation;
        
        protected EntityCreationEvent m_creation;

        /// <summary>
        /// Data buffer saving manager entities
        /// </summary>
        protected readonly SparseSet<T> m_entities;
        protected readonly Dictionary<int, SparseHandle> m_handleToEntityId;
        
        protected readonly List<T> m_temporary;

        protected abstract T CreateEntityFromData(List<Behaviour> p_data);
        protected abstract T CreateEntityFromScenePart(GameObject p_scenePart);
        protected abstract T CreateEntityForceId(List<Behaviour> p_data, int p_id);

        // Bindings
        /// <summary>
        /// <see cref="Func{T}"/> called to create a <see cref="Entity"/>
        /// </summary>
        public Func<Entity, GameObject> ScenePartCreator { get; set; }

        /// <summary>
        /// <see cref="Action{T}"/> called to destroy an <see cref="Entity"/>
        /// </summary>
        public Action<Entity> ScenePartDestructor { get; set; }
        
        // Suite Events

        /// <summary>
        /// <see cref="EntityCreationHandler"/> called when new <see cref="Entity"/> is created
        /// </summary>
        public event EntityCreationHandler EntitiesCreated;
        /// <summary>
        /// <see cref="EntityDeletionHandler"/> called when new <see cref="Entity"/> is removed
        /// </summary>
        public event EntityDeletionHandler EntitiesRemoved;
        /// <summary>
        /// <see cref="EntityUpdateHandler"/> called when an <see cref="Entity"/> is updated
        /// </summary>
        public event EntityUpdateHandler EntitiesUpdated;
        /// <summary>
        /// <see cref="EntityGameObjectUpdateHandler"/> called when an <see cref="Entity"/>'s gameobject is updated
        /// </summary>
        public event EntityGameObjectUpdateHandler EntitiesGameObjectUpdated;
        /// <summary>
        /// <see cref="EntityUpdateHandler"/> called when an <see cref="Entity"/> is cleaned
        /// </summary>
        public event EntityUpdateHandler EntitiesCleaned;
        /// <summary>
        /// <see cref="EntityTypeChangedHandler"/> called when an <see cref="Entity"/> type is changed
        /// </summary>
        public event EntityTypeChangedHandler EntitiesTypeChanged;
        /// <summary>
        /// <see cref="EntityUpdateDataHandler"/> called when an <see cref="Entity"/>'s data is updated
        /// </summary>
        public event EntityUpdateDataHandler EntitiesDataUpdated;
        /// <summary>
        /// <see cref="EntityNameChangedHandler"/> called when an <see cref="Entity"/> name is changed
        /// </summary>
        public event EntityNameChangedHandler EntitiesNameChanged;
        /// <summary>
        /// <see cref="EntityVisibilityChangedHandler"/> called when an <see cref="Entity"/> visibility is changed
        /// </summary>
        public event EntityVisibilityChangedHandler EntitiesVisibilityChanged;
        /// <summary>
        /// <see cref="FeatureUpdatedHandler"/> called when an <see cref="Feature"/> of an <see cref="Entity"/> is updated
        /// </summary>
        public event FeatureUpdatedHandler FeaturesUpdated;
        /// <summary>
        /// <see cref="Action{T1,T2,T3}"/> called when an <see cref="Entity"/>'s is removed
        /// </summary>
        public event Action<int, IEnumerable<Entity>, Feature> ComponentRemoved;
        
        /// <summary>
        /// <see cref="Action"/> called when an <see cref="Entity"/> is exported
        /// </summary>
        public event Action<SceneEntity> EntityExport;
        /// <summary>
        /// <see cref="Action"/> called when an <see cref="Entity"/> is saved in library
        /// </summary>
        public event Action EntitySavedInLibrary;
        /// <summary>
        /// <see cref="EntityParentChangedHandler"/> called when an <see cref="Entity"/> is re-parented
        /// </summary>
        public event EntityParentChangedHandler EntityReParented;

        // Runtime Editor Events
        /// <summary>
        /// Triggers duplication of <see cref="Entity"/> <see cref="GameObject"/> when needed, cause the way to manage it
        /// mays differ between implementations.
        /// /!\ Must be overridden in case of non copyable <see cref="GameObject"/> like Mesh for exemple
        /// </summary>
        public Action<SceneEntity> ScenePartProvider { get; set; }

        /// <summary>
        /// Clipboard (copy/paste) system to manage between <see cref="Entity"/> 
        /// </summary>
        public XRClipboard Clipboard { get; set; }

        /// <summary>
        /// Path of asset the <see cref="EntityManager{T}"/> currently loading
        /// </summary>
        public string AssetPath { get; set; }

        /// <summary>
        /// Parent of all entities managed by this <see cref="EntityManager{T}"/>
        /// </summary>
        public Transform Source { get; set; }

        /// <summary>
        /// Name of the icon for all entities managed by this <see cref="EntityManager{T}"/>
        /// </summary>
        public string IconName { get; }

        /// <summary>
        /// Configurations defining management of <see cref="Entity"/> of the specific model
        /// </summary>
        public XRModelConfiguration XrModelConfiguration { get; }

        /// <summary>
        /// Read-only view of all data registered in the manager
        /// </summary>
        public IEnumerable<T> Entities => m_entities;

        protected EntityManager(string p_iconName, XRModelConfiguration p_xrModelConfiguration, int p_sparseCapacity)
        {
            // The manager starts with no open operation but with a live creation event, so
            // creation calls made outside any Begin/End pair are collected without throwing. They
            // are only announced when a later CREATION or MULTI_CREATION operation ends.
            m_hasOperation = false;
            m_operation = EntityOperation.CREATION;

            m_creation = new EntityCreationEvent();
            
            m_entities = new SparseSet<T>(p_sparseCapacity);
            m_handleToEntityId = new Dictionary<int, SparseHandle>();
            m_temporary = new List<T>();

            AssetPath = string.Empty;
            Source = null;

            IconName = p_iconName;
            XrModelConfiguration = p_xrModelConfiguration;
        }

        public void BeginOperation(EntityOperation p_operation)
        {
            // Nested Begin calls are ignored while an operation is open, so the first caller fixes
            // the kind and the last EndOperation flushes it. This lets a parent and its children
            // share one manager and produce a single notification.
            if(m_hasOperation) return;
            
            m_hasOperation = true;
            m_operation = p_operation;
            CreateOperationEvent();
        }

        public void CancelOperation()
        {
            // CancelOperation drops the queued batch without firing any event. Entities already
            // added to or removed from the sparse set stay that way.
            ClearOperationEvent();
            
            m_hasOperation = false;
        }

        public void EndOperation()
        {
            // When a batch is flushed, ClearOperationEvent sets m_creation to null. A CREATION
            // call made afterwards without a new BeginOperation recreates the event object in
            // NotifyEntityCreation.
            if (HasOperationEvent())
                {
                    DoOperation();
                    ClearOperationEvent();
                }

            m_hasOperation = false;
        }

        public void Clear()
        {
            // Clear empties both structures together, so every handle maps to a live entry. It
            // fires no event and does not detach any entity handler.
            m_handleToEntityId.Clear();
            m_entities.Clear();
        }

        public virtual void ContextMenuRequest(SceneEntity p_entity, List<IMenuItem> p_menu) { }

        public virtual List<IMenuItem> ContextMenuOption(SceneEntity p_entity, Feature p_currentFeature)
        {
            return BindContextMenu(p_entity, p_currentFeature);
        }

        private IMenuItem CreateCopyMenuItem(SceneEntity p_entity, Feature p_feature)
        {
            var l_info = new MenuItemInfo
            {
                m_path = "Copy Values",
                m_isOn = false,
                m_isVisible = true,
                m_action = new MenuItemEvent(),
                m_validate = new MenuItemValidationEvent(),
            };

            l_info.m_action.AddListener(CopyValue);
            l_info.m_validate.AddListener(CanCopyValues);

            // Each item carries its entity and feature as context, so the shared CopyValue and
            // PasteValue handlers know what to act on.
            return new ContextMenuItem<CopyDataHolder>
            {
                Info = l_info,
                Context = new CopyDataHolder
                {
                    Entity = p_entity,
                    Feature = p_feature
                }
            };

        }

        private IMenuItem CreatePastMenuItem(SceneEntity p_entity, Feature p_feature)
        {
            var l_info = new MenuItemInfo
            {
                m_path = "Paste Values",
                m_isOn = false,
                m_isVisible = true,
                m_action = new MenuItemEvent(),
                m_validate = new MenuItemValidationEvent(),
            };

            l_info.m_action.AddListener(PasteValue);
            l_info.m_validate.AddListener(CanPasteValues);

            return new ContextMenuItem<CopyDataHolder>
            {
                Info = l_info,
                Context = new CopyDataHolder
                {
                    Entity = p_entity,
                    Feature = p_feature
                }
            };
        }

        private List<IMenuItem> BindContextMenu(SceneEntity p_entity, Feature p_feature)
        {
            return new List<IMenuItem>
            {
                CreateCopyMenuItem(p_entity, p_feature),
                CreatePastMenuItem(p_entity, p_feature)
            };
        }

        private void CanCopyValues(MenuItemValidationArgs p_args)
        {
            // Validation fails when the menu item does not carry a CopyDataHolder context, so the
            // entry is disabled instead of throwing.
            if (p_args.Context is not ContextMenuItem<CopyDataHolder> l_data)
                {
                    p_args.IsValid = false;
                    return;
                }

            // Copy needs both the entity's inspector flag and the clipboard's consent. Paste
            // checks only the clipboard.
            p_args.IsValid = l_data.Context.Entity.InspectorConfiguration.canCopyValues &&
                             Clipboard.CanStoreBehaviour(l_data.Context.Entity, l_data.Context.Feature);
        }

        private void CanPasteValues(MenuItemValidationArgs p_args)
        {
            if (p_args.Context is not ContextMenuItem<CopyDataHolder> l_data)
                {
                    p_args.IsValid = false;
                    return;
                }

            p_args.IsValid = Clipboard.CanGetStoredBehaviour(l_data.Context.Entity, l_data.Context.Feature);
        }

        private void CopyValue(IMenuItem p_item)
        {
            if (p_item is not ContextMenuItem<CopyDataHolder> l_data) return;

            Clipboard.StoreBehaviour(l_data.Context.Entity, l_data.Context.Feature);
        }

        private void PasteValue(IMenuItem p_item)
        {
            if (p_item is not ContextMenuItem<CopyDataHolder> l_data) return;

            var l_stored = Clipboard.GetBehaviourStored(l_data.Context.Entity, l_data.Context.Feature);
            PasteValue(l_data, l_stored);
        }

        protected virtual void PasteValue(ContextMenuItem<CopyDataHolder> l_item, Behaviour l_storedBehaviour)
        {
            var l_feature = l_item.Context.Feature;
            // Only TRANSFORM values are applied. For any other feature, paste does nothing in this
            // base class and must be handled by an override.
            if(l_feature != Feature.TRANSFORM) return;
            
            // The stored behaviour is assumed to be a TransformBehaviour. Refresh is called after
            // all three values are set, so the handler applies them in one pass.
            var l_cast = l_storedBehaviour as TransformBehaviour;
            l_item.Context.Entity.TransformHandler.Position = l_cast.position;
            l_item.Context.Entity.TransformHandler.Rotation = l_cast.rotation;
            l_item.Context.Entity.TransformHandler.Scale = l_cast.scale;
            l_item.Context.Entity.TransformHandler.Refresh();
        }

        #region Create

        // Entity will be created with behaviour. Used when importing content
        public SceneEntity CreateEntity(List<Behaviour> p_data, Entity p_parent = null)
        {
            var l_entity = CreateEntity(() => CreateEntityFromData(p_data), false, false);
            if (l_entity is null) return null;

            p_parent?.AddChildToRoot(l_entity);

            return l_entity;
        }

        // Entity will be created with game object. Used when cloning content
        public SceneEntity CreateEntity(GameObject p_scenePart, Entity p_parent = null)
        {
            var l_entity = CreateEntity(() => CreateEntityFromScenePart(p_scenePart), false, false);
            if (l_entity is null) return null;

            p_parent?.AddChildToRoot(l_entity);

            return l_entity;
        }

        /// <summary>
        /// Default features should be set in constructor of the <see cref="Entity"/> implementation.
        /// Adding this features after constructor is useful when defining new entities, cause it will trigger all
        /// creation events
        /// </summary>
        /// <param name="p_features"><see cref="List{T}"/> of <see cref="Feature"/> to add in construcion</param>
        /// <param name="p_scenePart"><see cref="GameObject"/> associated to entity</param>
        /// <param name="p_parent"><see cref="Entity"/> parent to give on construction</param>
        /// <param name="p_select"> is the entity should be selected</param>
        public SceneEntity CreateDefaultEntity(List<Feature> p_features, GameObject p_scenePart,
                                               Entity p_parent = null, bool p_select = false)
        {
            // This result is null if a non-creation operation is open.
            var l_entity = CreateEntity(() => CreateEntityFromScenePart(p_scenePart), false, false);
            if (l_entity is null) return null;
            if (p_select)
                m_creation.Selected.Add(l_entity);
            
            p_parent?.AddChildToRoot(l_entity);

            // We don't want to add certain feature by default (like appearance or shape on keypoints), but we still
            // want them to be defined in the entity InspectorConfiguration
            var l_toAdd = p_features.Except(l_entity.FeaturesTypes).Where(p_feature => p_feature != Feature.APPEARANCE && p_feature != Feature.SHAPE || l_entity.EntityType != EntityType.KEYPOINT);
            foreach (var l_feature in l_toAdd)
                l_entity.AddFeature(l_feature);

            return l_entity;
        }

        /// <summary>
        /// Create entities, by forcing element ids
        /// </summary>
        /// <param name="p_data">behaviours associated to the entity</param>
        /// <param name="p_id">Id to force</param>
        /// <param name="p_parent"><see cref="Entity"/> underlying</param>
        /// <returns>Created <see cref="SceneEntity"/></returns>
        SceneEntity IEntityManagerInternal.CreateEntityWithId(List<Behaviour> p_data, int p_id, Entity p_parent)
        {
            var l_entity = CreateEntity(() => CreateEntityForceId(p_data, p_id), false, false);
            if (l_entity is null) return null;

            p_parent?.AddChildToRoot(l_entity);

            return l_entity;
        }

        public virtual bool CanManageScenePart(GameObject p_scenePart) { return false; }
        
        #endregion Create

        #region Change

        /// <summary>
        /// <see cref="Entity"/> passed in parameter
        /// Can be removed from database or removed from view, depending on the factory pattern
        /// </summary>
        public virtual void ChangeEntityType(IEnumerable<SceneEntity> p_entities)
        {
            var l_newEntities = new List<SceneEntity>();
            
            // Entities already owned by this manager are skipped. Each of the others is rebuilt as
            // a T that keeps the same Id, behaviours and scene part.
            foreach (var l_entity in p_entities)
            {
                if(l_entity.Manager == this) continue;
                
                // Create a new entity corresponding to the new type and copy all behaviors
                var l_newEntity = CreateEntityForceId(l_entity.Behaviours, l_entity.Id);
                l_newEntity.EntityReParented += OnEntityReparented;
                l_newEntity.BindScenePart(l_entity.ScenePart, false);
                RegisterConfigurations(l_newEntity, l_newEntity.EntityType);
                
                // Update the children parents
                foreach (var l_child in l_entity.Children)
                {
                    l_newEntity.AddChildToRoot(l_child);
                }
                
                // Replace the old entity in the parent hierarchy
                l_entity.Parent.ReplaceChild(l_newEntity, l_entity);
                l_newEntities.Add(l_newEntity);
                
                // The old entity leaves its former manager's sparse set without any deletion
                // event. The new one is added here directly rather than through a creation batch,
                // so the only announcement is EntitiesTypeChanged.
                l_entity.Manager.RemoveFromWithoutNotifyAtTypeChange(l_entity);
                // This call throws if the Id is still registered in this manager, because the
                // handle dictionary uses Id as a unique key.
                AddEntityToSparseSet(l_newEntity);
            }

            if (l_newEntities.Any()) 
                OnEntitiesTypeChanged(l_newEntities);
        }

        public void RemoveFromWithoutNotifyAtTypeChange(Entity p_entity)
        {
            RemoveEntityFromSparseSet(p_entity);
            // The assignment only clears the local parameter. The caller's reference is untouched.
            p_entity = null;
        }
        #endregion Change

        #region Update

        public SceneEntity DuplicateEntity(GameObject p_clonePart, Entity p_parent = null)
        {
            if (!ValidateOperation(EntityOperation.CREATION)) return null;
            return CreateEntity(p_clonePart, p_parent);
        }

        public virtual void RemoveEntity(Entity p_entity)
        {
            // Removal is accepted under either DELETION or CLEANUP, so the same method serves both
            // DestroyEntity and CleanEntity. Entities that are not a T are ignored.
            if (!ValidateOperation(EntityOperation.DELETION) && !ValidateOperation(EntityOperation.CLEANUP)) return;

            if (p_entity is T l_cast)
            {
                l_cast.Clear();
                NotifyEntityDeletion(l_cast);
            }
        }

        public virtual void UpdateEntity(Entity p_entity)
        {
            if (!ValidateOperation(EntityOperation.UPDATE)) return;

            if (p_entity is T l_cast)
                NotifyEntityUpdate(l_cast);
        }
        
        public virtual void UpdateScenePart(Entity p_entity)
        {
            if (!ValidateOperation(EntityOperation.UPDATE_GAME_OBJECT)) return;

            if (p_entity is T l_cast)
                NotifyEntityUpdate(l_cast);
        }

        public virtual void UpdateSceneParts(IEnumerable<Entity> p_entities)
        {
            if (!ValidateOperation(EntityOperation.UPDATE_GAME_OBJECT)) return;

            NotifyEntitiesUpdate(p_entities.Cast<T>());
        }

        #endregion Update

        #region Edition

        /// <summary>
        /// The clone is placed one bounds-width to the right of the source along x. For example, a
        /// source at x = 2 with width 3 gives a clone at x = 5. The clone is then selected, and
        /// every manager touched by the recursive clone is ended so that each one fires a single
        /// creation event.
        /// </summary>
        public void CloneEntity(SceneEntity p_entity)
        {
            var l_managers = new HashSet<IEntityManager>();

            var l_clonePart = CloneScenePart(p_entity.ScenePart);

            var l_clone = CloneEntity(p_entity, l_clonePart, p_entity.Parent, l_managers);
            if (l_clone is null) return;
            var l_transformHandler = l_clone.TransformHandler;
            var l_position = l_transformHandler.Position;
            // The bounds are measured on the source entity, not the clone, and only the x size is
            // used.
            l_position.x += l_transformHandler.GetBounds(p_entity).size.x;
            l_transformHandler.Position = l_position;

            IncrementDuplicateName(l_clone, p_entity.Parent);
            
            // This runs before the managers are ended below, so the selection goes into the
            // pending creation batch. It assumes this manager had a creation batch opened by the
            // recursive clone.
            m_creation.Selected.Add(l_clone);

            foreach (var l_manager in l_managers)
                l_manager.EndOperation();
        }

        private void IncrementDuplicateName(Entity p_clone, Entity p_entityParent)
        {
            if (p_entityParent == null) return;
            
            var l_names = new List<string>();
            foreach (var l_e in p_entityParent.Children)
            {
                l_names.Add(l_e.Name);
            }
            
            // The clone's own name is removed first so that it does not count as a clash against
            // itself. Only one occurrence is removed, so a clone sharing the source's name still
            // clashes with the source.
            l_names.Remove(p_clone.Name);
            p_clone.Name = GARTATRO.Tools.Utility.GetIncrementalName(p_clone.Name, l_names);
        }

        public void RegisterConfigurations(Entity p_entity, EntityType p_type)
        {
            p_entity.HierarchyConfiguration = XrModelConfiguration.GetHierarchyConfiguration(p_type);
            p_entity.InspectorConfiguration = XrModelConfiguration.GetInspectorConfiguration(p_type);
        }

        /// <summary>
        /// DestroyEntity opens DELETION on this manager and on every descendant's manager, and
        /// records each in p_managers. It does not end any of them: the caller must call
        /// EndOperation on every manager in the set to fire EntitiesRemoved.
        /// </summary>
        public void DestroyEntity(SceneEntity p_entity, HashSet<IEntityManager> p_managers)
        {
            p_managers.Add(this);
            BeginOperation(EntityOperation.DELETION);
            
            // The descendants are gathered before the root is removed, so the list does not depend
            // on the state of the entity after Clear.
            var l_childs = p_entity.GetDeepChildren();
            RemoveEntity(p_entity);

            foreach (var l_child in l_childs)
            {
                var l_childManager = l_child.Manager;
                p_managers.Add(l_childManager);
                l_childManager.BeginOperation(EntityOperation.DELETION);
                l_childManager.RemoveEntity(l_child);
            }
        }

        /// <summary>
        /// Unlike DestroyEntity, this method ends the child managers itself, then its own
        /// operation. If this manager also owns children, it appears in the set and its batch is
        /// flushed there first. The final EndOperation then finds the queue empty and only clears
        /// the flag.
        /// </summary>
        public void CleanEntity(SceneEntity p_entity)
        {
            BeginOperation(EntityOperation.CLEANUP);
            var l_managers = new HashSet<IEntityManager>();

            var l_childs = p_entity.GetDeepChildren();
            RemoveEntity(p_entity);

            foreach (var l_child in l_childs)
            {
                var l_childManager = l_child.Manager;
                l_managers.Add(l_childManager);
                l_childManager.BeginOperation(EntityOperation.CLEANUP);
                l_childManager.RemoveEntity(l_child);
            }

            foreach (var l_manager in l_managers)
                l_manager.EndOperation();

            EndOperation();
        }

        public void DuplicateGameObject(SceneEntity p_entity, Transform p_parent)
        {
            var l_gameObject = UnityEngine.Object.Instantiate(p_entity.ScenePart, p_entity.ScenePart.transform.position, 
                                                              p_entity.ScenePart.transform.rotation, p_parent);

            p_entity.Name = l_gameObject.name;

            // We must delete all the childs of the gameobject
            // They will be re-create when the user saves the current model
            foreach (Transform l_childObject in l_gameObject.transform)
                UnityEngine.Object.Destroy(l_childObject.gameObject);
        }

        #endregion Edition

        #region Tools
        
        /// <summary>
        /// This is the single path for all creation overloads. It returns null when another kind of
        /// operation is open, so callers must check for null. It wires the entity events and
        /// configurations before the entity is added to the sparse set and to the pending creation
        /// batch.
        /// </summary>
        protected T CreateEntity(Func<T> p_creator, bool p_shouldBeSelected, bool p_shouldBeAttached)
        {
            // The default value for a reference type T is null. That null is the result the public
            // CreateEntity overloads test for.
            if (!ValidateOperation(EntityOperation.CREATION) && !ValidateOperation(EntityOperation.MULTI_CREATION)) return default;

            var l_entity = p_creator();
            
            // The closure captures the entity, so each visibility change raises an immediate
            // single-entity event that is separate from any batched VISIBILITY_CHANGE.
            l_entity.VisibilityChanged += _ => OnEntitiesVisibilityChanged(new [] { (SceneEntity)l_entity });
            l_entity.NameChanged += OnEntitiesNameChanged;
            l_entity.EntityReParented += OnEntityReparented;
            RegisterConfigurations(l_entity, l_entity.EntityType);

            NotifyEntityCreation(l_entity, p_shouldBeSelected, p_shouldBeAttached);
            return l_entity;
        }
        
        /// <summary>
        /// FinalizeEntityCreation repeats the wiring done in CreateEntity. Calling both on one
        /// entity subscribes its handlers twice and adds it to the sparse set twice, and the second
        /// Add throws on the duplicate Id.
        /// </summary>
        protected virtual void FinalizeEntityCreation(T p_entity, bool p_shouldBeSelected, bool p_shouldBeAttached)
        {
            p_entity.VisibilityChanged += _ => OnEntitiesVisibilityChanged(new [] { (SceneEntity)p_entity });
            p_entity.NameChanged += OnEntitiesNameChanged;
            p_entity.EntityReParented += OnEntityReparented;
            RegisterConfigurations(p_entity, p_entity.EntityType);

            NotifyEntityCreation(p_entity, p_shouldBeSelected, p_shouldBeAttached);
        }

        protected virtual GameObject CloneScenePart(GameObject p_scenePart)
        {
            // The third argument is worldPositionStays = true, so the clone keeps the source's
            // world pose under Source. The name is reset because Instantiate appends a clone
            // suffix.
            var l_clonePart = UnityEngine.Object.Instantiate(p_scenePart, Source, true);
            l_clonePart.name = p_scenePart.name;
            return l_clonePart;
        }

        /// <summary>
        /// The recursion calls CloneEntity on the source entity's manager, so each child is cloned
        /// by its own manager. Each of those managers opens CREATION and is recorded for the caller
        /// to end.
        /// </summary>
        public SceneEntity CloneEntity(Entity p_entity, GameObject p_clonePart, Entity p_parent, HashSet<IEntityManager> p_managers)
        {
            var l_manager = p_entity.Manager;
            
            l_manager.BeginOperation(EntityOperation.CREATION);
            p_managers.Add(l_manager);
            
            // DuplicateEntity returns null if the manager already holds a different open
            // operation.
            var l_clone = l_manager.DuplicateEntity(p_clonePart, p_parent);
            if (l_clone is null) return null;
            l_clone.CopyFeature(p_entity.Behaviours, false);

            // Child i of the entity is paired with child i of the cloned GameObject. The scene
            // part's child order must therefore match Children, or the pairs are crossed or
            // GetChild goes out of range.
            for (var l_i = 0; l_i < p_entity.Children.Length; l_i++)
                l_manager.CloneEntity(p_entity.Children[l_i], p_clonePart.transform.GetChild(l_i).gameObject, l_clone, p_managers);
            
            // The scene part is bound after the children are cloned, so the children are already
            // attached when the parent binds its GameObject.
            l_clone.BindScenePart(p_clonePart, false);
            
            return l_clone;
        }

        /// <summary>
        /// Visibility is set on the GameObject first, then every manager in the subtree queues its
        /// entities under VISIBILITY_CHANGE. Each manager then fires one EntitiesVisibilityChanged
        /// for its whole batch.
        /// </summary>
        public void ShowEntity(Entity p_entity, bool p_value)
        {
            var l_managers = new HashSet<IEntityManager>();

            (p_entity as SceneEntity).ScenePart.SetActive(p_value);
            
            p_entity.Manager.OnVisibilityChanged(p_entity, l_managers);

            foreach (var l_manager in l_managers)
                l_manager.EndOperation();
        }

        /// <summary>
        /// This manager is added to the set before BeginOperation, so the caller ends it even when
        /// another kind of operation was already open. In that case the entity is still queued, but
        /// under that other kind.
        /// </summary>
        public void OnVisibilityChanged(Entity p_entity, HashSet<IEntityManager> p_managers)
        {
            p_managers.Add(this);

            BeginOperation(EntityOperation.VISIBILITY_CHANGE);

            if (p_entity is T l_cast)
                m_temporary.Add(l_cast);

            foreach (var l_child in p_entity.Children)
                l_child.Manager.OnVisibilityChanged(l_child, p_managers);
        }

        #endregion Tools

        #region Access

        /// <summary>
        /// An operation only gates calls while one is open: with none open every kind is accepted,
        /// and with one open only the same kind passes. So RemoveEntity during an open CREATION is
        /// silently ignored rather than queued.
        /// </summary>
        protected bool ValidateOperation(EntityOperation p_operation) => !m_hasOperation || m_operation == p_operation;

        private void DoOperation()
        {
            switch (m_operation)
            {
                case EntityOperation.CREATION:
                case EntityOperation.MULTI_CREATION:
                    OnEntitiesCreated(m_creation);
                    break;
                case EntityOperation.UPDATE:
                    OnEntitiesUpdated(m_temporary);
                    break;
                case EntityOperation.UPDATE_GAME_OBJECT:
                    OnEntitiesGameObjectUpdated(m_temporary);
                    break;
                case EntityOperation.DELETION:
                    OnEntitiesRemoved(m_temporary);
                    break;
                case EntityOperation.CLEANUP:
                    OnEntitiesCleaned(m_temporary);
                    break;
                case EntityOperation.VISIBILITY_CHANGE:
                    OnEntitiesVisibilityChanged(m_temporary);
                    break;
                default:
                    // Every EntityOperation value must be handled in DoOperation,
                    // HasOperationEvent, CreateOperationEvent and ClearOperationEvent. A new value
                    // missing from any of them throws here.
                    throw new ArgumentOutOfRangeException();
            }
        }

        /// <summary>
        /// For creation the check only tests that the event object exists, so an EndOperation with
        /// no created entities still raises EntitiesCreated with an empty batch. The other kinds
        /// fire only when at least one entity was queued.
        /// </summary>
        private bool HasOperationEvent() =>
            m_operation switch
            {
                EntityOperation.CREATION or EntityOperation.MULTI_CREATION => m_creation is not null,
                EntityOperation.UPDATE or EntityOperation.UPDATE_GAME_OBJECT or EntityOperation.DELETION 
                    or EntityOperation.CLEANUP or EntityOperation.VISIBILITY_CHANGE => m_temporary.Count > 0,
                _ => throw new ArgumentOutOfRangeException()
            };

        private void CreateOperationEvent()
        {
            switch (m_operation)
            {
                case EntityOperation.CREATION:
                    m_creation = new EntityCreationEvent();
                    break;
                case EntityOperation.MULTI_CREATION:
                    // AdditionMode marks a multi-creation batch. Both creation kinds are flushed
                    // through the same EntitiesCreated event.
                    m_creation = new EntityCreationEvent { AdditionMode = true };
                    break;
                case EntityOperation.UPDATE:
                case EntityOperation.UPDATE_GAME_OBJECT:
                case EntityOperation.DELETION:
                case EntityOperation.CLEANUP:
                case EntityOperation.VISIBILITY_CHANGE:
                    break;
                default:
                    throw new ArgumentOutOfRangeException();
            }
        }

        private void ClearOperationEvent()
        {
            switch (m_operation)
            {
                case EntityOperation.CREATION:
                case EntityOperation.MULTI_CREATION:
                    m_creation = null;
                    break;
                case EntityOperation.UPDATE:
                case EntityOperation.UPDATE_GAME_OBJECT:
                case EntityOperation.DELETION:
                case EntityOperation.CLEANUP:
                case EntityOperation.VISIBILITY_CHANGE:
                    m_temporary.Clear();
                    break;
                default:
                    throw new ArgumentOutOfRangeException();
            }
        }

        protected void NotifyEntityCreation(T p_entity, bool p_shouldBeSelected = false, bool p_shouldBeAttached = false)
        {
            // The entity is registered in the sparse set at once. Only the event waits for
            // EndOperation, so Entities already lists it while the batch is still open.
            AddEntityToSparseSet(p_entity);
            m_creation ??= new EntityCreationEvent();
            m_creation.Entities.Add(p_entity);
            
            if (p_shouldBeSelected)
                m_creation.Selected.Add(p_entity);
            if (p_shouldBeAttached)
                m_creation.Attached.Add(p_entity);
        }

        protected void NotifyEntityUpdate(T p_entity) => m_temporary.Add(p_entity);

        protected void NotifyEntitiesUpdate(IEnumerable<T> p_entities) => m_temporary.AddRange(p_entities);

        protected void NotifyEntityDeletion(T p_entity)
        {
            // The entity leaves the sparse set at once. Its EntityReParented handler is detached
            // only when the DELETION batch is flushed in OnEntitiesRemoved. CLEANUP never detaches
            // that handler.
            RemoveEntityFromSparseSet(p_entity);
            m_temporary.Add(p_entity);
        }

        /// <summary>
        /// AddFeature always raises FeaturesUpdated, even when the input is empty.
        /// </summary>
        public virtual void AddFeature(IEnumerable<SceneEntity> p_entities, Feature p_feature)
        {
            foreach (var l_entity in p_entities)
                l_entity.AddFeature(p_feature);
            OnFeaturesUpdated();
        }

        public void RemoveFeature(int p_index, IEnumerable<Entity> p_entities, Feature p_feature)
        {
            // The entities are materialised once because they are both passed to the event and
            // enumerated again for removal. ComponentRemoved fires before the feature is removed,
            // so handlers still see the instance at p_index.
            var l_entities = p_entities as List<Entity> ?? p_entities.ToList();

            if (l_entities.Count > 0)
            {
                Debug.Log($"[{GetType().Name}] RemoveComponent {p_feature} at index {p_index}");
                ComponentRemoved?.Invoke(p_index, l_entities, p_feature);
            }

            Debug.Log($"[{GetType().Name}] RemoveFeature {p_feature}");
            RemoveFeaturesFromEntities(l_entities, p_feature);
        }

        public List<Entity> RemoveFeaturesFromEntities(IEnumerable<Entity> p_entities, Feature p_feature)
        {
            var l_entities = new List<Entity>();
            
            // An empty input returns an empty list and raises no FeaturesUpdated. Entities without
            // the feature are skipped, and the event fires only when at least one removal
            // happened.
            if (p_entities.Count() == 0) return l_entities;

            foreach (var l_entity in p_entities)
            {
                if (!l_entity.HasFeature(p_feature)) continue;
                l_entity.RemoveFeature(p_feature);
                l_entities.Add(l_entity);
            }

            if (l_entities.Count > 0) 
                OnFeaturesUpdated();

            return l_entities;
        }

        protected virtual void OnEntitiesCreated(EntityCreationEvent p_event) => EntitiesCreated?.Invoke(p_event);
        protected virtual void OnEntitiesRemoved(IEnumerable<SceneEntity> p_entities)
        {
            foreach (var l_entity in p_entities)
                l_entity.EntityReParented -= OnEntityReparented;
            EntitiesRemoved?.Invoke(p_entities);
        }
        protected virtual void OnEntitiesUpdated(IEnumerable<SceneEntity> p_entities) => EntitiesUpdated?.Invoke(p_entities);
        protected virtual void OnEntitiesCleaned(IEnumerable<SceneEntity> p_entities) => EntitiesCleaned?.Invoke(p_entities);

        /// <summary>
        /// Register loader used for scene part loading. First time is the way to register it, to wait
        /// for the end of loading animation before updating prompt
        /// </summary>
        public virtual void RegisterLoader(IResourceLoader p_resourceLoader) { }

        /// <summary>
        /// Called when loading is finished
        /// </summary>
        public virtual void UnregisterLoader(IResourceLoader p_resourceLoader) { }

        public void OnEntitiesTypeChanged(IEnumerable<SceneEntity> p_entities)
        {
            foreach (var l_entity in p_entities)
            {
                // Type-changed entities get their visibility and name handlers here rather than in
                // CreateEntity, because ChangeEntityType builds them through CreateEntityForceId
                // directly.
                l_entity.VisibilityChanged += _ => OnEntitiesVisibilityChanged(new [] { l_entity });
                l_entity.NameChanged += OnEntitiesNameChanged;
            }
            EntitiesTypeChanged?.Invoke(p_entities);
        }
        
        public void OnEntitiesDataUpdated(SceneEntity p_event) => EntitiesDataUpdated?.Invoke(p_event);
        protected virtual void OnEntitiesNameChanged(string p_name) => EntitiesNameChanged?.Invoke(p_name);
        protected virtual void OnEntitiesVisibilityChanged(IEnumerable<SceneEntity> p_event) => EntitiesVisibilityChanged?.Invoke(p_event);
        protected virtual void OnFeaturesUpdated() => FeaturesUpdated?.Invoke();
        protected virtual void OnEntitiesGameObjectUpdated(IEnumerable<SceneEntity> p_event) => EntitiesGameObjectUpdated?.Invoke(p_event);
        protected virtual void OnEntityExport(SceneEntity entity) => EntityExport?.Invoke(entity);
        protected virtual void OnEntitySavedInLibrary() => EntitySavedInLibrary?.Invoke();
        protected virtual void OnEntityReparented(Entity p_entity, Entity p_oldParent, Entity p_newParent) => EntityReParented?.Invoke(p_entity, p_oldParent, p_newParent);

        /// <summary>
        /// These overloads take an Entity and accept only a T. Any other runtime type throws,
        /// instead of being ignored as RemoveEntity ignores it.
        /// </summary>
        private void AddEntityToSparseSet(Entity p_entity)
        {
            if(p_entity is T l_cast)
                AddEntityToSparseSet(l_cast);
            else
                throw new Exception("Entity type mismatch when adding it to its manager.");
        }

        private void RemoveEntityFromSparseSet(Entity p_entity)
        {
            if(p_entity is T l_cast)
                RemoveEntityFromSparseSet(l_cast);
            else
                throw new Exception("Entity type mismatch when removing it from its manager.");
        }

        private void AddEntityToSparseSet(T p_entity)
        {
            var l_sparseHandle = m_entities.Add(p_entity);
            // Dictionary.Add throws on a duplicate Id. Each entity Id may be registered only once
            // per manager.
            m_handleToEntityId.Add(p_entity.Id, l_sparseHandle);
        }

        private bool RemoveEntityFromSparseSet(T p_entity)
        {
            // A missing Id returns false instead of throwing, so removing an entity twice is
            // harmless.
            if (!m_handleToEntityId.ContainsKey(p_entity.Id)) return false;

            var l_sparseHandle = m_handleToEntityId[p_entity.Id];
            m_handleToEntityId.Remove(p_entity.Id);
            
            return m_entities.Remove(l_sparseHandle);
        }

        /// <summary>
        /// This override point returns a capacity, but the constructor takes its capacity from a
        /// parameter instead of calling it.
        /// </summary>
        protected virtual int GetSparseCapacity() => 500;
        
        #endregion Access

        #region Internal Structure
        
        /// <summary>
        /// Internal structure to data a <see cref="SceneEntity"/> paired with a <see cref="Feature"/>
        /// </summary>
        protected class CopyDataHolder
        {
            public SceneEntity Entity { get; set; }
            public Feature Feature { get; set; }
        }

        #endregion Internal Structure
    }

    #region Interfaces
    
    /// <summary>
    /// Interface to represent a managing instance of all <see cref="Entity"/> instance of the type it defines
    /// </summary>
    public interface IEntityManager
    {
        // Suite Events
        event EntityCreationHandler EntitiesCreated;
        event EntityDeletionHandler EntitiesRemoved;
        event EntityUpdateHandler EntitiesUpdated;
        event EntityGameObjectUpdateHandler EntitiesGameObjectUpdated;
        event EntityUpdateHandler EntitiesCleaned;
        event EntityTypeChangedHandler EntitiesTypeChanged;
        event EntityUpdateDataHandler EntitiesDataUpdated;
        event EntityNameChangedHandler EntitiesNameChanged;
        event EntityParentChangedHandler EntityReParented;
        event EntityVisibilityChangedHandler EntitiesVisibilityChanged;
        event FeatureUpdatedHandler FeaturesUpdated;
        event Action<int, IEnumerable<Entity>, Feature> ComponentRemoved;
        
        event Action<SceneEntity> EntityExport;
        event Action EntitySavedInLibrary;
        
        // Runtime Editor Events
        Action<SceneEntity> ScenePartProvider { get; set; }
        Func<Entity, GameObject> ScenePartCreator { get; set; }
        Action<Entity> ScenePartDestructor { get; set; }
        XRClipboard Clipboard { get; set; }

        /// <summary>
        /// Path of asset the <see cref="EntityManager{T}"/> currently loading
        /// </summary>
        string AssetPath { get; set; }

        /// <summary>
        /// Parent of all entities managed by this <see cref="EntityManager{T}"/>
        /// </summary>
        Transform Source { get; set; }

        /// <summary>
        /// Name of the icon for all entities managed by this <see cref="EntityManager{T}"/>
        /// </summary>
        string IconName { get; }

        /// <summary>
        /// Configurations defining management of <see cref="Entity"/> of the specific model
        /// </summary>
        XRModelConfiguration XrModelConfiguration { get; }
        
        #region Operation
        
        void BeginOperation(EntityOperation p_operation);
        void CancelOperation();
        void EndOperation();

        #endregion Operation
        
        #region Event Binding

        void ContextMenuRequest(SceneEntity p_entity, List<IMenuItem> p_menu);
        List<IMenuItem> ContextMenuOption(SceneEntity p_entity, Feature p_currentFeature);

        #endregion Event Binding
        
        #region Create

        SceneEntity CreateEntity(List<Behaviour> p_data, Entity p_parent = null);
        SceneEntity CreateEntity(GameObject p_scenePart, Entity p_parent = null);
        SceneEntity CreateDefaultEntity(List<Feature> p_features, GameObject p_scenePart, Entity p_parent = null, bool p_select = false);

        bool CanManageScenePart(GameObject p_scenePart);

        #endregion Create

        #region Change

        void ChangeEntityType(IEnumerable<SceneEntity> p_entities);
        void RemoveFromWithoutNotifyAtTypeChange(Entity p_entity);

        #endregion Change

        #region Update

        SceneEntity DuplicateEntity(GameObject p_clonePart, Entity p_parent = null);
        void RemoveEntity(Entity p_entity);
        void UpdateEntity(Entity p_entity);
        void UpdateScenePart(Entity p_entity);
        void UpdateSceneParts(IEnumerable<Entity> p_entities);

        #endregion Update

        #region Edition

        void CloneEntity(SceneEntity p_entity);
        void RegisterConfigurations(Entity p_entity, EntityType p_type);
        void DestroyEntity(SceneEntity p_entity, HashSet<IEntityManager> p_managers);
        void CleanEntity(SceneEntity p_entity);
        void DuplicateGameObject(SceneEntity p_entity, Transform p_parent);
        void ShowEntity(Entity p_entity, bool p_value);

        #endregion Edition

        #region Tools

        void Clear();

        SceneEntity CloneEntity(Entity p_entity, GameObject p_clonePart, Entity p_parent, HashSet<IEntityManager> p_managers);
        void OnVisibilityChanged(Entity p_entity, HashSet<IEntityManager> p_managers);

        #endregion Tools

        #region Features

        void AddFeature(IEnumerable<SceneEntity> p_entities, Feature p_feature);

        /// <summary>
        /// Remove a feature thanks to its <see cref="Type"/>
        /// Register a <see cref="ComponentRemoved"/> to find remove the instance of the feature at this index.
        /// </summary>
        /// <param name="p_index">Index of the instance of the component to remove</param>
        /// <param name="p_entities">Entities where the features will be removed</param>
        /// <param name="p_feature"><see cref="Feature"/> type to remove</param>
        void RemoveFeature(int p_index, IEnumerable<Entity> p_entities, Feature p_feature);

        #endregion Features
        
        #region Access

        /// <summary>
        /// Register loader used for scene part loading. First time is the way to register it, to wait
        /// for the end of loading animation before updating prompt
        /// </summary>
        void RegisterLoader(IResourceLoader p_resourceLoader);

        /// <summary>
        /// Called when loading is finished
        /// </summary>
        void UnregisterLoader(IResourceLoader p_resourceLoader);

        #endregion Access
    }

    /// <summary>
    /// Interface for internal calls of the <see cref="EntityManager{T}"/> implementation
    /// </summary>
    public interface IEntityManagerInternal : IEntityManager
    {
        /// <summary>
        /// <see cref="Func{T}"/> called to create a <see cref="Entity"/>
        /// </summary>
        Func<Entity, GameObject> ScenePartCreator { get; set; }
        /// <summary>
        /// <see cref="Action{T}"/> called to destroy an <see cref="Entity"/>
        /// </summary>
        Action<Entity> ScenePartDestructor { get; set; }

        SceneEntity CreateEntityWithId(List<Behaviour> p_data, int p_id, Entity p_parent = null);
    }
    

    #endregion Interfaces
}
