/*
 * Keeps the scene-object hierarchy in step with the application mode and data model. It turns
 * transform handles on and off, builds level-of-detail groups for models as they are created or
 * updated, and parents new nodes under the scene objects. Which handles are allowed is worked out
 * from the selected entities' inspector flags on every selection change. That set is combined with
 * a design-mode switch, so both OnSelectionChanged and EnableAllGizmo end in ActivateGizmoHandles.
 * The handles controller comes from a spawned viewport and is cleared when that viewport is
 * destroyed, so handle calls rely on a viewport existing. The LOD cull threshold comes from the
 * graphics level-of-detail percentage both when settings are applied and when LODs are created.
 */
using Battlehub.RTCommon;
using Battlehub.RTHandles;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using UnityEngine;
using GARTATRO.Utility;
using RalmeTor.Studio;
using GARTATRO.RuntimeEditor;
using RalmeTor.Core.Monitoring;
using System.Collections;
using XRTwin.Data;
using XRTwin.Settings;
using Battlehub.Utils;
using XRTwin.AppLogic.Scene.Cameras;
using RalmeTor.Core;

namespace XRTwin
{
    public class SceneObjectController : MonoBehaviour
    {
        /// <summary>
        /// Bit flags let a selection allow any mix of move, rotate and scale; ALL is the three bits
        /// together (1 | 2 | 4 = 7).
        /// </summary>
        [Flags]
        private enum HandleType
        {
            NONE = 0,
            MOVE = 1,
            ROTATE = 2,
            SCALE = 4,
            ALL = 7
        }

        [Header("XR Twin settings")]

        [SerializeField]
        private XRApplication m_application;

        [SerializeField]
        private SettingsController m_settingsController;

        [SerializeField]
        private LayerLayout m_layerLayout;

        [SerializeField]
        private ViewportController m_viewportController;

        [SerializeField]
        private GameObject m_sceneObjects;

        public GameObject SceneObject { get { return m_sceneObjects; } }

        public ObjectHandlesController ObjectHandlesController { get { return m_handlesController; } }

        [Header("XDE / Studio settings")]

        /// <summary>
        /// Field that contains a component to load XDE objects from Studio.
        /// </summary>
        [Tooltip("XDE Scene / Body loader")]
        [SerializeField]
        private SceneLoader m_sceneLoader;

        [SerializeField]
        private XdeScene m_xdeScene;

        [SerializeField]        
        private XdePerformancesTimerMonitor m_xdePerformancesTimerMonitor;

        /// <summary>
        /// Set by OnViewportSpawned and nulled by OnViewportDestroyed; the handle methods below
        /// dereference it.
        /// </summary>
        ObjectHandlesController m_handlesController;

        Vector3 m_savedFocalPoint;

        /// <summary>
        /// The last handle set computed from the selection, kept so EnableAllGizmo can apply it
        /// again when the design switch changes.
        /// </summary>
        HandleType m_currentGizmoHandleType;
        /// <summary>
        /// Design-mode switch ANDed with each handle flag; while it is false no handle is enabled
        /// and no drop listener is attached.
        /// </summary>
        bool m_gizmosEnabled;

        /// <summary>
        /// Handed to each spawned viewport's selection controller and also used for the tilt in
        /// Focus.
        /// </summary>
        ObjectHighlightService m_highlightService;

        void Awake()
        {
            // Built in Awake, which runs before OnEnable and Start, so it exists before any
            // viewport event or focus call uses it.
            m_highlightService = new ObjectHighlightService(m_layerLayout);
        }
        private void OnEnable()
        {
            // Each handler added here is removed in OnDisable, so a disabled controller gets no
            // selection, model, settings, viewport or mode events.
            m_application.DataModel.Selection.SelectionChanged += OnSelectionChanged;
            m_application.DataModel.Managers.Models.EntitiesCreated += OnModeledCreated;
            m_application.DataModel.Managers.Models.EntitiesUpdated += OnModelsUpdated;
            m_application.DataModel.Managers.Models.EntitiesGameObjectUpdated += OnModelsUpdated;
            // The nodes manager asks this controller for a node's scene part when a node is made.
            m_application.DataModel.Managers.Nodes.ScenePartCreator = CreateNodeScenePart;

            m_settingsController.ProjectSettingsApplied += OnProjectSettingsControllerChanged;
            m_viewportController.ViewportSpawned += OnViewportSpawned;
            m_viewportController.ViewportDestroyed += OnViewportDestroyed;

            m_application.ApplicationModeMachine[XRApplicationMode.LAUNCHER].Entered += ClearSceneObjects;
            m_application.ApplicationModeMachine[XRApplicationMode.DESIGN].Entered += OnDesignEnter;
            m_application.ApplicationModeMachine[XRApplicationMode.DESIGN].Exited += OnDesignExit;
            m_application.ApplicationModeMachine[XRApplicationMode.SIMULATION].Entered += OnSimulationEnter;
        }

        private void OnDisable()
        {
            m_application.DataModel.Selection.SelectionChanged -= OnSelectionChanged;
            m_application.DataModel.Managers.Models.EntitiesCreated -= OnModeledCreated;
            m_application.DataModel.Managers.Models.EntitiesUpdated -= OnModelsUpdated;
            m_application.DataModel.Managers.Models.EntitiesGameObjectUpdated -= OnModelsUpdated;
            m_application.DataModel.Managers.Nodes.ScenePartCreator = null;

            m_settingsController.ProjectSettingsApplied -= OnProjectSettingsControllerChanged;
            m_viewportController.ViewportSpawned -= OnViewportSpawned;
            m_viewportController.ViewportDestroyed -= OnViewportDestroyed;

            m_application.ApplicationModeMachine[XRApplicationMode.LAUNCHER].Entered -= ClearSceneObjects;
            m_application.ApplicationModeMachine[XRApplicationMode.DESIGN].Entered -= OnDesignEnter;
            m_application.ApplicationModeMachine[XRApplicationMode.DESIGN].Exited -= OnDesignExit;
            m_application.ApplicationModeMachine[XRApplicationMode.SIMULATION].Entered -= OnSimulationEnter;
        }

        [SerializeField]
        private int m_tiltTimes;

        [SerializeField]
        private float m_tiltInterval;

        void Start()
        {
            IOC.Register(m_xdePerformancesTimerMonitor);
            IOC.Register(this);

            // Points the data model's entity source at the loader's scene-objects transform.
            m_application.DataModel.SetEntitySource(m_sceneLoader.sceneObjects.transform);

            // Every handle counts as allowed until a selection change narrows the set, and gizmos
            // stay off until design mode is entered.
            m_currentGizmoHandleType = HandleType.ALL;
            m_gizmosEnabled = false;
        }

        void OnDesignEnter()
        {
            // The stored handle set is applied again with the switch on, then the handles are
            // initialised and the grid is shown.
            EnableAllGizmo(true);
            m_handlesController.InitTransformHandles();
            m_handlesController.IsGridEnabled = true;
        }

        void OnDesignExit()
        {
            // Only the switch is cleared; the stored handle set is kept, so entering design again
            // restores the same handles.
            EnableAllGizmo(false);
        }

        void OnSimulationEnter()
        {
            // Simulation also hides the grid, which OnDesignExit leaves as it is.
            EnableAllGizmo(false);
            m_handlesController.IsGridEnabled = false;
        }


        /// <summary>
        /// An empty node is a blank object under the scene objects, named after its entity.
        /// </summary>
        GameObject CreateNodeScenePart(Entity p_entity)
        {
            GameObject l_node = new GameObject(p_entity.Name);
            l_node.transform.SetParent(m_sceneObjects.transform, false);
            return l_node;
        }

        void OnViewportSpawned(IViewport p_viewport)
        {
            // Replaces the controller reference, so later handle state goes to the most recently
            // spawned viewport.
            m_handlesController = p_viewport.HandlesController;
            p_viewport.SelectionController.HighlightService = m_highlightService;
        }

        void OnViewportDestroyed()
        {
            m_handlesController = null;
        }

        void ClearSceneObjects()
        {
            // Unity's Destroy is deferred to the end of the frame, so the children are still
            // present for the rest of this frame.
            foreach (Transform child in SceneObject.transform)
            {
                Destroy(child.gameObject);
            }
        }

        /// <summary>
        /// Method that is executed when a handle is dropped (when translation is done).
        /// </summary>
        void OnHandleDrop(BaseHandle p_baseHandle)
        {
            // After a handle drag ends, each selected entity refreshes its transform handler so
            // the data matches the moved object.
            foreach (SceneEntity selectedEntity in m_application.DataModel.Selection.Entities)
            {
                selectedEntity.RefreshTransformHandler();
            }
        }

        public void StartSimulation()
        {
            // Unity activate GO.

            m_xdeScene.ActivateGameObject(m_sceneObjects);
        }

        public async Task StopSimulation()
        {
            //This method can take a few milliseconds if there are a lot of objects to destroy.

            // Unity deactivate GO.
            await m_xdeScene.DeactivateGameObjectAsync(m_sceneObjects, false);
        }

        void OnProjectSettingsControllerChanged(ProjectSettings p_settings)
        {
            // Worked: a level of detail of 75 gives (100 - 75) / 100 = 0.25, 100 gives 0 and 0
            // gives 1, so lower detail raises the screen height below which meshes are culled.
            SetLODCullingThreshold((100f - p_settings.CurrentGraphicsSettings.levelOfDetail) / 100f);
        }


        void SetLODCullingThreshold(float p_value)
        {
            LODGroup[] lodGroups = m_sceneObjects.GetComponentsInChildren<LODGroup>();

            foreach (LODGroup lodGroup in lodGroups)
            {
                if (lodGroup == null) continue;

                // Every level of each group under the scene objects gets the same threshold; the
                // array is then set back and the bounds recalculated.
                LOD[] lods = lodGroup.GetLODs();
                for (int i = 0; i < lods.Length; i++)
                {
                    lods[i].screenRelativeTransitionHeight = p_value;
                }
                
                lodGroup.SetLODs(lods);
                lodGroup.RecalculateBounds();
            }
        }

        // Called when Design objects are selected.
        void OnSelectionChanged()
        {
            // Reuses the selection when it already is a List, otherwise copies it once for the
            // three All checks. For an empty selection each All is true, so the result is ALL.
            List<SceneEntity> l_selection = m_application.DataModel.Selection.Entities as List<SceneEntity> ?? m_application.DataModel.Selection.Entities.ToList();

            HandleType l_handles = HandleType.NONE;

            // A handle is allowed only when every selected entity allows it; one entity that
            // cannot rotate removes ROTATE for the whole selection.
            if (l_selection.All(p_entity => p_entity.InspectorConfiguration.canMove))
            {
                l_handles |= HandleType.MOVE;
            }

            if (l_selection.All(p_entity => p_entity.InspectorConfiguration.canRotate))
            {
                l_handles |= HandleType.ROTATE;
            }

            if (l_selection.All(p_entity => p_entity.InspectorConfiguration.canScale))
            {
                l_handles |= HandleType.SCALE;
            }

            ActivateGizmoHandles(l_handles);
        }

        void ActivateGizmoHandles(HandleType p_handles)
        {
            // Stored before the switch is applied, so EnableAllGizmo can apply it again later.
            m_currentGizmoHandleType = p_handles;

            m_handlesController.IsPositionHandleEnabled = p_handles.HasFlag(HandleType.MOVE) && m_gizmosEnabled;
            m_handlesController.IsRotationHandleEnabled = p_handles.HasFlag(HandleType.ROTATE) && m_gizmosEnabled;
            m_handlesController.IsScaleHandleEnabled = p_handles.HasFlag(HandleType.SCALE) && m_gizmosEnabled;

            // Removing the listener from all three handles first leaves at most one OnHandleDrop
            // listener per handle, however often this runs.
            m_handlesController.PositionHandle.Drop.RemoveListener(OnHandleDrop);
            m_handlesController.RotationHandle.Drop.RemoveListener(OnHandleDrop);
            m_handlesController.ScaleHandle.Drop.RemoveListener(OnHandleDrop);

            // The listener is added again only for handles that are both allowed and enabled.
            if (p_handles.HasFlag(HandleType.MOVE) && m_gizmosEnabled == true)
            {
                m_handlesController.PositionHandle.Drop.AddListener(OnHandleDrop);
            }
            if (p_handles.HasFlag(HandleType.ROTATE) && m_gizmosEnabled == true)
            {
                m_handlesController.RotationHandle.Drop.AddListener(OnHandleDrop);
            }
            if (p_handles.HasFlag(HandleType.SCALE) && m_gizmosEnabled == true)
            {
                m_handlesController.ScaleHandle.Drop.AddListener(OnHandleDrop);
            }
        }

        public void EnableAllGizmo(bool p_enabled)
        {
            m_gizmosEnabled = p_enabled;
            ActivateGizmoHandles(m_currentGizmoHandleType);
        }

        public void Focus(SceneEntity p_entity, bool p_tilt = false)
        {
            // Frames the entity's bounds through the navigation controller, passing 0.1 as the
            // second argument.
            var l_bounds = p_entity.TransformHandler.GetBounds(p_entity);
            m_application.NavigationController.Focus(l_bounds, .1f);

            if (p_tilt)
            {
                // The optional tilt runs as a coroutine on this behaviour, using the serialized
                // count and interval.
                StartCoroutine(m_highlightService.TiltCoroutine(p_entity.ScenePart, m_tiltTimes, m_tiltInterval));
            }
        }

         void OnModeledCreated(EntityCreationEvent p_event)
        {
            foreach (SceneEntity l_selectedEntity in p_event.Entities)
            {
                // Entities without a scene part have no geometry to group and are skipped.
                if (l_selectedEntity.ScenePart == null) continue;

                CreateLods(l_selectedEntity.ScenePart);
            }
        }

        /// <summary>
        /// Subscribed to both the updated and the game-object-updated events, so either one
        /// rebuilds the LODs of the affected entities.
        /// </summary>
        void OnModelsUpdated(IEnumerable<SceneEntity> p_entities)
        {
            foreach (SceneEntity l_selectedEntity in p_entities)
            {
                if (l_selectedEntity.ScenePart == null) continue;

                CreateLods(l_selectedEntity.ScenePart);
            }
        }

        void CreateLods(GameObject p_rootObject)
        {
            ProjectSettings l_currentProjectSettings = m_settingsController.CurrentProjectSettings;
            // Same threshold formula as OnProjectSettingsControllerChanged, read from the current
            // settings.
            float l_projectionPort = (100f - l_currentProjectSettings.CurrentGraphicsSettings.levelOfDetail) / 100f;

            MeshRenderer[] l_children = p_rootObject.GetComponentsInChildren<MeshRenderer>();

            // Each mesh renderer ends up in a single-level LOD group: it is merged into a group
            // above it or placed in a group found or added below.
            foreach (MeshRenderer l_child in l_children)
            {
                //get the LODGroup component of the parent of the 3D geometry.
                LODGroup l_lodGroup = l_child.GetComponentInParent<LODGroup>();

                //define a LOD with only one level of detail. The threshold at which the 3D geometry is culled is set to L.
                LOD[] l_lods = new LOD[1];
                l_lods[0].screenRelativeTransitionHeight = l_projectionPort;
                l_lods[0].renderers = new Renderer[] { l_child };

                // An existing group in a parent is reused, and this renderer joins the renderers
                // of its first level in a single level.
                if (l_lodGroup != null)
                {
                    LOD[] l_existingLods = l_lodGroup.GetLODs();
                    if (l_existingLods.Length > 0)
                    {
                        // Union keeps the renderers already in level 0 and adds this one without
                        // duplicates. Any further levels of the existing group are replaced by
                        // this single level.
                        l_lods[0].renderers = l_existingLods[0].renderers.Union(l_lods[0].renderers).ToArray();
                    }
                    l_lodGroup.SetLODs(l_lods);
                    l_lodGroup.RecalculateBounds();
                    continue;
                }
                
                // With no group above, the group goes on the highest ancestor that holds the same
                // number of mesh filters as the renderer's own transform.
                var l_root = p_rootObject.transform.root;

                Transform l_meshParent = l_child.transform;

                // Worked: a renderer with one MeshFilter climbs while each parent also holds one.
                // It stops below the first parent holding more, for example a parent with 3
                // meshes.
                while (l_meshParent.parent)
                {
                    int l_currentMeshCount = l_meshParent.GetComponentsInChildren<MeshFilter>().Length;
                    int l_parentMeshCount = l_meshParent.parent.GetComponentsInChildren<MeshFilter>().Length;

                    if (l_currentMeshCount != l_parentMeshCount)
                    {

                        break;
                    }

                    l_meshParent = l_meshParent.parent;
                }

                // If the climb reaches the scene root, the group is put on the root's first child
                // instead.
                if (l_meshParent == l_root)
                {
                    l_meshParent = l_meshParent.GetChild(0);
                }
                

                // A group already on that transform is reused, otherwise a new one is added.
                l_lodGroup = l_meshParent.TryGetComponent(out LODGroup l_groupInUnderlyingTransform) ? l_groupInUnderlyingTransform : l_meshParent.gameObject.AddComponent<LODGroup>();

                l_lodGroup.SetLODs(l_lods);
                l_lodGroup.RecalculateBounds();
            }
        }
    }
}
