/*
 * Keeps an on-screen statistics panel in step with the data model and with frame timing. Awake
 * creates a StatisticsService and subscribes to entity creation, removal, type, visibility and
 * selection events. Each handler turns its event into deltas or into a full recount of visible
 * entities, then pushes the totals to StatisticsView. Update feeds the service every frame. The
 * service's FPS event colours the FPS readout; in design mode it also feeds a moving average that
 * opens or closes the optimize section, and in simulation mode it shows physics timings. Scene
 * totals are built as unselected visible counts plus selected counts, so the selection must be
 * computed first.
 */
using GARTATRO.RuntimeEditor;
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using RalmeTor.Core.Monitoring;
using XRTwin.Data;

namespace XRTwin
{
    public class StatisticsController : MonoBehaviour, ICommandHandler
    {
        /// <summary>
        /// Command string returned by Commands and matched in Execute to open the panel.
        /// </summary>
        private const string STATISTICS_CMD = "statistics";
        /// <summary>
        /// Rigid body count above which the scene rigid body figure uses the critic colour: 200
        /// stays default and 201 turns critic.
        /// </summary>
        private const int CRITIC_RIGIDBODY_COUNT = 200;

        // Controller
        [SerializeField]
        private StatisticsRule m_statisticsRule;
        [SerializeField]
        private XRApplication m_application;
        [SerializeField]
        private ColorTheme m_theme;
        [SerializeField]
        private StatisticsView m_statisticsView;
        /// <summary>
        /// Half-open FPS band [min, max) coloured critic. It is checked before m_unstableFps, so
        /// where the two overlap the critic colour wins.
        /// </summary>
        [SerializeField]
        private Range m_criticFps;
        [SerializeField]
        private Range m_unstableFps;
        /// <summary>
        /// Hysteresis band for the moving average: below m_min opens the optimize section, above
        /// m_max closes it, and values in between leave it as it is.
        /// </summary>
        [SerializeField]
        [Tooltip("Threshold to close optimize section")]
        private Range m_showOptimize;

        /// <summary>
        /// Seconds between FPS samples. It also divides m_movingWindow to size the moving-average
        /// buffer.
        /// </summary>
        [SerializeField]
        private float m_refreshRate;
        [SerializeField]
        [Tooltip("in second")]
        private float m_movingWindow;

        // Controller-Service
        private StatisticsService m_statisticsService;

        /// <summary>
        /// Resolved from the IOC container in Awake. Supplies the physics timings shown in
        /// simulation mode and the time step that GetPhysicsColor compares against.
        /// </summary>
        private XdePerformancesTimerMonitor m_xdePerformancesTimerMonitor;
        /// <summary>
        /// Keeps entities whose identity behaviour is self-visible.
        /// </summary>
        private Func<Entity, bool> m_visibleFilter;
        /// <summary>
        /// Like m_visibleFilter, but also drops anything in the current selection, so selected
        /// entities are not counted twice in scene totals. It reads the live selection each time it
        /// runs.
        /// </summary>
        private Func<Entity, bool> m_visibleNotSelectedFilter;

        // Count
        private int m_objectCount;
        private int m_polygoneCount;
        private int m_rigidBodyCount;
        /// <summary>
        /// Counts for the selected visible subtrees. RefreshSceneStatistics adds them onto the
        /// unselected counts to form the scene totals held above.
        /// </summary>
        private int m_selectedObjectCount;
        private int m_selectedPolygoneCount;
        private int m_selectedRigidBodyCount;

        #region ICommand

        /// <summary>
        /// Builds a new array on each access.
        /// </summary>
        public virtual string[] Commands => new[] { STATISTICS_CMD };

        /// <summary>
        /// The statistics command is always allowed.
        /// </summary>
        public bool Validate(MenuItemValidationArgs p_args)
        {
            return true;
        }

        public void Execute(string p_cmd)
        {
            // Only the statistics command opens the panel; any other string is ignored.
            switch (p_cmd)
            {
                case STATISTICS_CMD:
                    m_statisticsView.DisplayStatistics();
                    break;
                default:
                    break;
            }
        }
        #endregion

        /// <summary>
        /// Runs before OnEnable, which already needs m_statisticsService, so the service is created
        /// here.
        /// </summary>
        private void Awake()
        {
            m_statisticsService = new StatisticsService(m_statisticsRule);
            m_statisticsService.FpsComputed += OnFpsCompute;
            m_statisticsService.FpsMovingAvgComputed += OnFpsMovingAvgCompute;

            m_application.DataModel.Managers.Models.EntitiesCreated += OnEntitiesCreated;
            m_application.DataModel.Managers.Models.EntitiesRemoved += OnEntitiesRemoved;

            m_application.DataModel.Managers.RigidBodies.EntitiesCreated += OnEntitiesCreated;
            m_application.DataModel.Managers.RigidBodies.EntitiesRemoved += OnEntitiesRemoved;

            m_application.DataModel.VisibilityChanged += OnVisibilityChanged;
            m_application.DataModel.EntityTypeChanged += OnEntitiesTypeChanged;
            m_application.DataModel.Selection.SelectionChanged += OnSelectionChanged;

            m_xdePerformancesTimerMonitor = Battlehub.RTCommon.IOC.Resolve<XdePerformancesTimerMonitor>();
            m_application.RegisterHandler(this);

            // Both filters are built once and reused by every recount and delta computation.
            m_visibleFilter = p_entity =>
            {
                p_entity.TryGetBehaviour(Feature.IDENTITY, out IdentityBehaviour l_identity);
                return l_identity.isSelfVisible;
            };
            m_visibleNotSelectedFilter = p_entity =>
            {
                p_entity.TryGetBehaviour(Feature.IDENTITY, out IdentityBehaviour l_identity);
                return !m_application.DataModel.Selection.Entities.Contains(p_entity) && l_identity.isSelfVisible;
            };
        }

        /// <summary>
        /// Detaches from the service, data model and selection events and unregisters the command
        /// handler.
        /// </summary>
        private void OnDestroy()
        {
            m_statisticsService.FpsComputed -= OnFpsCompute;
            m_statisticsService.FpsMovingAvgComputed -= OnFpsMovingAvgCompute;

            m_application.DataModel.Managers.Groups.EntitiesCreated -= OnEntitiesCreated;
            m_application.DataModel.Managers.Groups.EntitiesRemoved -= OnEntitiesRemoved;
            m_application.DataModel.Managers.Models.EntitiesCreated -= OnEntitiesCreated;
            m_application.DataModel.Managers.Models.EntitiesRemoved -= OnEntitiesRemoved;

            m_application.DataModel.Managers.RigidBodies.EntitiesCreated -= OnEntitiesCreated;
            m_application.DataModel.Managers.RigidBodies.EntitiesRemoved -= OnEntitiesRemoved;

            m_application.DataModel.EntityTypeChanged -= OnEntitiesTypeChanged;
            m_application.DataModel.VisibilityChanged -= OnVisibilityChanged;
            m_application.DataModel.Selection.SelectionChanged -= OnSelectionChanged;

            m_application.UnregisterHandler(this);
        }


        /// <summary>
        /// Counts restart at zero on each enable. In design mode, DisplayStatisticForMode rebuilds
        /// them with a full recount; in simulation mode no recount happens here.
        /// </summary>
        private void OnEnable()
        {
            m_objectCount = 0;
            m_rigidBodyCount = 0;
            m_polygoneCount = 0;

            m_selectedObjectCount = 0;
            m_selectedPolygoneCount = 0;
            m_selectedRigidBodyCount = 0;

            // Resets the moving average. With a 0.5 s refresh and a 5 s window, the buffer holds
            // 10 samples.
            m_statisticsService.InitFpsMovingAvg(m_refreshRate, m_movingWindow);

            DisplayStatisticForMode(m_application.CurrentMode);
            // Mode-entry handlers are attached only while the component is enabled and are removed
            // in OnDisable.
            m_application.ApplicationModeMachine[XRApplicationMode.DESIGN].Entered += OnDesignEntered;
            m_application.ApplicationModeMachine[XRApplicationMode.SIMULATION].Entered += OnSimulationEntered;
        }


        private void OnDisable()
        {
            m_application.ApplicationModeMachine[XRApplicationMode.DESIGN].Entered -= OnDesignEntered;
            m_application.ApplicationModeMachine[XRApplicationMode.SIMULATION].Entered -= OnSimulationEntered;
        }

        /// <summary>
        /// Each frame adds to the service's frame count. FpsComputed fires once more than
        /// m_refreshRate seconds have accumulated.
        /// </summary>
        private void Update()
        {
            m_statisticsService.ComputeFps(m_refreshRate);
        }

        /// <summary>
        /// Concatenates the visible subtree of each selected visible entity. Concat is deferred, so
        /// every pass over the result enumerates the chained sequences again.
        /// </summary>
        private IEnumerable<Entity> GetSelectedVisibleEntities()
        {
            IEnumerable<Entity> selectedVisibleEntities = new List<Entity>();

            foreach (var entity in m_application.DataModel.Selection.Entities)
            {
                if (entity.IsVisible)
                {
                    var entities = m_application.DataModel.RecursiveFetchFromRoot(m_visibleFilter, entity, true);
                    selectedVisibleEntities = selectedVisibleEntities.Concat(entities);
                }
            }

            return selectedVisibleEntities;
        }

        private IEnumerable<Entity> GetVisibleEntities()
        {
            // With a selection, selected entities are left out here because RefreshSceneStatistics
            // adds their counts separately. Without one, every visible entity is counted.
            if (m_application.DataModel.Selection.Entities.Any())
            {
                return m_application.DataModel.RecursiveFetchFromRoot(m_visibleNotSelectedFilter);
            }
            return m_application.DataModel.RecursiveFetchFromRoot(m_visibleFilter);
        }
        private void RefreshSceneStatistics()
        {
            // Must run first, because the selected counts it fills are added to the unselected
            // counts below. Example: 40 unselected objects plus 5 selected gives 45.
            RefreshSelectionStatistics();
            m_statisticsService.ComputeStats(GetVisibleEntities(), out m_objectCount, out m_polygoneCount, out m_rigidBodyCount);
            m_objectCount += m_selectedObjectCount;
            m_polygoneCount += m_selectedPolygoneCount;
            m_rigidBodyCount += m_selectedRigidBodyCount;
            
            m_statisticsView.UpdateSceneValues(m_objectCount, m_polygoneCount, m_rigidBodyCount, GetRigidbodyColor(m_rigidBodyCount));       
        }

        private void RefreshSelectionStatistics()
        {
            // This sequence is enumerated twice, once by ComputeStats and once by Any.
            var selectedVisibleEntities = GetSelectedVisibleEntities();
            m_statisticsService.ComputeStats(selectedVisibleEntities, out m_selectedObjectCount, out m_selectedPolygoneCount, out m_selectedRigidBodyCount);

            // The selection panel is shown only when some selected visible entity is a SceneEntity
            // with a ScenePart. Otherwise the panel is hidden and its numbers are left unchanged.
            bool l_selectScenePart = selectedVisibleEntities.Any(x => x is SceneEntity scene && scene.ScenePart != null);
            if (l_selectScenePart)
            {
                m_statisticsView.UpdateSelectionValues(m_selectedObjectCount, m_selectedPolygoneCount, m_selectedRigidBodyCount);
            }
            m_statisticsView.DisplaySelection(l_selectScenePart);
        }

        /// <summary>
        /// Called by the service once per refresh period. The FPS text is updated every time, the
        /// moving average is fed only in design mode, and physics timings are shown only in
        /// simulation mode.
        /// </summary>
        private void OnFpsCompute(double p_fps)
        {
            m_statisticsView.UpdateFpsValue(p_fps, GetFpsColor(p_fps));

            if (m_application.CurrentMode == XRApplicationMode.DESIGN)
            {
                m_statisticsService.ComputeFpsMovingAverage(p_fps);
            }
            if (m_application.CurrentMode == XRApplicationMode.SIMULATION)
            {
                m_statisticsView.UpdateXdePerformances(m_xdePerformancesTimerMonitor.XsmIntegrate, m_xdePerformancesTimerMonitor.TS, m_xdePerformancesTimerMonitor.Contacts, GetPhysicsColor(m_xdePerformancesTimerMonitor.XsmIntegrate));
            }
        }

        /// <summary>
        /// Example with a band of 30 to 45: an average of 28 opens the section, 50 closes it, and
        /// 38 leaves it as it was.
        /// </summary>
        private void OnFpsMovingAvgCompute(double p_fpsMovingAverage)
        {
            if (p_fpsMovingAverage < m_showOptimize.m_min)
            {
                m_statisticsView.DisplayOptimize(true);
            }
            else if (p_fpsMovingAverage > m_showOptimize.m_max)
            {
                m_statisticsView.DisplayOptimize(false);
            }
        }

        /// <summary>
        /// Adds the counts of the created entities' visible subtrees onto the running totals
        /// instead of recounting. Skipped while the GameObject is inactive.
        /// </summary>
        private void OnEntitiesCreated(EntityCreationEvent p_event)
        {
            if (gameObject.activeSelf)
            {
                m_statisticsService.ComputeStats(m_application.DataModel.RecursiveFetchFromRoot(m_visibleFilter, p_event.Entities, true), out int l_objectCount, out int l_polygoneCount, out int l_rigidBodyCount);

                m_objectCount += l_objectCount;
                m_polygoneCount += l_polygoneCount;
                m_rigidBodyCount += l_rigidBodyCount;

                RefreshSelectionStatistics();
                m_statisticsView.UpdateSceneValues(m_objectCount, m_polygoneCount, m_rigidBodyCount, GetRigidbodyColor(m_rigidBodyCount));
            }
        }

        /// <summary>
        /// Mirror of OnEntitiesCreated: subtracts the visible counts of the removed subtrees.
        /// </summary>
        private void OnEntitiesRemoved(IEnumerable<Entity> p_entities)
        {
            if (gameObject.activeSelf)
            {
                m_statisticsService.ComputeStats(m_application.DataModel.RecursiveFetchFromRoot(m_visibleFilter, p_entities, true), out int l_objectCount, out int l_polygoneCount, out int l_rigidBodyCount);

                m_objectCount -= l_objectCount;
                m_polygoneCount -= l_polygoneCount;
                m_rigidBodyCount -= l_rigidBodyCount;

                RefreshSelectionStatistics();
                m_statisticsView.UpdateSceneValues(m_objectCount, m_polygoneCount, m_rigidBodyCount, GetRigidbodyColor(m_rigidBodyCount));
            }
        }

        /// <summary>
        /// Only the rigid body count moves here, because the service returns zero for objects and
        /// polygons.
        /// </summary>
        private void OnEntitiesTypeChanged(IEnumerable<Entity> p_entities)
        {
            if (gameObject.activeSelf)
            {
                m_statisticsService.ComputeDiffOnTypeChange(p_entities, out int l_objectDiff, out int l_polygoneDiff, out int l_rigidbodyDiff);

                m_objectCount += l_objectDiff;
                m_polygoneCount += l_polygoneDiff;
                m_rigidBodyCount += l_rigidbodyDiff;

                RefreshSelectionStatistics();
                m_statisticsView.UpdateSceneValues(m_objectCount, m_polygoneCount, m_rigidBodyCount, GetRigidbodyColor(m_rigidBodyCount));
            }
        }

        /// <summary>
        /// Visibility changes use a full recount rather than deltas.
        /// </summary>
        private void OnVisibilityChanged(IEnumerable<Entity> p_entities)
        {
            if (gameObject.activeSelf)
            {
                RefreshSceneStatistics();
            }
        }

        private void OnSelectionChanged()
        {
            if (gameObject.activeSelf)
            {
                RefreshSelectionStatistics();
            }
        }


        private void OnDesignEntered()
        {
            DisplayStatisticForMode(XRApplicationMode.DESIGN);
        }

        private void OnSimulationEntered()
        {
            DisplayStatisticForMode(XRApplicationMode.SIMULATION);
        }

        /// <summary>
        /// Only design mode recounts scene statistics; simulation mode just swaps the panels.
        /// </summary>
        private void DisplayStatisticForMode(XRApplicationMode p_mode)
        {
            if (p_mode == XRApplicationMode.DESIGN)
            {
                m_statisticsView.DisplayDesign(true);
                m_statisticsView.DisplaySimulation(false);
                RefreshSceneStatistics();
            }
            if (p_mode == XRApplicationMode.SIMULATION)
            {
                m_statisticsView.DisplayDesign(false);
                m_statisticsView.DisplaySimulation(true);
            }
        }

        /// <summary>
        /// Example with critic [0,30) and unstable [30,50): 29 is critic, 30 is warning, and 50 or
        /// above is primary.
        /// </summary>
        private Color GetFpsColor(double p_fps)
        {
            if (m_criticFps.m_min <= p_fps && p_fps < m_criticFps.m_max)
            {
                return m_theme.GetColor(Theme.CriticColor);
            }
            if (m_unstableFps.m_min <= p_fps && p_fps < m_unstableFps.m_max)
            {
                return m_theme.GetColor(Theme.WarningColor);
            }
            return m_theme.GetColor(Theme.PrimaryColor);
        }

        /// <summary>
        /// Warns when integration time exceeds the simulation time step reported by the same
        /// monitor, for example 18 ms against 16 ms.
        /// </summary>
        private Color GetPhysicsColor(double p_total)
        {
            return m_theme.GetColor(p_total > m_xdePerformancesTimerMonitor.TS ? Theme.WarningColor : Theme.DefaultPanel);
        }
        
        private Color GetRigidbodyColor(int p_rigidbodyCount)
        {
            if (p_rigidbodyCount > CRITIC_RIGIDBODY_COUNT)
            {
                return m_theme.GetColor(Theme.CriticColor);
            }
            return m_theme.GetColor(Theme.DefaultPanel);
        }

        /// <summary>
        /// Collects the selected entities and all their deep children into a set, so an entity
        /// reached from two selected ancestors appears only once. Every item and child is cast to
        /// SceneEntity.
        /// </summary>
        private HashSet<SceneEntity> GetSelectionAndChildren()
        {
            var l_entities = new HashSet<SceneEntity>();
            foreach (SceneEntity item in m_application.DataModel.Selection.Entities)
            {
                l_entities.Add(item);
                l_entities.UnionWith(item.GetDeepChildren().Cast<SceneEntity>().ToList());
            }
            return l_entities;
        }

        /// <summary>
        /// Serializable so the inspector can edit the bounds.
        /// </summary>
        [Serializable]
        private struct Range
        {
            public int m_min;
            public int m_max;
        }
    }
}
