/*
 * Tracks which interactive tool the desktop viewport uses and switches it through menu commands,
 * public calls and application mode changes. ChangeSelectionMode performs a switch: it enables all
 * raycasters, sets CurrentTool (whose setter hands that tool's MouseInteractions to the
 * CursorActionManager) and raises ToolChanged. Awake builds the interaction table, while Start
 * creates the cursor manager and shape detection controller and subscribes to mode, viewport and
 * camera events, so tool changes only work after Start. Mode handlers also reset the tool, toggle
 * shape detection and statistics, and show or hide external tools by their mode mask.
 */
using Battlehub.RTCommon;
using Battlehub.RTEditor;
using Interact;
using GARTATRO.RuntimeEditor;
using GARTATRO.XRSuite.UI;
using System;
using System.Collections.Generic;
using UnityEngine;
using RalmeTor;
using RalmeTor.Core;
using XRTwin.AppLogic.Scene.Cameras;

namespace XRTwin
{
    public class ToolsController : MonoBehaviour, ICommandHandler
    {
        public ShapeDetectionController ShapeDetectionController { get { return m_shapeDetectionController; } }

        /// <summary>
        /// The setter is private so the cursor manager's interactions stay in step with the tool;
        /// writing m_currentTool directly skips that update.
        /// </summary>
        public InteractiveTool CurrentTool
        {
            get { 
                return m_currentTool; 
            }
            private set
            {
                m_currentTool = value;
                // This requires m_cursorManager, which exists only after Start, and a table entry
                // for the tool.
                m_cursorManager.CurrentInteractions = GetMouseInteractions(m_currentTool);
            }
        }
        /// <summary>
        /// A new array of all eight command names is built on each read.
        /// </summary>
        public string[] Commands { get { return new string[] { DESKTOPMANIPULATOR_CMD, MEASURE_CMD, PICKAXIS_CMD, SELECTION_CMD, OBJECTSNAPPING_CMD, MOVEPIVOT_CMD, INVERTTOOL_CMD, COLORPICKER_CMD }; } }


        // Constants -------------------------------------------------------------------------------
        private const string DESKTOPMANIPULATOR_CMD = "desktopmanipulator";
        private const string MEASURE_CMD = "measure";
        private const string PICKAXIS_CMD = "pickaxis";
        private const string SELECTION_CMD = "selection";
        private const string OBJECTSNAPPING_CMD = "objectsnapping";
        private const string MOVEPIVOT_CMD = "movepivot";
        private const string INVERTTOOL_CMD = "inverttool";
        public const string COLORPICKER_CMD = "colorpicker";


        // Events ----------------------------------------------------------------------------------
        public event Action<InteractiveTool> ToolChanged;
        public event Action<AlterationType> ToolAltered;


        // Serialized variables --------------------------------------------------------------------
        [SerializeField] private XRApplication m_application;
        [SerializeField] private MainWindow m_mainWindow;
        [SerializeField] private ViewportController m_viewportController;
        [SerializeField] private XRToggle m_statisticsToggle;

        [Header("External Tools")]
        [SerializeField] private List<ExternalTool> m_externalTools;


        // Private variables -----------------------------------------------------------------------
        private CursorActionManager m_cursorManager;
        private ShapeDetectionController m_shapeDetectionController;
        /// <summary>
        /// Built in Awake; both CurrentTool's setter and GetMouseInteractions look tools up in this
        /// table.
        /// </summary>
        private Dictionary<InteractiveTool, MouseInteractions> m_interactionsByTool;
        public InteractiveTool m_currentTool;

        //------------------------------------------------------------------------------------------
        private void Awake()
        {
            // Registration happens in Awake, before any Start runs, so lookups made from other
            // components' Start methods can find this controller.
            IOC.Register<ToolsController>(this);

            // Initialize internal variables
            m_currentTool = InteractiveTool.SELECTION;

            // Seven tools get an entry, each with its own new MouseInteractions instance.
            m_interactionsByTool = new Dictionary<InteractiveTool, MouseInteractions> {
                { InteractiveTool.SELECTION, new MouseInteractions() },
                { InteractiveTool.MEASURE, new MouseInteractions() },
                { InteractiveTool.MANIPULATION, new MouseInteractions() },
                { InteractiveTool.PICKSHAPE, new MouseInteractions() },
                { InteractiveTool.OBJECTSNAPPING, new MouseInteractions() },
                { InteractiveTool.MOVEORIGIN, new MouseInteractions() },
                { InteractiveTool.PICKCOLOR, new MouseInteractions() }
            };
        }

        //------------------------------------------------------------------------------------------
        private void Start()
        {
            // Initialize commands
            m_cursorManager = new CursorActionManager(m_application.RaycastController, m_application.RaycastConfigurator);
            // Both objects are built here rather than in Awake; the ChangeSelectionMode call at
            // the end of Start and the viewport handlers depend on the cursor manager already
            // existing.
            m_shapeDetectionController = new ShapeDetectionController(m_application, m_application.SettingsController);

            // Register commands
            m_application.RegisterHandler(this);
            
            // Initialize on new modes
            m_application.ApplicationModeMachine[XRApplicationMode.LAUNCHER].Entered += OnLauncherEntered;
            // Design and simulation need both entry and exit handlers, while launcher and
            // reporting react only on entry.
            m_application.ApplicationModeMachine[XRApplicationMode.DESIGN].Entered += OnDesignEntered;
            m_application.ApplicationModeMachine[XRApplicationMode.DESIGN].Exited += OnDesignExited;
            m_application.ApplicationModeMachine[XRApplicationMode.SIMULATION].Entered += OnSimulationEntered;
            m_application.ApplicationModeMachine[XRApplicationMode.SIMULATION].Exited += OnSimulationExited;
            m_application.ApplicationModeMachine[XRApplicationMode.REPORTING].Entered += OnReportingEntered;

            // Register to viewport cameras changes
            m_viewportController.ViewportSpawned += OnViewportSpawned;
            m_viewportController.ViewportDestroyed += OnViewportDestroyed;
            // Camera changes set which camera the cursor manager uses and whether it is active.
            m_application.SceneCameraManager.CameraSelector.DisplayedCameraChanged += OnDisplayedCameraChanged;

            // Initialize selection mode
            ChangeSelectionMode(InteractiveTool.SELECTION);
        }

        //------------------------------------------------------------------------------------------
        private void OnDestroy()
        {
            // Every subscription made in Start is removed here, and the shape detection controller
            // is disposed last.
            m_application.UnregisterHandler(this);

            m_application.ApplicationModeMachine[XRApplicationMode.LAUNCHER].Entered -= OnLauncherEntered;
            m_application.ApplicationModeMachine[XRApplicationMode.DESIGN].Entered -= OnDesignEntered;
            m_application.ApplicationModeMachine[XRApplicationMode.DESIGN].Exited -= OnDesignExited;
            m_application.ApplicationModeMachine[XRApplicationMode.SIMULATION].Entered -= OnSimulationEntered;
            m_application.ApplicationModeMachine[XRApplicationMode.SIMULATION].Exited -= OnSimulationExited;
            m_application.ApplicationModeMachine[XRApplicationMode.REPORTING].Entered -= OnReportingEntered;

            m_viewportController.ViewportSpawned -= OnViewportSpawned;
            m_viewportController.ViewportDestroyed -= OnViewportDestroyed;
            m_application.SceneCameraManager.CameraSelector.DisplayedCameraChanged -= OnDisplayedCameraChanged;

            m_shapeDetectionController.Dispose();
        }

        //------------------------------------------------------------------------------------------
        private void OnViewportSpawned(IViewport p_viewport)
        {
            // Each spawned viewport forwards hover, click, release and drag to the same cursor
            // manager.
            p_viewport.PointerHover += m_cursorManager.OnPointerHover;
            p_viewport.PointerClick += m_cursorManager.OnPointerClick;
            p_viewport.PointerRelease += m_cursorManager.OnPointerRelease;
            p_viewport.PointerDrag += m_cursorManager.OnPointerDrag;
        }

        //------------------------------------------------------------------------------------------
        private void OnViewportDestroyed()
        {
            // Destroying a viewport only deactivates the cursor manager; OnDisplayedCameraChanged
            // turns it back on for a desktop camera.
            m_cursorManager.IsActivated = false;
        }

        //------------------------------------------------------------------------------------------
        private void OnDisplayedCameraChanged(CameraData p_cameraData)
        {
            m_cursorManager.Camera = p_cameraData.Camera;
            // Mouse tools act only while the displayed camera has the DESKTOP view type.
            m_cursorManager.IsActivated = (p_cameraData.ViewType == ViewType.DESKTOP);
        }


        //------------------------------------------------------------------------------------------
        private void OnLauncherEntered()
        {
            ChangeSelectionMode(InteractiveTool.SELECTION);
            // Entering the launcher stops every shape detection worker, whereas leaving design
            // only deactivates the controller.
            m_shapeDetectionController.StopAllWorkers();

            m_statisticsToggle.IsOn = false;

            OnNewApplicationModeEntered(XRApplicationMode.LAUNCHER);
        }

        //------------------------------------------------------------------------------------------
        private void OnDesignEntered()
        {
            ChangeSelectionMode(InteractiveTool.SELECTION);
            m_shapeDetectionController.IsActive = true;

            // Design and simulation make the statistics toggle object active; launcher and
            // reporting switch the toggle off but leave the object's active state unchanged.
            m_statisticsToggle.gameObject.SetActive(true);

            // The mask is applied before external tools are notified, so their scripts are already
            // enabled or disabled for design when OnDesignEntered runs.
            OnNewApplicationModeEntered(XRApplicationMode.DESIGN);

            // Call all external tools behaviors OnDesignEntered  
            foreach (var tool in m_externalTools)
            {
                (tool.script as IInteractiveTool)?.OnDesignEntered();
            }
        }

        //------------------------------------------------------------------------------------------
        private void OnDesignExited()
        {
            // Only the shape detection controller is deactivated; the current tool stays as it is.
            m_shapeDetectionController.IsActive = false;

            // Call all external tools behaviors OnDesignExited
            foreach (var tool in m_externalTools)
            {
                (tool.script as IInteractiveTool)?.OnDesignExited();
            }
        }

        //------------------------------------------------------------------------------------------
        private void OnSimulationEntered()
        {

            // Entering simulation keeps the current tool; only leaving it forces selection.
            m_statisticsToggle.gameObject.SetActive(true);

            OnNewApplicationModeEntered(XRApplicationMode.SIMULATION);

            // Call all external tools behaviors OnSimulationEntered
            foreach (var tool in m_externalTools)
            {
                (tool.script as IInteractiveTool)?.OnSimulationEntered();
            }
        }

        //------------------------------------------------------------------------------------------
        private void OnSimulationExited()
        {
            ChangeSelectionMode(InteractiveTool.SELECTION);

            // Call all external tools behaviors OnSimulationExited
            foreach (var tool in m_externalTools)
            {
                (tool.script as IInteractiveTool)?.OnSimulationExited();
            }
        }

        //------------------------------------------------------------------------------------------
        private void OnReportingEntered()
        {
            // Unlike launcher entry, this does not stop the shape detection workers.
            ChangeSelectionMode(InteractiveTool.SELECTION);

            m_statisticsToggle.IsOn = false;

            OnNewApplicationModeEntered(XRApplicationMode.REPORTING);
        }

        //------------------------------------------------------------------------------------------
        private void OnNewApplicationModeEntered(XRApplicationMode p_mode)
        {
            // Enable/disable external tools selectables and scripts based on modes
            foreach (var tool in m_externalTools)
            {
                // This is a bitwise test of the mode mask: a tool whose modes include DESIGN and
                // SIMULATION stays visible on entering DESIGN and is hidden on entering LAUNCHER,
                // where the AND is zero.
                bool modeInMask = (tool.modes & p_mode) != 0;

                if (tool.selectable != null)
                {
                    tool.selectable.gameObject.SetActive(modeInMask);

                    // Disable toggles for non relevant modes
                    if (!modeInMask)
                    {
                        // Hidden toggles are switched off without notification, so their listeners
                        // do not run.
                        if (tool.selectable is XRToggle t)
                            t.SetOnWithoutNotify(false);
                    }
                }

                // The script's enabled state follows the same mask, whether or not a selectable
                // exists.
                if (tool.script != null)
                    tool.script.enabled = modeInMask;
            }
        }

        //------------------------------------------------------------------------------------------
        public bool Validate(MenuItemValidationArgs p_args)
        {
            // Every command is always reported as available.
            return true;
        }

        //------------------------------------------------------------------------------------------
        public void Execute(string p_cmd)
        {
            // Most tool commands toggle, so choosing the active tool returns to SELECTION. For
            // example, measure while MEASURE is active gives SELECTION, and while SELECTION is
            // active gives MEASURE. PICKAXIS and SELECTION always set their own tool.
            switch (p_cmd)
            {
                case DESKTOPMANIPULATOR_CMD:
                    ChangeSelectionMode(m_currentTool != InteractiveTool.MANIPULATION ? InteractiveTool.MANIPULATION : InteractiveTool.SELECTION);
                    break;
                case MEASURE_CMD:
                    ChangeSelectionMode(m_currentTool != InteractiveTool.MEASURE ? InteractiveTool.MEASURE : InteractiveTool.SELECTION);
                    break;
                case PICKAXIS_CMD:
                    ChangeSelectionMode(InteractiveTool.PICKSHAPE);
                    break;
                case SELECTION_CMD:
                    ChangeSelectionMode(InteractiveTool.SELECTION);
                    break;
                case OBJECTSNAPPING_CMD:
                    ChangeSelectionMode(m_currentTool != InteractiveTool.OBJECTSNAPPING ? InteractiveTool.OBJECTSNAPPING : InteractiveTool.SELECTION);
                    break;
                case MOVEPIVOT_CMD:
                    ChangeSelectionMode(m_currentTool != InteractiveTool.MOVEORIGIN ? InteractiveTool.MOVEORIGIN : InteractiveTool.SELECTION);
                    break;
                case COLORPICKER_CMD:
                    ChangeSelectionMode(m_currentTool != InteractiveTool.PICKCOLOR ? InteractiveTool.PICKCOLOR : InteractiveTool.SELECTION);
                    break;
                case INVERTTOOL_CMD:
                    // Inversion only raises ToolAltered; the current tool does not change.
                    ToolAltered?.Invoke(AlterationType.INVERT);
                    break;
            }

            // This is logged for every command, including ones that match no case.
            Debug.Log($"ToolsController::Execute : Command received : {p_cmd}, Current mode : {m_currentTool}");
        }

        //------------------------------------------------------------------------------------------
        public void BackToSelection()
        {
            ChangeSelectionMode(InteractiveTool.SELECTION);
        }

        //------------------------------------------------------------------------------------------
        public void ActiveToolDesktopManipulator()
        {
            // Unlike the manipulator command, this never toggles back to selection.
            ChangeSelectionMode(InteractiveTool.MANIPULATION);
        }

        //------------------------------------------------------------------------------------------
        private void ChangeSelectionMode(InteractiveTool p_newType)
        {
            // All raycaster engines are enabled on every switch, whatever the previous
            // configuration was.
            m_application.RaycastConfigurator.EnableEngine(RaycastConfigurator.RaycasterType.ALL);
            CurrentTool = p_newType;

            // The event is raised even when the new tool equals the current one.
            ToolChanged?.Invoke(p_newType);
        }

        //------------------------------------------------------------------------------------------
        public MouseInteractions GetMouseInteractions(InteractiveTool p_type)
        {
            // Throws KeyNotFoundException for any InteractiveTool missing from the table built in
            // Awake.
            return m_interactionsByTool[p_type];
        }
    }
}
