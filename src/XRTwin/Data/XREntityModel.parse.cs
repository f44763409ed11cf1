/*
 * Builds and maintains the entity model behind the scene hierarchy: GameObject trees are parsed
 * into entities through the entity managers, and manager callbacks keep a map from GameObject
 * instance IDs to entities, the root's children and the selection in step. The selection is
 * mirrored both ways between the model and the runtime editor: editor picks are walked up to the
 * nearest registered entity, and model changes are written back as selected objects. Menu commands
 * are checked in Validate and run in Execute by their string identifiers. Parsing sets a flag that
 * holds back FeaturesUpdated until the parse is over.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Battlehub.RTCommon;
using Battlehub.RTHandles;
using GARTATRO.RuntimeEditor;
using GARTATRO.Tasks;
using GARTATRO.Utility;
using UnityEngine;
using RalmeTor.Studio;

namespace XRTwin.Data
{
   public partial class XREntityModel : IItemModel<SceneEntity>, ICommandHandler
   {
      /// <summary>
      /// Command identifiers shared by Commands, Validate and Execute; Execute silently ignores any
      /// identifier its switch does not list.
      /// </summary>
      private const string UNSELECT_CMD = "unselectall";
      private const string SELECTALL_CMD = "selectall";
      private const string DUPLICATE_CMD = "duplicateentity";
      private const string HIDE_SHOW_CMD = "hideshow";
      private const string SHOW_ALL_CMD = "showall";
      private const string DELETE_CMD = "deleteentity";

      private readonly SceneEntity m_root;
      private readonly XRFilterModel m_filter;
      private readonly XRSelection m_selection;
      private readonly XRManager m_managers;
      /// <summary>
      /// Maps a GameObject instance ID to the entity that owns it as ScenePart; GetEntityFromObject
      /// and selection syncing rely on the manager callbacks below keeping it current.
      /// </summary>
      private readonly Utilities.BidirectionalMap<int, SceneEntity> m_entitiesSceneParts;
      
      private readonly HierarchyRuleSet m_hierarchy;
      private readonly LayerLayout m_layerLayout;
      private readonly XRApplication m_application;
      
      private readonly XRClipboard m_xrClipboard;   
      
      private IRTE m_editor;
      private SelectionController m_selectionController;      
      
      /// <summary>
      /// True only while ParseObjects or the public ParseObject runs; OnFeaturesUpdated drops
      /// FeaturesUpdated while it is set.
      /// </summary>
      private bool m_parseMode;      
      
      public event Action ModelUpdated;
      public event Action<SceneEntity, IItemDelegate> DataBound;
      public event Action<IEnumerable<SceneEntity>> DataRefreshed;
      public event Action<IEnumerable<SceneEntity>> EndDataDeserialization;
      public event Action<IEnumerable<Entity>> EntitiesCreated;
      public event Action<SceneEntity, SceneEntity> DataSwitched;      
      public event Action<IEnumerable<Entity>> EntityTypeChanged;
      public event Action<Entity> DataUpdated;
      public event Action<string> NameChanged;
      public event Action<IEnumerable<SceneEntity>> VisibilityChanged;
      public event Action FeaturesUpdated;

      public IRTE Editor
      {
         get => m_editor;
         set
         {
            m_editor = value;

            // Removing before adding keeps a single subscription when the same editor is assigned
            // again; the value must not be null, because its Selection is read at once.
            m_editor.Selection.SelectionChanged -= OnSelectionChanged;
            m_editor.Selection.SelectionChanged += OnSelectionChanged;
         }
      }

      public SelectionController SelectionController
      {
         get => m_selectionController;
         set
         {
            // A null controller unhooks the model selection handler; a non-null one hooks
            // SelectionChanging on the controller and the model's SelectionChanged.
            if (value == null)
            {
               m_selection.SelectionChanged -= OnSelectionChanged;
            }
            if (m_selectionController != null)
            {
               m_selectionController.SelectionChanging -= OnSelectionChanging;
            }

            m_selectionController = value;

            if (m_selectionController != null)
            {
               m_selectionController.SelectionChanging += OnSelectionChanging;
               m_selection.SelectionChanged += OnSelectionChanged;
            }
         }
      }      

      public object[] RootData
      {
         get
         {
            // With an active filter the tree root shows the filter's matches as a flat list
            // instead of the root's direct children.
            if (!m_filter.IsActive)
            {
               return m_root.Children.OfType<object>().ToArray();
            }

            return m_filter.Entities.OfType<object>().ToArray();
         }
      }

      public System.String[] Commands => new string[]
      {
         SELECTALL_CMD,
         UNSELECT_CMD,
         DUPLICATE_CMD,
         HIDE_SHOW_CMD,
         SHOW_ALL_CMD,
         DELETE_CMD
      };

      public XRFilterModel Filter => m_filter;
      public XRSelection Selection => m_selection;
      public XRManager Managers => m_managers;

      public IReadOnlyDictionary<int, SceneEntity> SceneParts => m_entitiesSceneParts.Forward;
      public IEnumerable<SceneEntity> Entities => m_root.GetDeepChildren().Cast<SceneEntity>();
      public IEnumerable<SceneEntity> RootEntities => m_root.Children.Cast<SceneEntity>();

      public XREntityModel(HierarchyRuleSet p_hierarchy,
         XRModelConfiguration p_xrModelConfiguration,
         LayerLayout p_layerLayout,
         XRApplication p_application)
      {
         // Behaviours are initialized before any entity or manager is created.
         Behaviour.InitializeBehaviours();
         
         // The root is created first because the filter is built over it.
         m_root = CreateRootEntity();
         m_filter = new XRFilterModel(m_root);
         m_selection = new XRSelection();
         m_xrClipboard = new XRClipboard(p_application);

         m_managers = new XRManager(p_xrModelConfiguration);         

         m_entitiesSceneParts = new Utilities.BidirectionalMap<int, SceneEntity>();
         m_parseMode = false;

         m_hierarchy = p_hierarchy;
         m_layerLayout = p_layerLayout;
         m_application = p_application;

         // Routes manager-side creation, removal, update, type, data, name, visibility, feature
         // and GameObject changes back into this model, which updates its map and selection before
         // raising its own events.
         m_managers.RegisterHandlers(OnEntitiesCreated,
            OnEntitiesRemoved,
            OnEntitiesUpdated,
            OnEntitiesTypeChanged,
            OnEntitiesDataUpdated,
            OnEntitiesNameChanged,
            OnEntitiesVisibilityChanged,
            OnFeaturesUpdated,
            OnEntitiesGameObjectUpdated,
            m_xrClipboard);

         // Filter changes reach tree listeners through the same ModelUpdated event as hierarchy
         // edits.
         m_filter.ModelUpdated += OnModelUpdated;
         
         IContextMenu l_contextMenu = IOC.Resolve<IContextMenu>();
      }      

      /// <summary>
      /// Commands not listed here are reported as valid.
      /// </summary>
      public bool Validate(MenuItemValidationArgs p_args)
      {
         // Select all is enabled only when the root has at least one child.
         if (p_args.Command == SELECTALL_CMD)
         {
            if (m_root.Children.Any())
            {
               return true;
            }

            return false;
         }
         else if (p_args.Command == DUPLICATE_CMD ||
                  p_args.Command == DELETE_CMD ||
                  p_args.Command == HIDE_SHOW_CMD ||
                  p_args.Command == SHOW_ALL_CMD ||
                  p_args.Command == UNSELECT_CMD)
         {
            // Selection commands need a non-empty selection and DESIGN mode; in REPORTING mode
            // they are disabled here, even though DestroySelection and duplication accept that
            // mode.
            if (m_selection.Entities.Any() && m_application.CurrentMode == XRApplicationMode.DESIGN)
            {
               return true;
            }

            return false;
         }

         return true;
      }

      public async void Execute(string p_cmd)
      {
         switch (p_cmd)
         {
            case SELECTALL_CMD:
               SelectAllEntities();
               break;
            case UNSELECT_CMD:
               UnselectAllEntities();
               break;
            case DUPLICATE_CMD:
               DuplicateSelectedEntities();
               break;
            case HIDE_SHOW_CMD:
               HideShowSelectedEntities();
               break;
            case SHOW_ALL_CMD:
               ShowAllSelectedEntities();
               break;
            case DELETE_CMD:
               DestroySelection();
               break;
         }
      }

      /// <summary>
      /// Every entity manager gets the same source transform, then the root entity is bound to that
      /// transform's GameObject.
      /// </summary>
      public void SetEntitySource(Transform p_source)
      {
         foreach (IEntityManager l_entityManager in m_managers)
         {
            l_entityManager.Source = p_source;
         }

         m_root.BindScenePart(p_source.gameObject, false);
      }      
      
      /// <summary>
      /// A null p_root searches from the model root. With p_includeRoot true, a root that fails
      /// p_condition gives an empty result and its subtree is not searched; with false the root
      /// itself is never tested.
      /// </summary>
      public IEnumerable<Entity> RecursiveFetchFromRoot(Func<Entity, bool> p_condition, Entity p_root = null, bool p_includeRoot = false)
      {
         if (p_root == null)
         {
            p_root = m_root;
         }

         List<Entity> l_result = new List<Entity>();
         if (p_includeRoot)
         {
            if (p_condition(p_root))
            {
               l_result.Add(p_root);
               AddChildrenEntities(p_root, p_condition, l_result);
            }
         }
         else
         {
            AddChildrenEntities(p_root, p_condition, l_result);
         }

         return l_result;
      }

      /// <summary>
      /// Results are appended per root in the order of p_roots; each per-root search runs eagerly
      /// inside the loop, and Concat only chains the finished lists.
      /// </summary>
      public IEnumerable<Entity> RecursiveFetchFromRoot(Func<Entity, bool> p_condition, IEnumerable<Entity> p_roots, bool p_includeRoot)
      {
         IEnumerable<Entity> l_result = new List<Entity>();
         foreach (var l_root in p_roots)
         {
            IEnumerable<Entity> l_entities = RecursiveFetchFromRoot(p_condition, l_root, p_includeRoot);
            l_result = l_result.Concat(l_entities);
         }

         return l_result;
      }

      /// <summary>
      /// Each object not yet mapped becomes a top-level entity, and unless its manager is the
      /// environment or point cloud manager its whole child tree is parsed too.
      /// </summary>
      public void ParseObjects(IEnumerable<GameObject> p_objects, bool p_select = false)
      {
         m_parseMode = true;

         List<GameObject> l_objectsToParse = p_objects.ToList();
         List<GameObject> l_alreadyExistingParts = new List<GameObject>();

         foreach (SceneEntity l_sceneEntity in m_entitiesSceneParts.Forward.Values.ToList())
         {
            l_alreadyExistingParts.Add(l_sceneEntity.ScenePart);
         }

         // Objects already bound as a ScenePart are dropped. Example: passing A and B while B is
         // mapped leaves only A, so a repeated call creates no duplicates.
         List<GameObject> l_partsToParse = l_objectsToParse.Except(l_alreadyExistingParts).ToList();

         List<IEntityManager> l_entityManagers = new List<IEntityManager>();

         // The entity generator is reset once per batch, before the first object is parsed.
         EntityGenerator.Instance.Reset();
         foreach (GameObject l_part in l_partsToParse)
         {
            Entity l_entity = ParseObject(l_part, null, l_entityManagers, p_select);
            // Environment and point cloud entities keep their child GameObjects out of the model;
            // only the top object gets an entity.
            if (l_entity.Manager.GetType() != typeof(EnvironmentEntityManager) && l_entity.Manager.GetType() != typeof(PointCloudEntityManager))
            {
               ParseChild(l_part.transform, l_entity, l_entityManagers, p_select);
            }
         }

         // Managers are ended only after the whole batch is created; the list holds one entry per
         // parsed object, repeats included.
         EndEntityOperation(l_entityManagers);

         m_parseMode = false;

         // Listeners receive every mapped entity, not only those created by this call.
         OnEndDataDeserialization(m_entitiesSceneParts.Forward.Values);
      }

      /// <summary>
      /// Single-object form of ParseObjects: no check against existing mappings, no generator reset
      /// and no end-of-deserialization event; the top object uses p_select but its descendants are
      /// parsed with false.
      /// </summary>
      public Entity ParseObject(GameObject p_object, bool p_select = false)
      {
         m_parseMode = true;
         
         List<IEntityManager> l_entityManagers = new List<IEntityManager>();

         Entity l_entity = ParseObject(p_object, null, l_entityManagers, p_select);
         if(l_entity.Manager.GetType() != typeof(EnvironmentEntityManager) && l_entity.Manager.GetType() != typeof(PointCloudEntityManager))
         {
            ParseChild(p_object.transform, l_entity, l_entityManagers, false);
         }
         
         EndEntityOperation(l_entityManagers);
         
         m_parseMode = false;

         return l_entity;
      }

      private Entity ParseObject(GameObject p_object, Entity p_parent, List<IEntityManager> p_entityManagers, bool p_select)
      {
         // Layer 0 is Unity's Default layer; each parsed object is moved there before its manager
         // is chosen.
         p_object.layer = 0;
         // The manager is chosen per object from its transform, so a child can belong to a
         // different manager than its parent.
         IEntityManager l_manager = m_managers.IdentifyManager(p_object.transform);
         // Each object opens a CREATION operation, and its manager is recorded so the caller can
         // end it after the batch.
         l_manager.BeginOperation(EntityOperation.CREATION);
         p_entityManagers.Add(l_manager);

         return l_manager.CreateDefaultEntity(m_managers.IdentifyFeatures(p_object.transform).ToList(), p_object, p_parent, p_select);
      }

      /// <summary>
      /// Depth-first: each child becomes an entity under p_parent, then its own children are parsed
      /// under that new entity, with no environment or point cloud cut-off below the top level.
      /// </summary>
      private void ParseChild(Transform p_transform, Entity p_parent, List<IEntityManager> p_entityManagers, bool p_select)
      {
         foreach (Transform l_child in p_transform)
         {
            Entity l_entity = ParseObject(l_child.gameObject, p_parent, p_entityManagers, p_select);
            ParseChild(l_child, l_entity, p_entityManagers, p_select);
         }
      }

      /// <summary>
      /// Copies the model selection into the selection controller as the entities' ScenePart
      /// objects; an empty selection writes an empty array.
      /// </summary>
      private void OnSelectionChanged()
      {
         if (!m_selection.Entities.Any())
         {
            m_selectionController.Selection.objects = new UnityEngine.Object[0];
         }
         else
         {
            m_selectionController.Selection.objects = m_application.DataModel.Selection.Entities.Select(p_entity => p_entity.ScenePart).OfType<UnityEngine.Object>().ToArray();
         }
      }

      /// <summary>
      /// When the controller is about to select nothing, the model selection is cleared; the
      /// editor-side handler below returns early on an empty editor selection and leaves the model
      /// selection as it is.
      /// </summary>
      private void OnSelectionChanging(object sender, RuntimeSelectionChangingArgs p_args)
      {
         if (p_args.Selected.Count == 0)
         {
            m_application.DataModel.Selection.ClearSelection();
         }
      }

      /// <summary>
      /// Rebuilds the model selection from the editor's selected GameObjects. Objects reported as
      /// unselected but still in the editor selection are collected first, so target entities among
      /// them keep their preview instead of having it turned off and on again.
      /// </summary>
      private void OnSelectionChanged(UnityEngine.Object[] p_unSelectedObjects)
      {
         List<UnityEngine.Object> alreadySelectedObjects = new List<UnityEngine.Object>();
         HashSet<SceneEntity> l_selection = new HashSet<SceneEntity>();

         if (p_unSelectedObjects != null)
         {
            foreach (UnityEngine.GameObject l_object in m_editor.Selection.gameObjects ?? new UnityEngine.GameObject[0])
            {
               if (p_unSelectedObjects.Contains(l_object))
               {
                  alreadySelectedObjects.Add(l_object);
               }
            }

            // Audio and video entities leaving the selection stop playing; targets leaving it lose
            // their preview.
            foreach (UnityEngine.Object l_object in p_unSelectedObjects)
            {
               Entity l_entity = GetEntityFromObject(l_object as UnityEngine.GameObject);
               if (l_entity is AudioEntity || l_entity is VideoEntity)
               {
                  StopPlayingEntity(l_entity);
               }
               else if (l_entity is TargetEntity l_targetEntity)
               {
                  if (!alreadySelectedObjects.Contains(l_object))
                  {
                     SelectTarget(l_targetEntity, false);
                  }
               }
            }
         }

         if (m_editor.Selection.gameObjects != null)
         {
            // An empty editor selection returns before the model selection is replaced; a null one
            // falls through and sets the model selection to an empty set.
            if (m_editor.Selection.gameObjects.Length == 0)
            {
               return;
            }

            foreach (UnityEngine.GameObject l_object in m_editor.Selection.gameObjects)
            {
               // Each selected GameObject is resolved to its nearest registered ancestor entity;
               // the HashSet keeps one copy when several picked children share an entity.
               SelectEntityFromObject(l_object.transform, l_selection);
               Entity l_entity = GetEntityFromObject(l_object);
               if (l_entity is AudioEntity || l_entity is VideoEntity && m_application.CurrentMode == XRApplicationMode.DESIGN)
               {
                  StartPlayingEntity(l_entity);
               }
               else if (l_entity is TargetEntity l_targetEntity)
               {
                  if (!alreadySelectedObjects.Contains(l_object))
                  {
                     SelectTarget(l_targetEntity, true);
                  }
               }
            }
         }
         
         // The whole model selection is replaced rather than merged with the previous one.
         m_selection.Entities = l_selection;
      }
      
      private void SelectAllEntities()
      {
         // Selects every entity in the tree at any depth, without checking canSelect.
         m_selection.Entities = Entities;
      }

      private void UnselectAllEntities()
      {
         m_selection.ClearSelection();
      }

      private void DuplicateSelectedEntities()
      {
         if (m_application.CurrentMode == XRApplicationMode.DESIGN || m_application.CurrentMode == XRApplicationMode.REPORTING)
         {
            foreach (SceneEntity l_entity in m_selection.Entities.ToList())
            {
               l_entity.Clone();
            }
         }
      }

      /// <summary>
      /// One selected entity is toggled directly. With several, any hidden ones are shown and
      /// nothing is hidden; only when all are visible are they hidden, skipping those whose
      /// InspectorConfiguration forbids hiding. Example: three selected with one hidden gives one
      /// SetVisibility(true) call and no hiding.
      /// </summary>
      private void HideShowSelectedEntities()
      {
         if (m_selection.Entities.Count() == 1)
         {
            m_selection.Entities.ElementAt(0).ToggleVisibility();
         }
         else
         {
            //at least one hidden object.
            IEnumerable<Entity> l_hiddens = m_selection.Entities.Where(p_entity => !p_entity.IsVisible);

            if (l_hiddens.Any())
            {
               foreach (Entity l_hidd in l_hiddens)
               {
                  l_hidd.SetVisibility(true);
               }
            }
            else
            {
               //all selectables objects are visible
               foreach (Entity l_entity in m_selection.Entities.ToList())
               {
                  if (l_entity.InspectorConfiguration.canHide)
                  {
                     l_entity.SetVisibility(false);
                  }
               }
            }
         }
      }

      private void ShowAllSelectedEntities()
      {
         // Starts from the highest selected entities and shows each of them with its whole
         // subtree.
         foreach (Entity l_entity in m_selection.HighestSelectedEntities())
         {
            RecursiveShow(l_entity);
         }
      }

      private void RecursiveShow(Entity p_entity)
      {
         p_entity.SetVisibility(true);
         foreach (Entity l_child in p_entity.Children)
         {
            RecursiveShow(l_child);
         }
      }
      
      /// <summary>
      /// Walks up the transform chain until a mapped entity is found; if that entity has canSelect
      /// false, nothing is added and the search does not go on to higher ancestors. A GameObject
      /// with no mapped ancestor adds nothing.
      /// </summary>
      private void SelectEntityFromObject(Transform p_transform, HashSet<SceneEntity> p_selection)
      {
         SceneEntity l_entity = GetEntityFromObject(p_transform.gameObject);
         if (l_entity != null)
         {
            if (l_entity.HierarchyConfiguration.canSelect)
            {
               p_selection.Add(l_entity);
            }
         }
         else if (p_transform.parent != null)
         {
            SelectEntityFromObject(p_transform.parent, p_selection);
         }
      }

      /// <summary>
      /// Looks up the instance ID in the scene-part map; returns null for a GameObject not bound to
      /// an entity.
      /// </summary>
      public SceneEntity GetEntityFromObject(GameObject p_GO)
      {
         int l_key = p_GO.GetInstanceID();
         if (m_entitiesSceneParts.ContainsForward(l_key))
         {
            return m_entitiesSceneParts.Forward[l_key];
         }

         return null;
      }

      public SceneEntity GetEntityById(int p_id)
      { 
         // First throws InvalidOperationException when no entity has the given id.
         return this.Entities.ToList().First(x => x.Id == p_id);
      }
      
      /// <summary>
      /// Keeps fixed root slots: environment at index 0, player at 1, scenario at 2. Other types
      /// are attached to the root only when they have no parent, and every entity with a ScenePart
      /// is added to the map.
      /// </summary>
      private void AttachEntities(List<SceneEntity> p_entities)
      {
         foreach (SceneEntity l_entity in p_entities)
         {
            if (!m_root.Children.Contains(l_entity))
            {
               switch (l_entity.EntityType)
               {
                  case EntityType.ENVIRONMENT:
                     m_root.AddChild(l_entity, 0, false);
                     break;
                  case EntityType.PLAYER:
                     m_root.AddChild(l_entity, 1, false);
                     break;
                  case EntityType.SCENARIO:
                     m_root.AddChild(l_entity, 2, false);
                     break;
                  default:
                     if (l_entity.Parent == null)
                     {
                        m_root.AddChildToRoot(l_entity, false);
                     }
                     break;
               }
            }

            if (l_entity.ScenePart != null)
            {
               m_entitiesSceneParts.Add(l_entity.ScenePart.GetInstanceID(), l_entity);
            }
         }
      }

      /// <summary>
      /// Places new entities, maps their scene parts, reparents attached entities, updates the
      /// selection and then raises EntitiesCreated, in that order.
      /// </summary>
      private void OnEntitiesCreated(EntityCreationEvent p_event)
      {
         foreach (SceneEntity l_sceneEntity in p_event.Entities)
         {
            // Player and environment use the same root slots as AttachEntities; scenario has no
            // fixed slot here and falls into the parentless case.
            if (!m_root.Children.Contains(l_sceneEntity))
            {
               if (l_sceneEntity.EntityType == EntityType.PLAYER)
               {
                  m_root.AddChild(l_sceneEntity, 1, false);
               }
               else if (l_sceneEntity.EntityType == EntityType.ENVIRONMENT)
               {
                  m_root.AddChild(l_sceneEntity, 0, false);
               }
               else if (l_sceneEntity.Parent == null)
               {
                  m_root.AddChildToRoot(l_sceneEntity, false);
               }
            }

            if (l_sceneEntity.ScenePart != null)
            {
               int l_key = l_sceneEntity.ScenePart.GetInstanceID();
               // A GameObject already mapped keeps its first entity; the newcomer is only logged
               // as an error and stays unmapped.
               if (m_entitiesSceneParts.ContainsForward(l_key))
               {
                  Entity l_oldEntity = m_entitiesSceneParts.Forward[l_key];

                  Debug.LogError($"[{GetType().Name}] OnEntitiesCreated : ScenePart association for {l_sceneEntity.Path} v\n" +
                     $"\t- {l_sceneEntity.ScenePart.name} ({l_key}) scene part is already associated with : {l_oldEntity.Path}");
               }
               else
               {
                  m_entitiesSceneParts.Add(l_key, l_sceneEntity);
               }
            }
         }
         
         foreach (SceneEntity l_sceneEntity in p_event.Attached)
         {
            // Attached entities go under the first entity of the selection as it stood before this
            // event; the selection is replaced only further down.
            if (m_selection.Entities.Any())
            {
               ChangeHierarchy(l_sceneEntity, m_selection.Entities.First());
            }
         }

         OnModelUpdated();

         if (p_event.Selected.Any())
         {
            // Addition mode appends the event's selected entities to the current selection;
            // otherwise they replace it.
            if (p_event.AdditionMode)
            {
               List<SceneEntity> l_selection = new List<SceneEntity>();
               if (m_selection.Entities.Any())
               {
                  l_selection.AddRange(m_selection.Entities);
               }

               l_selection.AddRange(p_event.Selected);
               m_selection.Entities = l_selection;
            }
            else
            {
               m_selection.Entities = p_event.Selected;
            }
         }

         OnEntitiesCreated(p_event.Entities);
      }

      /// <summary>
      /// Unmaps scene parts before dropping the entities from the selection and notifying the tree;
      /// entities without a ScenePart are only removed from the selection.
      /// </summary>
      private void OnEntitiesRemoved(IEnumerable<SceneEntity> p_entities)
      {
         foreach (SceneEntity l_entity in p_entities)
         {
            if (l_entity.ScenePart != null)
            {
               m_entitiesSceneParts.RemoveForward(l_entity.ScenePart.GetInstanceID());
            }
         }
         
         m_selection.RemoveEntities(p_entities);
         OnModelUpdated();
      }

      /// <summary>
      /// Same GameObject, new entity object: the map entry for the ScenePart's instance ID is
      /// replaced and DataSwitched reports the old and new entity. The ScenePart is expected to be
      /// mapped already, since Forward is read through the IReadOnlyDictionary indexer, which
      /// throws on a missing key.
      /// </summary>
      private void OnEntitiesUpdated(IEnumerable<SceneEntity> p_entities)
      {
         foreach (SceneEntity l_entity in p_entities)
         {
            int l_key = l_entity.ScenePart.GetInstanceID();
            SceneEntity l_oldEntity = m_entitiesSceneParts.Forward[l_key];

            m_entitiesSceneParts.RemoveForward(l_key);
            m_entitiesSceneParts.Add(l_key, l_entity);
            
            if (l_oldEntity != null)
            {
               OnDataSwitched(l_oldEntity, l_entity);
            }
         }
         m_selection.UpdateSelectionIfNecessary(p_entities);
         OnDataRefreshed(p_entities);
      }

      /// <summary>
      /// Same entity, new GameObject: the old entry is removed by entity and the new instance ID is
      /// added. Entities that cannot be selected have their new ScenePart handed to the layer
      /// layout's IgnoreRaycast.
      /// </summary>
      private void OnEntitiesGameObjectUpdated(IEnumerable<SceneEntity> p_entities)
      {
         foreach (SceneEntity l_entity in p_entities)
         {
            // Removing by entity first keeps the stale instance ID from staying in the map once
            // the new one is added.
            m_entitiesSceneParts.RemoveReverse(l_entity);
            int l_key = l_entity.ScenePart.GetInstanceID();
            m_entitiesSceneParts.Add(l_key, l_entity);

            if (!l_entity.HierarchyConfiguration.canSelect && l_entity.ScenePart != null)
            {
               m_layerLayout.IgnoreRaycast(l_entity.ScenePart);
            }
         }

         OnModelUpdated();
      }
      
      /// <summary>
      /// The map and selection are refreshed before EntityTypeChanged fires, so its listeners find
      /// the new entity objects through the map.
      /// </summary>
      private void OnEntitiesTypeChanged(IEnumerable<SceneEntity> p_entities)
      {
         OnEntitiesUpdated(p_entities);
         OnEntityTypeChanged(p_entities);
      }
      
      private void OnEntitiesDataUpdated(Entity p_entity)
      {
         OnDataUpdated(p_entity);
      }

      private void OnEntitiesNameChanged(string p_name)
      {
         OnNameChanged(p_name);
      }
      
      private void OnEntitiesVisibilityChanged(IEnumerable<SceneEntity> p_entities)
      {
         OnVisibilityChanged(p_entities);
      }

      private void OnFeaturesUpdated()
      {
         // Feature updates caused by parsing are not forwarded, and no catch-up event is raised
         // once parsing ends.
         if (!m_parseMode)
         {
            FeaturesUpdated?.Invoke();
         }
      }

      /// <summary>
      /// Resets the filter, selection and map before cleaning the root's children and clearing
      /// every manager; the root entity itself stays.
      /// </summary>
      public void Clear()
      {
         m_filter.Clear();
         m_selection.ClearSelection();
         m_entitiesSceneParts.Clear();

         foreach (Entity l_child in m_root.Children)
         {
            l_child.Clean();
         }

         foreach (IEntityManager l_manager in m_managers)
         {
            l_manager.Clear();
         }
      }

      public void StopPlayingEntity(Entity p_entity)
      {
         if (p_entity.EntityType == EntityType.SOUND)
         {
            m_managers.Audios.Stop(p_entity);
         }
         else if (p_entity.EntityType == EntityType.VIDEO)
         {
            m_managers.Videos.Stop(p_entity);
         }
      }

      /// <summary>
      /// Only SOUND goes to the audio manager; any other type is passed to the video manager.
      /// </summary>
      public void StartPlayingEntity(Entity p_entity)
      {
         if (p_entity.EntityType == EntityType.SOUND)
         {
            m_managers.Audios.Play(p_entity);
         }
         else
         {
            m_managers.Videos.Play(p_entity);
         }
      }
      
      /// <summary>
      /// Does nothing when the keypoint preview already matches; turning it on also selects the
      /// ScenePart in the layer layout, while turning it off does not deselect it.
      /// </summary>
      private void SelectTarget(TargetEntity p_targetEntity, bool p_showPreview)
      {
         if (p_targetEntity.TargetPointHandler.Keypoint.showPreview == p_showPreview)
         {
            return;
         }

         p_targetEntity.TargetPointHandler.Keypoint.SetShowPreview(p_showPreview);

         if (p_showPreview)
         {
            m_layerLayout.Select(p_targetEntity.ScenePart);
         }
      }
   }
}
