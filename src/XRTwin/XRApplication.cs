/*
 * Serves as the application's central asset. When enabled it builds the undo service, the entity
 * and network data models, the camera manager and the feature registry. Init then wires in the
 * scene controllers, navigation, the application and network state machines, raycasting and the VR
 * controller. Each reset recreates and registers command handlers for undo, robots, key points,
 * trackers and nodes, plus the data model. InternalEnable must run before Init, because Init uses
 * the mode machine, DataModel and camera manager it creates.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.IO;

using UnityEngine;
using UnityEngine.InputSystem.UI;
using UnityEngine.SceneManagement;

using GARTATRO.RuntimeEditor;
using Battlehub.RTCommon;


using Interact.Simulation;
using RalmeTor.Core;

using XRTwin.AppLogic;
using XRTwin.AppLogic.Scene;
using XRTwin.AppLogic.Scene.Cameras;
using XRTwin.Data;
using XRTwin.Network;
using XRTwin.Physics;
using XRTwin.Physics.UI;
using XRTwin.Settings;
using XRTwin.UI;
using LicenseManager;
using LS.XRTwin.RuntimeEditorExtension.Modules;

namespace XRTwin
{
    [CreateAssetMenu(fileName = "XRApplication", menuName = "XRTwin/XRTwin Application", order = 1)]
    public class XRApplication : DesktopApplication
    {
        [SerializeField] LicenseProvider m_licenseProvider;

        [SerializeField] HierarchyRuleSet m_hierarchyRuleSet;
        [SerializeField] XRModelConfiguration m_modelConfiguration;
        [SerializeField] LayerLayout m_layerLayout;

        [SerializeField] IconLibrary m_library;
        [SerializeField] EnvironmentLibrary m_environmentLibrary;
        [SerializeField] ColorTheme m_colorTheme;

        [SerializeField] UIPalette m_networkPalette;

        [SerializeField] XRTwinProjectManager m_project;

        [SerializeField] bool m_isUndoActivated;
        /// <summary>
        /// Passed with m_isUndoActivated to the XRUndoService constructor in InternalEnable.
        /// </summary>
        [SerializeField] int m_undoLimitSize;

        /// <summary>
        /// Initialised in Init and subscribed there to active-camera changes; OnDestroy removes the
        /// subscription.
        /// </summary>
        [SerializeField] VRController m_vrController;
        public LicenseManager.LicenseValidator License => m_licenseProvider.Validator;
        public XREntityModel DataModel { get; private set; }
        public IReadOnlyNetworkDataModel NetworkDataModel => m_networkDataModel;
        public IconLibrary IconLibrary => m_library;
        public EnvironmentLibrary EnvironmentLibrary => m_environmentLibrary;
        public ColorTheme ColorTheme => m_colorTheme;
        public HashSet<ICommandHandler> CommandHandlers => m_commands;
        [Obsolete("CurrentMode should no longer be used. Prefer using State.Entered/Exited and Transition.Processed methods")]
        public XRApplicationMode CurrentMode => m_applicationModeMachine.CurrentState.Mode;
        public NetworkMode CurrentNetworkMode => m_networkModeMachine.CurrentState.Mode;
        public ApplicationStateMachine ApplicationModeMachine => m_applicationModeMachine;
        public NetworkStateMachine NetworkModeMachine => m_networkModeMachine;
        public XRUndoService XRUndoService => m_xrUndoService;
        public RaycastConfigurator RaycastConfigurator => m_raycastConfigurator;
        public DesktopNavigation NavigationController => m_desktopNavigation;
        public SettingsController SettingsController { get; private set; }
        public CursorSkinController CursorSkinController => m_cursorSkinController;
        public SceneCameraManager SceneCameraManager => m_sceneCameraManager;
        public FeatureRegistry FeatureRegistry => m_featureRegistry;

        // Application Mode
        ApplicationStateMachine m_applicationModeMachine;

        NetworkStateMachine m_networkModeMachine;

        // Network
        NetworkDataModel m_networkDataModel;

        //Physic
        XdeScene m_xdeScene;
        RobotController m_robotController;
        KeyPointController m_keyPointController;
        TrackerController m_trackerController;
        NodeController m_nodeController;

        // Command Handler
        XRTwin.Data.XRUndoService m_xrUndoService;
        UndoCmdHandler m_undoCmdHandler;

        EntityMapping m_entityMapping;

        CursorSkinController m_cursorSkinController;
        SceneCameraManager m_sceneCameraManager;

        RaycastConfigurator m_raycastConfigurator;
        DesktopNavigation m_desktopNavigation;

        FeatureRegistry m_featureRegistry;
        public void Init(ControllerCache p_controllerCache, NetworkControllerCache p_networkControllerCache)
        {
            m_desktopNavigation = p_controllerCache.desktopNavigation;
            // The navigation reads the selection through this delegate, so each call maps the
            // entities selected at that moment to their scene transforms.
            m_desktopNavigation.GetSelectedTransform = () =>
            {
                return DataModel.Selection.Entities.Select(p_entity => p_entity.ScenePart.transform).ToArray();
            };
            RegisterHandler(m_desktopNavigation);
            // the application's own command handlers: undo/redo, node, robots, key points, trackers and the data model's
            Reset();

            // Needs m_applicationModeMachine and m_sceneCameraManager from InternalEnable; the
            // controllers come from the scene cache passed in.
            ApplicationModeMachine.Initialize(this,
                                              p_controllerCache.playerController,
                                              p_controllerCache.simulationController,
                                              p_controllerCache.scenarioController,
                                              p_controllerCache.sceneController,
                                              p_controllerCache.replayController,
                                              p_controllerCache.resourceController,
                                              p_controllerCache.checkerManager,
                                              m_project,
                                              p_controllerCache.toolsController,
                                              m_sceneCameraManager);

            SettingsController = p_controllerCache.settingsController;

            // Network Mode Machine
            m_networkModeMachine = new NetworkStateMachine(p_networkControllerCache.connectionController,
                                                           p_networkControllerCache.lobbyController,
                                                           p_controllerCache.networkEntitySynchronizer);

            // The raycast configurator exists from here on, and InitOctopclEngine depends on it,
            // so that method must be called after Init.
            m_raycastConfigurator = new RaycastConfigurator(m_raycastController);

            m_cursorSkinController = p_controllerCache.cursorSkinController;

            // FindObjectOfType returns the first active InputSystemUIInputModule in the loaded
            // scenes, or null if there is none.
            m_vrController.Init(FindObjectOfType<InputSystemUIInputModule>());
            // OnDestroy reads SceneCameraManager again to unsubscribe, so the manager must still
            // exist at that point.
            SceneCameraManager.CameraSelector.ActivatedCameraChanged += m_vrController.OnActiveCameraChanged;
        }

        public void InitOctopclEngine()
        {
            // Requires Init to have created m_raycastConfigurator and the physics manager
            // singleton to provide its raycast scene.
            m_raycastConfigurator.CreateOctopclEngine(InteractPhysicsManager.Instance.RaycastScene);
        }

        public void RegisterNetworkController(INetworkController p_controller)
        {
            // Each network controller that registers receives the same network data model built in
            // InternalEnable.
            p_controller.NetworkDataModel = m_networkDataModel;
        }
        public async Task SwitchMode(XRApplicationMode p_mode)
        {
            // Mode switches are ignored while the physics simulation is active. With no scene set,
            // the switch goes ahead.
            if (m_xdeScene != null && m_xdeScene.SimulationState == RalmeTor.Core.SIMULATION_STATE.ACTIVE)
                return;

            try
            {
                // Exceptions from the state machine are logged here rather than propagated, so
                // callers awaiting this method do not see them.
                await m_applicationModeMachine.SwitchMode(p_mode);
            }
            catch (Exception e)
            {
                Debug.LogError(e);
            }
        }

        public string GetAppDataPath()
        {
            // Builds an XRTwin folder under the user's local application data, creating it on
            // first use and returning the same path afterwards.
            string folderPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "XRTwin");

            if (!Directory.Exists(folderPath))
            {
                Directory.CreateDirectory(folderPath);
            }
            return folderPath;
        }

        public async Task SwitchNetworkMode(NetworkMode p_mode)
        {
            try
            {
                m_networkModeMachine.TargetMode = p_mode;
                // The evaluation call is not awaited, so this method returns before the network
                // transition finishes. Only exceptions thrown before that call returns reach the
                // catch.
                m_networkModeMachine.NetworkEvaluateAsync();
            }
            catch (System.Exception e)
            {
                Debug.LogError(e.Message);
            }

            await Task.CompletedTask;
        }

        public async Task CloseApplication()
        {
            // A locked application does not quit.
            if (IsLocked)
                return;

            Application.Quit();
        }

        public bool ValidateCommand(string p_cmd)
        {
            // The args are built with false and passed to OnValidateCommand, and whatever IsValid
            // holds afterwards is the result.
            var args = new MenuItemValidationArgs(
                p_cmd,
                false
                );

            OnValidateCommand(args);

            return args.IsValid;
        }

        public override bool CanCreateMenu(string p_menu)
        {
            switch (p_menu)
            {
                case "Webservice":
                    // The Webservice menu is created only when the license enables the IOT
                    // feature; every other menu is allowed.
                    return m_featureRegistry.IsFeatureAvailable(FeatureRegistry.Feature.IOT);
                default:
                    return true;
            }
        }

        protected override void InternalEnable()
        {
            IsDebugModeEnabled = false;

            // Application Mode
            m_applicationModeMachine = new ApplicationStateMachine();

            // Undo commands
            m_xrUndoService = new XRUndoService(m_undoLimitSize, GetMenuItemInfo, SetMenuItemInfo, m_isUndoActivated, m_applicationModeMachine);
            // The undo service is registered in the IOC container so other code can resolve it,
            // and OnDestroy unregisters this same instance.
            IOC.Register<XRUndoService>(m_xrUndoService);

            // The project manager shares the same undo service instance.
            m_project.XrUndoService = m_xrUndoService;

            // Data
            m_networkDataModel = new NetworkDataModel(m_networkPalette.Colors);
            // The data model is created after the undo service and is linked into the undo
            // service's entity mapping a few lines below, so that mapping has no model until then.
            DataModel = new XREntityModel(m_hierarchyRuleSet, m_modelConfiguration, m_layerLayout, this);
            // The camera manager gets the current player through a delegate, so it follows
            // whichever player the data model holds when it is asked.
            m_sceneCameraManager = new SceneCameraManager(() => DataModel.Managers.Players.CurrentPlayer);
            // Unsubscribed in OnDestroy.
            m_project.CurrentProjectChanged += OnCurrentProjectChanged;
            DataModel.Managers.Environments.SetEnvironments(EnvironmentLibrary.Environments);
            m_xrUndoService.EntityMapping.EntityModel = DataModel;

            //License
            m_licenseProvider.Init();
            // The feature registry is built only after the license provider is initialised, and
            // CanCreateMenu queries it. OnDisable resets the provider.
            m_featureRegistry = new FeatureRegistry(m_licenseProvider);
        }

        private void OnDisable()
        {
            m_licenseProvider.Reset();
        }


        protected override void InternalReset()
        {
            // The previous node controller is disposed before a new one replaces it; on the first
            // reset it is null and is skipped.
            m_nodeController?.Dispose();
            // Every reset builds fresh handler instances and registers them, followed by the undo
            // handler and the data model itself.
            m_undoCmdHandler = new UndoCmdHandler(this);
            m_robotController = new RobotController(this);
            m_keyPointController = new KeyPointController(this);
            m_trackerController = new TrackerController(this);
            m_nodeController = new NodeController(this);

            RegisterHandler(m_robotController);
            RegisterHandler(m_keyPointController);
            RegisterHandler(m_trackerController);
            RegisterHandler(m_nodeController);

            RegisterHandler(m_undoCmdHandler);
            RegisterHandler(DataModel);

        }

        private void OnDestroy()
        {
            // Removes the undo service from the IOC container, then the handlers that were
            // registered on reset.
            IOC.Unregister<XRUndoService>(m_xrUndoService);


            UnregisterHandler(m_robotController);
            UnregisterHandler(m_keyPointController);
            UnregisterHandler(m_trackerController);
            UnregisterHandler(m_nodeController);
            UnregisterHandler(DataModel);
            UnregisterHandler(m_undoCmdHandler);
            UnregisterHandler(DataModel);

            m_project.CurrentProjectChanged -= OnCurrentProjectChanged;

            SceneCameraManager.CameraSelector.ActivatedCameraChanged -= m_vrController.OnActiveCameraChanged;
        }

        private void OnCurrentProjectChanged(XRTwinProject p_newProject)
        {
            // A null project leaves the current asset path unchanged.
            if (p_newProject == null)
                return;

            // Hierarchy & Managers
            DataModel.Managers.SetAssetPath(p_newProject.AssetsPath);
        }

        protected override void OnWindowCreated(Transform p_window)
        {
        }

        protected override void OnWindowDestroyed(Transform p_window)
        {
            base.OnWindowDestroyed(p_window);
        }

        protected override void OnDialogCreated(Dialog p_dialog)
        {
            base.OnDialogCreated(p_dialog);
        }

        protected override void OnDialogDestroyed(Dialog p_dialog)
        {
            base.OnDialogDestroyed(p_dialog);
        }

        protected override void OnAfterLayout(IWindowManager p_manager)
        {
            base.OnAfterLayout(p_manager);
            // After the base layout runs, UI appearance is applied to the main window's transform.
            ApplyUiAppearance(m_window.transform);
        }
    }
}
