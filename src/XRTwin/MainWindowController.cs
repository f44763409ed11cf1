/*
 * Reconfigures editor panels, scene view components and viewport toggle widgets whenever the
 * application mode state machine enters or exits LAUNCHER, DESIGN, SIMULATION or REPORTING. Start
 * builds the panel manager, the scene view manager and the two widget behaviours from the
 * serialized references, while OnEnable and OnDisable attach and detach the mode, viewport and
 * feature-registry handlers. Each Entered handler records the mode, clears the exit flag, then
 * calls some of the three refresh methods. Each Exited handler sets the flag, so a refresh made
 * before the next entry returns early or hides widgets. The refresh methods share m_currentMode,
 * m_isExitingState and m_viewport, and a feature registry update rebuilds the menu.
 */
using Battlehub.RTCommon;
using GARTATRO.RuntimeEditor;
using LS.XRTwin.HierarchyData.Managers.Scene;
using XRTwin.AppLogic;
using XRTwin.AppLogic.Scene.Cameras;
using System;
using UnityEngine;

namespace XRTwin
{
    /// <summary>
    /// Switches panels, scene view components and viewport widgets as the application mode changes.
    /// </summary>
    public class MainWindowController : MonoBehaviour
    {
        #region ATTRIBUTES

        /// <summary>
        /// Supplies the mode state machine, the feature registry, the camera and navigation objects
        /// for the POV behaviour, and the data model read for the current player.
        /// </summary>
        [SerializeField]
        private XRApplication m_application;

        /// <summary>
        /// Its manager is handed to the panel manager, and the whole reference is handed to the
        /// scene view manager in Start.
        /// </summary>
        [SerializeField]
        private WindowReference m_windowData;

        [SerializeField]
        private WindowLibrary m_windowLibrary;

        /// <summary>
        /// PlayerIsHuman decides which panels stay open in simulation; the controller is also
        /// passed to the POV behaviour.
        /// </summary>
        [SerializeField]
        private PlayerController m_playerController;

        /// <summary>
        /// Raises the spawn and destroy events that set and clear m_viewport.
        /// </summary>
        [SerializeField]
        private ViewportController m_viewportController;

        [SerializeField]
        private MenuCreator m_menuCreator;


        private XRPanelManager m_panelManager;
        private GARTATRO.RuntimeEditor.SceneViewManager m_sceneViewManager;
        /// <summary>
        /// Null until a viewport spawns and again after it is destroyed; RefreshWidgets does
        /// nothing while it is null.
        /// </summary>
        private IViewport m_viewport;
        /// <summary>
        /// Written only by the Entered handlers, so until the first entry it holds the enum's
        /// default value.
        /// </summary>
        private XRApplicationMode m_currentMode;
        /// <summary>
        /// True from a mode's Exited event until the next Entered event; RefreshPanels and
        /// RefreshSceneViewComponents return early while it is set.
        /// </summary>
        private bool m_isExitingState;

        /// <summary>
        /// Attached to the POV widget's toggle events while that widget is shown; its
        /// ApplicationMode is set on every non-exit widget refresh.
        /// </summary>
        private POVModeBehaviour m_togglePOVBehaviour;
        private RuntimeToolBehaviour m_toggleTransformBehaviour;
        private IRTE m_editor;
        #endregion

        #region METHODS

        private void Start()
        {
            // The editor is resolved from the IOC container and used only to build the transform
            // tool behaviour.
            m_editor = IOC.Resolve<IRTE>();
            m_panelManager = new XRPanelManager(m_windowData.manager, m_windowLibrary.Windows);
            m_sceneViewManager = new GARTATRO.RuntimeEditor.SceneViewManager(m_windowData);
            m_toggleTransformBehaviour = new RuntimeToolBehaviour(m_editor);
            // The POV behaviour gets the scene camera manager, the navigation controller and the
            // player controller, which it uses to switch the point of view.
            m_togglePOVBehaviour = new POVModeBehaviour(m_application.SceneCameraManager, m_application.NavigationController, m_playerController);
        }

        private void OnEnable()
        {
            // Each mode state exposes its own Entered and Exited events, so eight handlers are
            // attached, two for each of the four modes.
            m_application.ApplicationModeMachine[XRApplicationMode.LAUNCHER].Entered += OnLauncherEntered;
            m_application.ApplicationModeMachine[XRApplicationMode.LAUNCHER].Exited += OnLauncherExited;
            m_application.ApplicationModeMachine[XRApplicationMode.DESIGN].Entered += OnDesignEntered;
            m_application.ApplicationModeMachine[XRApplicationMode.DESIGN].Exited += OnDesignExited;
            m_application.ApplicationModeMachine[XRApplicationMode.SIMULATION].Entered += OnSimulationEntered;
            m_application.ApplicationModeMachine[XRApplicationMode.SIMULATION].Exited += OnSimulationExited;
            m_application.ApplicationModeMachine[XRApplicationMode.REPORTING].Entered += OnReportingEntered;
            m_application.ApplicationModeMachine[XRApplicationMode.REPORTING].Exited += OnReportingExited;

            m_viewportController.ViewportSpawned += OnViewportSpawned;
            m_viewportController.ViewportDestroyed += OnViewportDestroyed;
            // The menu is built again on every enable.
            m_menuCreator.InitMenu(m_application);
            // Subscribed after InitMenu, so only registry changes made after the menu is first
            // built cause a rebuild.
            m_application.FeatureRegistry.OnUpdated += OnFeaturesUpdated;
        }

        private void OnDisable()
        {
            // Mirrors OnEnable, so a disabled controller no longer reacts to mode, viewport or
            // feature changes.
            m_application.ApplicationModeMachine[XRApplicationMode.LAUNCHER].Entered -= OnLauncherEntered;
            m_application.ApplicationModeMachine[XRApplicationMode.LAUNCHER].Exited -= OnLauncherExited;
            m_application.ApplicationModeMachine[XRApplicationMode.DESIGN].Entered -= OnDesignEntered;
            m_application.ApplicationModeMachine[XRApplicationMode.DESIGN].Exited -= OnDesignExited;
            m_application.ApplicationModeMachine[XRApplicationMode.SIMULATION].Entered -= OnSimulationEntered;
            m_application.ApplicationModeMachine[XRApplicationMode.SIMULATION].Exited -= OnSimulationExited;
            m_application.ApplicationModeMachine[XRApplicationMode.REPORTING].Entered -= OnReportingEntered;
            m_application.ApplicationModeMachine[XRApplicationMode.REPORTING].Exited -= OnReportingExited;

            m_viewportController.ViewportSpawned -= OnViewportSpawned;
            m_viewportController.ViewportDestroyed -= OnViewportDestroyed;
            m_application.FeatureRegistry.OnUpdated -= OnFeaturesUpdated;
        }

        private void OnViewportSpawned(IViewport p_viewport)
        {
            // A new viewport gets widgets for the current mode right away.
            m_viewport = p_viewport;
            RefreshWidgets();
        }

        /// <summary>
        /// Only the reference is dropped; the widgets are neither hidden nor detached from their
        /// behaviours here.
        /// </summary>
        private void OnViewportDestroyed()
        {
            m_viewport = null;
        }

        /// <summary>
        /// Entering the launcher clears the scene view components only; panels and widgets keep
        /// whatever state the previous mode's exit left them in.
        /// </summary>
        private void OnLauncherEntered()
        {
            m_isExitingState = false;
            m_currentMode = XRApplicationMode.LAUNCHER;
            RefreshSceneViewComponents();
        }

        private void OnLauncherExited()
        {
            // Marks the exit so refreshes triggered before the next mode is entered skip or hide.
            m_isExitingState = true;
        }

        /// <summary>
        /// Design refreshes panels, scene view components and widgets in that order, all with the
        /// exit flag already cleared.
        /// </summary>
        private void OnDesignEntered()
        {
            m_isExitingState = false;
            m_currentMode = XRApplicationMode.DESIGN;
            RefreshPanels();
            RefreshSceneViewComponents();
            RefreshWidgets();
        }

        private void OnDesignExited()
        {
            m_isExitingState = true;
            // While exiting, RefreshWidgets hides both widgets and detaches their toggle handlers.
            RefreshWidgets();
        }

        private void OnSimulationEntered()
        {
            m_isExitingState = false;
            m_currentMode = XRApplicationMode.SIMULATION;
            RefreshPanels();
            RefreshSceneViewComponents();
            RefreshWidgets();
        }

        private void OnSimulationExited()
        {
            m_isExitingState = true;
            RefreshWidgets();
        }

        /// <summary>
        /// Reporting skips RefreshSceneViewComponents, so it relies on RefreshPanels for its scene
        /// view handling.
        /// </summary>
        private void OnReportingEntered()
        {
            m_isExitingState = false;
            m_currentMode = XRApplicationMode.REPORTING;
            RefreshPanels();
            RefreshWidgets();
        }

        private void OnReportingExited()
        {
            m_isExitingState = true;
            RefreshWidgets();
        }

        private void RefreshSceneViewComponents()
        {
            // Refreshes are skipped between a mode's exit and the next mode's entry.
            if (m_isExitingState)
            {
                return;
            }

            // Reporting is not handled here; RefreshPanels disables the scene view components for
            // it.
            switch (m_currentMode)
            {
                case XRApplicationMode.LAUNCHER:
                    m_sceneViewManager.ClearSceneComponents();
                    break;
                case XRApplicationMode.SIMULATION:
                    m_sceneViewManager.DisableComponents();
                    break;
                case XRApplicationMode.DESIGN:
                    m_sceneViewManager.EnableComponents();
                    break;
            }
        }

        /// <summary>
        /// Applies panel layout and locking for the current mode; LAUNCHER has no case, so the
        /// panels are left as they were.
        /// </summary>
        private void RefreshPanels()
        {
            if (m_isExitingState)
            {
                return;
            }

            switch (m_currentMode)
            {
                case XRApplicationMode.SIMULATION:
                    // SIMULATION is written directly here, whereas the other cases assign
                    // m_currentMode, which holds the same value inside its case.
                    m_panelManager.DefaultContext = XRApplicationMode.SIMULATION;
                    m_panelManager.LockPanels();
                    // A human player keeps only the simulation inspector; any other player gets no
                    // panels.
                    if (m_playerController.PlayerIsHuman)
                    {
                        m_panelManager.CloseHierarchy();
                        m_panelManager.OpenInspector(XRApplicationMode.SIMULATION);
                    }
                    else
                    {
                        m_panelManager.ClosePanels();
                    }
                    break;
                case XRApplicationMode.DESIGN:
                    // Design is the only mode that unlocks the panels and opens all of them for
                    // its context.
                    m_panelManager.DefaultContext = m_currentMode;
                    m_panelManager.UnlockPanels();
                    m_panelManager.OpenPanels(m_currentMode);
                    break;
                case XRApplicationMode.REPORTING:
                    m_panelManager.DefaultContext = m_currentMode;
                    m_panelManager.LockPanels();
                    // Reporting disables the scene view components from here, which covers the
                    // mode RefreshSceneViewComponents has no case for.
                    m_sceneViewManager.DisableComponents();
                    break;
            }
        }

        /// <summary>
        /// Does nothing if no viewport has spawned yet; a viewport spawned later is refreshed on
        /// spawn.
        /// </summary>
        private void RefreshWidgets()
        {
            if (m_viewport == null)
            {
                return;
            }

            if (m_isExitingState)
            {
                // Both widgets are hidden whichever mode is being left, because the exit handlers
                // call this without knowing which widgets the next mode will show.
                EnableWidget(m_viewport.TransformWidget, m_toggleTransformBehaviour, false);
                EnableWidget(m_viewport.POVWidget, m_togglePOVBehaviour, false);
                return;
            }

            // The POV behaviour must know the mode before its widget is initialised below.
            m_togglePOVBehaviour.ApplicationMode = m_currentMode;
            // LAUNCHER has no case, so on entering it the widgets stay as the previous mode's exit
            // left them, which is hidden after design, simulation or reporting.
            switch (m_currentMode)
            {
                case XRApplicationMode.DESIGN:
                    // In design only the transform widget is shown and set to Move; the POV widget
                    // is left untouched.
                    EnableWidget(m_viewport.TransformWidget, m_toggleTransformBehaviour, true);
                    InitWidget(m_viewport.TransformWidget, m_toggleTransformBehaviour, RuntimeTool.Move);
                    break;
                case XRApplicationMode.SIMULATION:
                    {
                        // Reads the rule of the current player from the data model; every link in
                        // this chain must be set before simulation is entered.
                        var player = m_application.DataModel.Managers.Players.CurrentPlayer.PlayerInfo.playerRule;
                        // Only VR display devices get the POV widget in simulation; other devices
                        // keep the current widget state.
                        if (player.DisplayDevice == PlayerDevice.DisplayDevice.VR)
                        {
                            EnableWidget(m_viewport.POVWidget, m_togglePOVBehaviour, true);
                            InitWidget(m_viewport.POVWidget, m_togglePOVBehaviour, POVMode.FirstPerson);
                        }
                        break;
                    }
                case XRApplicationMode.REPORTING:
                    EnableWidget(m_viewport.POVWidget, m_togglePOVBehaviour, true);
                    // Reporting always shows the POV widget and starts it in third person, while
                    // simulation starts it in first person.
                    InitWidget(m_viewport.POVWidget, m_togglePOVBehaviour, POVMode.ThirdPerson);
                    break;
            }
        }

        /// <summary>
        /// Showing a widget attaches its behaviour to toggle changes; hiding it detaches them.
        /// Showing it twice attaches the handler twice.
        /// </summary>
        private void EnableWidget<T>(GARTATRO.RuntimeEditor.WidgetToggle p_widget, GARTATRO.RuntimeEditor.WidgetBehaviour<T> p_behaviour, bool p_enabled) where T : Enum
        {
            // The widget's game object is switched on or off together with the handler change, so
            // a hidden widget never forwards toggle changes.
            p_widget.gameObject.SetActive(p_enabled);
            if (p_enabled)
            {
                p_widget.ToggleItemChanged += p_behaviour.OnToggleChanged;
            }
            else
            {
                p_widget.ToggleItemChanged -= p_behaviour.OnToggleChanged;
            }
        }
        /// <summary>
        /// The behaviour is notified directly; when the toggle was already on the target item it is
        /// notified a second time, as SetCurrentToggle may raise no change.
        /// </summary>
        private void InitWidget<T>(GARTATRO.RuntimeEditor.WidgetToggle p_widget, GARTATRO.RuntimeEditor.WidgetBehaviour<T> p_behaviour, T p_inialValue) where T : Enum
        {
            // The behaviour maps the enum value to the toggle index, for example Move or
            // FirstPerson to the position of that item in the widget.
            int index = p_behaviour.FromEnumToInt(p_inialValue);
            // The item shown before the change is captured, so it can later be compared with the
            // target item to tell whether the toggle actually moved.
            ToggleItem initialValue = p_widget.GetCurrentToggleItem();
            p_widget.SetCurrentToggle(index);
            p_behaviour.OnToggleChanged(index);
            if (initialValue == p_widget.GetToggleItem(index))
            {
                p_behaviour.OnToggleChanged(index);
            }
        }

        /// <summary>
        /// The registry argument is ignored; the menu is rebuilt from the application as a whole.
        /// </summary>
        private void OnFeaturesUpdated(FeatureRegistry p_registry)
        {
            m_menuCreator.RecreateMenu(m_application);
        }
        #endregion
    }
}
