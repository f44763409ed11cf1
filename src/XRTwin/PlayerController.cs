/*
 * Builds, swaps and tears down the local user's avatar GameObject and keeps it in step with the
 * application's design, simulation and reporting modes. The players manager asks for a scene part
 * through CreateScenePart, which leads to RecreatePlayerScenePart and then InstantiatePlayer. In
 * solo mode that path returns a configured object at once. In networked mode it returns null and
 * the object arrives later through InstantiatePlayerServerRpc, PlayerCreatedClientRpc and
 * OwnedPlayerSpawned. ConfigurePlayerScenePart sets the shared human manager and calibration
 * fields, which the ergonomics methods then rely on, and every created player camera is added to
 * the scene camera inventory and removed again on teardown.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Battlehub.RTCommon;
using Interact;
using Interact.Immersion;
using Interact.Immersion.Avatar;
using Interact.Immersion.Navigation;
using Interact.Immersion.VRMenu;
using Interact.XdeExtension;
using Interact.Ergonomics;
using GARTATRO.RuntimeEditor;
using Network;
using Unity.Netcode;
using UnityEngine;
using XRTwin.AppLogic;
using XRTwin.AppLogic.Scene.Cameras;
using XRTwin.Data;
using XRTwin.Network;
using XRTwin.Settings;
using XRTwin.UI;
using Zenject;
using RalmeTor.Assembly;
using RalmeTor.Core;
using RalmeTor.Core.Collision;
using RalmeTor.Core.Component;
using RalmeTor.Core.Device;
using RalmeTor.Ergo;
using RalmeTor.Hand;
using RalmeTor.Hand.Device;
using RalmeTor.Human;
using RalmeTor.Studio;
using XdeNetwork;
using xde_types.human;
using UnityEngine.InputSystem;
using PlayerInfo = XRTwin.Data.UserBehaviour.PlayerInfo;
using MenuController = Interact.Immersion.VRMenu.MenuController;

namespace XRTwin
{
    /// <summary>
    /// Handles the "player" menu command and is registered with IOC in OnEnable. Most public
    /// methods read m_manager.CurrentPlayer, so they expect OnEnable to have run and a current
    /// player entity to exist.
    /// </summary>
    public class PlayerController : NetworkBehaviour, ICommandHandler
    {
        /// <summary>
        /// Used both as the handled command name and as the id of the dialog window that Execute
        /// opens.
        /// </summary>
        private const string PLAYER_CMD = "player";
        
        /// <summary>
        /// Child paths relative to the player root. ActivateUserAnimation shows one of these two
        /// children and hides the other.
        /// </summary>
        private const string VR_ARMATURE_PATH = "Avatar/Armature";
        private const string VR_DUMMY_PATH = "Avatar/Armature_DUMMY";
        
        /// <summary>
        /// Child toggled by ShowPreparationUserParts, but only when no player entity uses a desktop
        /// display.
        /// </summary>
        private const string VR_COLLIDERS_PATH = "Colliders";


        [Header("XR Twin settings")]
        [SerializeField] private XRApplication m_application;
        [SerializeField] private SettingsController m_settingsController;
        [SerializeField] private CommsController m_commsController;
        /// <summary>
        /// Templates are matched on all three fields of their PlayerRule: display, manipulation and
        /// body tracker.
        /// </summary>
        [SerializeField] private PlayerLibrary m_library;
        [SerializeField] private MainWindow m_windowManager;
        /// <summary>
        /// Parent of every instantiated player. Networked players are parented to it again after
        /// spawning and on each client.
        /// </summary>
        [SerializeField] private GameObject m_userRoot;
        /// <summary>
        /// Receives the new player's DesktopCameraManipulator in ConfigurePlayerScenePart, or null
        /// if the player has none.
        /// </summary>
        [SerializeField] private DesktopCameraManipulatorTool m_manipulatorTool;
        
        [Header("XDE / Studio settings")]
        [SerializeField] private XdeScene m_xdeScene;
        [Header("XDE / Studio settings")]
        [SerializeField] private SceneLoader m_sceneLoader;
        
        [Header("Physics settings")]
        [SerializeField] private XdeCollisionGroup m_collisionGroup;
        [SerializeField] private XdeContactMaterial m_xdeContactMaterial;
        [SerializeField] private XdeIdentity m_xdeIdentity;
        [SerializeField] private XdeRPCApi m_rpcApi;
        [SerializeField] private XdePeersMonitor m_xdePeersMonitor;
        
        /// <summary>
        /// Its description id filters UpdateBodyMorphologyAsync when a non-empty client id is
        /// passed.
        /// </summary>
        [Inject] private ClientConfig m_xdeClientConfig;
        [Inject] private DiContainer m_container;

        /// <summary>
        /// Players manager taken from the data model in OnEnable. Its CurrentPlayer is the local
        /// user that most methods act on.
        /// </summary>
        private PlayerEntityManager m_manager;

        /// <summary>
        /// Child paths switched on for simulation and off otherwise by ShowSimulationUserParts. A
        /// path that is not found is skipped.
        /// </summary>
        private string[] m_simulationNodeNames;
        /// <summary>
        /// Names of direct armature children found on the "AvatarHead" layer. They are filled only
        /// for ManikinManager players and cleared for all others, so the list always reflects the
        /// last player instantiated.
        /// </summary>
        private List<string> m_ergoLayerNodes;

        /// <summary>
        /// True only between entering design mode with a current player and leaving design mode.
        /// Validate returns it.
        /// </summary>
        private bool m_enableCommands;
        /// <summary>
        /// Clamp bounds for UpdateUserAsync, set in OnEnable: height from 1.2 to 2.2 and mass from
        /// 40 to 150.
        /// </summary>
        private float m_minHeight;
        private float m_maxHeight;
        private float m_minMass;
        private float m_maxMass;

        /// <summary>
        /// Taken from the most recently configured player. When it is non-null the player counts as
        /// human, and every ergonomics method checks this first.
        /// </summary>
        private XdeHumanManager m_xdeHumanManager;
        /// <summary>
        /// Assigned only when the configured player is human. It is used for calibration
        /// afterwards.
        /// </summary>
        private XRErgoCalibration m_ergoCalibration;

        private UserPostureService m_postureService;

        /// <summary>
        /// Raised just before the spawn request is sent to the server in networked mode.
        /// </summary>
        public event Action RequestPlayerOwnerSpawn;
        
        /// <summary>
        /// Raised on the owning client once its spawned player is configured and its camera is
        /// registered.
        /// </summary>
        public event Action PlayerOwnerSpawned;
        /// <summary>
        /// Raised after calibration succeeds, after it fails with a missing tracker, and after
        /// DetachUser.
        /// </summary>
        public event Action PlayerCalibrationChanged;

        #region PROPERTIES

        public XdeScene XdeScene
        {
            get
            {
                return m_xdeScene;
            }
        }

        /// <summary>
        /// Number of registered player modes
        /// </summary>
        public int PlayerCount
        {
            get
            {
                // Counts library templates, not spawned players.
                return m_library.PlayerTemplates.Count();
            }
        }
        
        public IEnumerable<PlayerLibrary.PlayerTemplate> PlayerTemplates
        {
            get
            {
                return m_library.PlayerTemplates;
            }
        }

        public bool IsAnyPlayerDesktop
        {
            get
            {
                // Checks every player entity, not only the current one. ShowPreparationUserParts
                // uses it to choose which colliders to toggle.
                return m_manager.Entities.Any(p_data => p_data.PlayerInfo.playerRule.DisplayDevice == PlayerDevice.DisplayDevice.DESKTOP);
            }
        }

        public bool IsPlayerLeapExists
        {
            get
            {
                // True if any entity's rule uses LEAP manipulation.
                return m_manager.Entities.Any(p_data => p_data.PlayerInfo.playerRule.ManipulationDevice == PlayerDevice.ManipulationDevice.LEAP);
            }
        }

        /// <summary>
        /// Returns an array of commands handled by this handler
        /// </summary>
        public string[] Commands => new string[] { PLAYER_CMD };

        /// <summary>
        /// Returns current player camera if its valid or null if invalid
        /// </summary>
        public Camera PlayerCamera
        {
            get
            {
                // The camera is picked by GetPlayerCamera: a camera tagged MainCamera if one
                // exists, otherwise the first camera found.
                PlayerEntity l_player = m_manager.CurrentPlayer;
                if (l_player != null)
                {
                    return GetPlayerCamera(l_player.ScenePart);
                }

                return null;
            }
        }

        public PlayerDevice.DisplayDevice PlayerDisplayDevice
        {
            get
            {
                // Precondition: a current player exists, since this reads it without a null check.
                return m_manager.CurrentPlayer.PlayerInfo.playerRule.DisplayDevice;
            }
        }

        public GameObject PlayerScenePart
        {
            get
            {
                // Returns null when there is no current player or the player has no scene part
                // yet.
                return m_manager.CurrentPlayer?.ScenePart;
            }
        }

        public bool PlayerIsHuman
        {
            get
            {
                // A human player is one whose configured scene part contained an XdeHumanManager.
                return m_xdeHumanManager != null;
            }
        }

        public bool PlayerShowSkin(PlayerEntity p_entity)
        {
            // Uses Unity's object truth test, so a destroyed manager also counts as false. A
            // non-human player always shows skin; a human player reads showMesh from the first
            // XdeHumanoid under the entity.
            return !m_xdeHumanManager  || p_entity.ScenePart.GetComponentInChildren<XdeHumanoid>().showMesh;
        }


        #endregion PROPERTIES

        #region INITIALIZATION

        /// <summary>
        /// Order matters here: m_manager must be set before RegisterEvents, because the manager
        /// subscriptions there are skipped while it is null.
        /// </summary>
        private void OnEnable()
        {
            IOC.Register(this);
            m_postureService = new UserPostureService(this);
            
            // Device and desktop camera nodes that should only be active during simulation.
            m_simulationNodeNames = new[] { "Devices/OpenXR","Devices/ViveHandsCallback","DesktopCamera",
                "Devices/HTC Hands Callbacks", "Devices/LeapMotionNodes", "Devices/OpenVR" };
            
            m_ergoLayerNodes = new List<string>();

            m_minHeight = 1.2f;
            m_maxHeight = 2.2f;
            m_minMass = 40f;
            m_maxMass = 150f;
                
            m_manager = m_application.DataModel.Managers.Players;
            // Commands stay disabled until design mode is entered with a current player.
            m_enableCommands = false;
            RegisterEvents();
            m_application.RegisterHandler(this);
        }

        /// <summary>
        /// Mirrors OnEnable, so a disabled controller receives no manager or mode events.
        /// </summary>
        private void OnDisable()
        {
            UnregisterEvents();
            m_application.UnregisterHandler(this);
        }

        /// <summary>
        /// Two handlers run when entities are removed: OnPlayerRemoved deactivates their XDE
        /// components, and OnEntitiesRemoved drops their cameras from the inventory. Setting
        /// ScenePartCreator makes the manager build scene parts through CreateScenePart.
        /// </summary>
        private void RegisterEvents()
        {
            if (m_manager != null)
            {
                m_manager.EntitiesRemoved += OnPlayerRemoved;
                m_manager.EntitiesCleaned += OnPlayerRemoved;
                m_manager.ScenePartCreator = CreateScenePart;
            }

            m_application.ApplicationModeMachine[XRApplicationMode.DESIGN].Entered += OnDesignEntered;
            m_application.ApplicationModeMachine[XRApplicationMode.DESIGN].Exited += OnDesignExited;
            
            m_application.ApplicationModeMachine[XRApplicationMode.SIMULATION].Entered += OnSimulationEntered;
            m_application.ApplicationModeMachine[XRApplicationMode.SIMULATION].Exited += OnSimulationExited;
            
            m_application.ApplicationModeMachine[XRApplicationMode.REPORTING].Entered += OnReportingEntered;
            
            // This is the same manager as m_manager, but it is subscribed outside the null check.
            m_application.DataModel.Managers.Players.EntitiesRemoved += OnEntitiesRemoved;
        }

        private void UnregisterEvents()
        {
            if (m_manager != null)
            {
                m_manager.EntitiesRemoved -= OnPlayerRemoved;
                m_manager.EntitiesCleaned -= OnPlayerRemoved;
                // Clearing the creator stops the manager from calling back into a disabled
                // controller.
                m_manager.ScenePartCreator = null;
            }
            
            m_application.ApplicationModeMachine[XRApplicationMode.DESIGN].Entered -= OnDesignEntered;
            m_application.ApplicationModeMachine[XRApplicationMode.DESIGN].Exited -= OnDesignExited;
            
            m_application.ApplicationModeMachine[XRApplicationMode.SIMULATION].Entered -= OnSimulationEntered;
            m_application.ApplicationModeMachine[XRApplicationMode.SIMULATION].Exited -= OnSimulationExited;
            
            m_application.ApplicationModeMachine[XRApplicationMode.REPORTING].Entered -= OnReportingEntered;
            
            m_application.DataModel.Managers.Players.EntitiesRemoved -= OnEntitiesRemoved;
        }

        /// <summary>
        /// Validate command availability
        /// </summary>
        /// <param name="p_args">Command context</param>
        /// <returns></returns>
        public bool Validate(MenuItemValidationArgs p_args)
        {
            // The arguments are ignored, so availability depends only on the design mode state.
            return m_enableCommands;
        }

        /// <summary>
        /// Execute command with the given context 
        /// </summary>
        /// <param name="p_cmd">Command context</param>
        public void Execute(string p_cmd)
        {
            // Only "player" is handled. Any other command just logs a warning.
            if (p_cmd == PLAYER_CMD)
            {
                Dialog l_dialog = m_application.WindowManager.CreateDialogWindow(PLAYER_CMD);
                l_dialog.HeaderText = "Add User";

                PlayerDialog l_playerDialog = l_dialog.GetDialogContent<PlayerDialog>().FirstOrDefault();
                // The dialog is pre-filled with the current player's devices. Calling this with no
                // current player throws.
                PlayerRule l_rule = m_manager.CurrentPlayer.PlayerInfo.playerRule;
                // Passing the ergo permission into the dialog lets it limit body tracker choices.
                // ReplacePlayerScenePart checks the same feature again.
                bool l_ergoPermission = m_application.FeatureRegistry.IsFeatureAvailable(FeatureRegistry.Feature.ADD_ERGO_PLAYER);
                l_playerDialog.Initialize(l_rule.DisplayDevice, l_rule.ManipulationDevice, l_rule.BodyTracker, l_ergoPermission);
                // Confirming the dialog passes the chosen rule straight to ReplacePlayerScenePart.
                l_playerDialog.OkButtonClicked += ReplacePlayerScenePart;
                return;
            }

            Debug.LogWarning($"PlayerController::Execute : Unknown command {p_cmd}");
        }

        #endregion INITIALIZATION

        /// <summary>
        /// Returns false when the player is not human or has no XdeHumanTracker. Otherwise it
        /// returns the tracker's own attach state.
        /// </summary>
        public async Task<bool> PlayerIsAttachedAsync()
        {
            PlayerEntity l_player = m_manager.CurrentPlayer;
            if (m_xdeHumanManager != null)
            {
                // Precondition: a current player with a scene part.
                XdeHumanTracker tracker = l_player.ScenePart.GetComponentInChildren<XdeHumanTracker>();
                if (tracker != null)
                    return await tracker.IsAttachedAsync();
            }

            return await Task.FromResult(false);
        }

        /// <summary>
        /// Re-enables the preparation colliders, closes the menu, stops navigation and puts the
        /// ergo nodes back on the Default layer. It does nothing if the current player has no scene
        /// part.
        /// </summary>
        public void PreparePlayerForDesign()
        {
            GameObject l_playerGO = m_manager.CurrentPlayer.ScenePart;
            if (l_playerGO == null)
            {
                return;
            }
            
            ShowPreparationUserParts(l_playerGO, true);
            SetErgoNodeLayer(l_playerGO, true);
        }

        /// <summary>
        /// Turns on the simulation device nodes and moves the ergo nodes to the "AvatarHead" layer.
        /// The owning client also calls this after a networked spawn in CLIENT mode.
        /// </summary>
        public void PreparePlayerForSimulation()
        {
            GameObject l_playerGo = m_manager.CurrentPlayer.ScenePart;
            if (l_playerGo == null)
            {
                return;
            }

            ShowSimulationUserParts(l_playerGo, true);
            SetErgoNodeLayer(l_playerGo, false);
        }
        
        /// <summary>
        /// Hides both preparation and simulation parts and restores the ergo nodes to the Default
        /// layer.
        /// </summary>
        public void PreparePlayerForReporting()
        {
            GameObject l_playerGo = m_manager.CurrentPlayer.ScenePart;
            if (l_playerGo == null)
            {
                return;
            }
            
            ShowPreparationUserParts(l_playerGo, false);
            ShowSimulationUserParts(l_playerGo, false);
            SetErgoNodeLayer(l_playerGo, true);
        }

        /// <summary>
        /// Saves postures for every player entity, not only the current one.
        /// </summary>
        public void SavePlayersPostures()
        {
            m_postureService.SavePostures(m_manager.Entities);
        }

        /// <summary>
        /// Only turns preparation parts off. The ergo node layers are left as they are.
        /// </summary>
        public void ResetPlayerFromDesign()
        {
            GameObject l_playerGo = m_manager.CurrentPlayer.ScenePart;
            if (l_playerGo == null)
            {
                return;
            }
            
            ShowPreparationUserParts(l_playerGo, false);
        }
        
        public void ResetPlayerFromSimulation()
        {
            GameObject l_playerGo = m_manager.CurrentPlayer.ScenePart;
            if (l_playerGo == null)
            {
                return;
            }
            
            ShowSimulationUserParts(l_playerGo, false);
        }

        public void ResetPlayersPostures()
        {
            m_postureService.ResetPostures(m_manager.Entities);
        }

        #region STATE_CALLBACKS
        private void OnEnableCommands()
        {
            m_enableCommands = true;
        }

        private void OnDisableCommands()
        {
            m_enableCommands = false;
        }

        /// <summary>
        /// Without a current player the method returns early, so commands stay disabled. For VR
        /// players, turning animation off shows the dummy armature.
        /// </summary>
        private void OnDesignEntered()
        {
            if (m_manager.CurrentPlayer == null)
            {
                return;
            }

            ActivateUserAnimation(false);
            OnEnableCommands();
        }

        private void OnDesignExited()
        {
            OnDisableCommands();
        }
        
        /// <summary>
        /// In solo mode animation is turned on here. In networked modes OwnedPlayerSpawned turns it
        /// on when the owned object arrives.
        /// </summary>
        private void OnSimulationEntered()
        {
            PlayerEntity l_player = m_manager.CurrentPlayer;
            if (l_player == null)
            {
                return;
            }
            
            if (m_application.CurrentNetworkMode == NetworkMode.SOLO)
            {
                ActivateUserAnimation(true);
            }
            if (PlayerIsHuman)
            {
                // Replaces the whole selection with the current player before calibration starts.
                // The calibration task is not awaited.
                m_application.DataModel.Selection.Entities = new List<SceneEntity>() { l_player };
                if (PlayerIsHuman)
                {
                    m_ergoCalibration.StartCalibration();
                }
            }

        }

        /// <summary>
        /// Human players are detached and their height and mass restored from the entity when
        /// simulation ends.
        /// </summary>
        private void OnSimulationExited()
        {
            PlayerEntity l_player = m_manager.CurrentPlayer;
            if (l_player == null)
            {
                return;
            }

            if (PlayerIsHuman)
            {
                ResetUser(l_player);
            }
        }

        /// <summary>
        /// Turns animation on, deactivates the navigation and menu GameObjects, and for human
        /// players starts posture cotation.
        /// </summary>
        private void OnReportingEntered()
        {
            PlayerEntity l_player = m_manager.CurrentPlayer;
            if (l_player == null)
            {
                return;
            }

            ActivateUserAnimation(true);
            
            NavigationController l_ctrl = l_player.ScenePart.GetComponentInChildren<NavigationController>();
            if (l_ctrl)
            {
                l_ctrl.gameObject.SetActive(false);
            }
            
            MenuController l_menu = l_player.ScenePart.GetComponentInChildren<MenuController>();
            if (l_menu)
            {
                l_menu.gameObject.SetActive(false);
            }

            if (PlayerIsHuman)
            {
                StartUserCotation(l_player.ScenePart);
            }
        }

        #endregion // STATE_CALLBACKS
        
        #region CONTROLLER_FUNCTIONS
        /// <summary>
        /// Uses the current player's scene part and display device. Precondition: a current player
        /// exists.
        /// </summary>
        private void ActivateUserAnimation(bool p_value)
        {
            ActivateUserAnimation(PlayerScenePart, m_manager.CurrentPlayer.PlayerInfo.playerRule.DisplayDevice, p_value);
        }

        /// <summary>
        /// Only VR players are affected, and players with a ManikinManager on their root are left
        /// untouched. Otherwise exactly one of the armature and the dummy is active, and AvatarIK
        /// follows the value. Both children are expected to exist.
        /// </summary>
        private void ActivateUserAnimation(GameObject p_playerGO, PlayerDevice.DisplayDevice p_displayDevice, bool p_value)
        {
            if (p_displayDevice == PlayerDevice.DisplayDevice.VR)
            {
                Transform l_armature = p_playerGO.transform.Find(VR_ARMATURE_PATH);
                Transform l_dummy = p_playerGO.transform.Find(VR_DUMMY_PATH);

                if (p_playerGO.TryGetComponent(out ManikinManager _))
                {
                    return;
                }
                
                l_armature.gameObject.SetActive(p_value);
                l_dummy.gameObject.SetActive(!p_value);
                
                AvatarIK l_ik = p_playerGO.GetComponentInChildren<AvatarIK>();
                if (l_ik != null)
                {
                    l_ik.enabled = p_value;
                }
            }
        }

        /// <summary>
        /// Ignores rules that need a body tracker when the ergo feature is unavailable. The new
        /// info is set before recreation so the new template is chosen, and the previous info is
        /// passed along so the height offset between desktop and VR can be applied.
        /// </summary>
        private void ReplacePlayerScenePart(PlayerRule p_playerRule)
        {
            if (p_playerRule.BodyTracker != PlayerDevice.BodyTracker.NONE && !m_application.FeatureRegistry.IsFeatureAvailable(FeatureRegistry.Feature.ADD_ERGO_PLAYER))
            {
                return;
            }

            PlayerEntity l_player = m_manager.CurrentPlayer;
            if (l_player == null)
            {
                Debug.LogWarning("PlayerController::RecreatePlayerScenePart : No User entity found.");
                return;
            }

            PlayerInfo l_previousInfo = l_player.PlayerInfo;
            // The player id is reset to 0 for the replacement.
            l_player.PlayerInfo = new PlayerInfo{playerRule = p_playerRule, playerID = 0};
            // In networked mode this returns null because the object is spawned later.
            // OwnedPlayerSpawned then hands the real object to the manager.
            GameObject l_playerGo = RecreatePlayerScenePart(l_player, l_previousInfo);
            m_manager.ReplacePlayerScenePart(l_player, l_playerGo);
            // Refreshes the selection only if it held this player, so the selection picks up the
            // new scene part.
            if (m_application.DataModel.Selection.Entities.Contains(l_player))
            {
                m_application.DataModel.Selection.RefreshSelection(new[] { l_player });
            }
        }

        /// <summary>
        /// Any entity that is not a PlayerEntity casts to null, and RecreatePlayerScenePart returns
        /// null for it.
        /// </summary>
        private GameObject CreateScenePart(Entity p_entity)
        {
            return RecreatePlayerScenePart(p_entity as PlayerEntity);
        }
        
        /// <summary>
        /// PlayerInfo is a reference type here, since it accepts null, so the rule assigned below
        /// also changes the entity's own info. In networked modes the rule comes from the local
        /// client's registry entry: DESKTOP becomes DESKTOP/NONE/NONE, VR becomes VR/CONTROLLERS
        /// with the existing body tracker, and any other value becomes DESKTOP with the existing
        /// devices.
        /// </summary>
        private PlayerInfo GetPlayerInfos(PlayerEntity p_entity)
        {
            PlayerInfo l_playerInfo = p_entity.PlayerInfo;
            if (m_application.CurrentNetworkMode != NetworkMode.SOLO)
            {
                ulong l_clientId = NetworkManager.Singleton.LocalClientId;
                switch ((PlayerDevice.DisplayDevice)m_application.NetworkDataModel.ReadOnlyClientRegistry[l_clientId].displayDevice)
                {
                    case PlayerDevice.DisplayDevice.DESKTOP:
                        l_playerInfo.playerRule = new PlayerRule(PlayerDevice.DisplayDevice.DESKTOP, PlayerDevice.ManipulationDevice.NONE, PlayerDevice.BodyTracker.NONE);
                        break;
                    case PlayerDevice.DisplayDevice.VR:
                        l_playerInfo.playerRule = new PlayerRule(PlayerDevice.DisplayDevice.VR, PlayerDevice.ManipulationDevice.CONTROLLERS, l_playerInfo.playerRule.BodyTracker);
                        break;
                    default:
                        l_playerInfo.playerRule = new PlayerRule(PlayerDevice.DisplayDevice.DESKTOP, l_playerInfo.playerRule.ManipulationDevice, l_playerInfo.playerRule.BodyTracker);
                        break;
                }
            }

            return l_playerInfo;
        }
        
        /// <summary>
        /// Returns null while a simulation is running or when there is no entity. An existing scene
        /// part has its camera removed and its XDE registrations deactivated before it is
        /// destroyed, and its position is carried over to the new instance.
        /// </summary>
        private GameObject RecreatePlayerScenePart(PlayerEntity p_entity, PlayerInfo p_previousInfo = null)
        {
            if (m_xdeScene.SimulationState != SIMULATION_STATE.STOPPED || p_entity == null)
            {
                return null;
            }

            PlayerInfo l_playerInfo = GetPlayerInfos(p_entity);

            GameObject l_playerGo;
            if (p_entity.ScenePart != null)
            {
                Vector3 l_position = p_entity.ScenePart.transform.position;
                bool l_isDesktop = l_playerInfo.playerRule.DisplayDevice == PlayerDevice.DisplayDevice.DESKTOP;
                // Without previous info the display is treated as unchanged, so no height offset
                // is applied.
                bool l_wasDesktop = p_previousInfo != null ? p_previousInfo.playerRule.DisplayDevice == PlayerDevice.DisplayDevice.DESKTOP : l_isDesktop;
                
                var playerCamera = GetPlayerCamera(p_entity.ScenePart);
                m_application.SceneCameraManager.CameraInventory.RemoveCameraData(playerCamera);

                // Not awaited. Only the unregistering, which runs before its first await, is
                // certain to happen before Destroy is called.
                DeactivateGameObjectAsync(p_entity.ScenePart);
                Destroy(p_entity.ScenePart);
                
                l_playerGo = InstantiatePlayer(l_playerInfo);
                if (l_playerGo)
                {
                    // A desktop root sits at eye height and a VR root at floor level. Example:
                    // going from VR at y=0 gives a desktop root at y=1.7, and going from desktop
                    // at y=1.7 gives a VR root at y=0.
                    if (l_isDesktop != l_wasDesktop)
                    {
                        // User height is about 1.7m
                        if (!l_isDesktop)
                        {
                            l_playerGo.transform.position = new Vector3(l_position.x, l_position.y - 1.7f, l_position.z);
                        }
                        else
                        {
                            l_playerGo.transform.position = new Vector3(l_position.x, l_position.y + 1.7f, l_position.z);
                        }
                    }
                    else
                    {
                        l_playerGo.transform.position = l_position;
                    }
                }
                else
                {
                    // Networked instantiation returns null here, so the caller gets null while the
                    // spawn is still pending.
                    return null;
                }
                
            }
            else
            {
                // A missing rule is replaced by a fresh PlayerInfo before instantiating.
                if (l_playerInfo.playerRule == null)
                {
                    l_playerInfo = new PlayerInfo();
                }

                l_playerGo = InstantiatePlayer(l_playerInfo);
                if (l_playerGo == null)
                {
                    return null;
                }
            }

            

            return l_playerGo;
        }
        
        /// <summary>
        /// VR players get a WITHIN view and all other displays an EXTERNAL view, both in PLAY mode
        /// with the ACTOR role.
        /// </summary>
        private CameraData GetCameraData(GameObject p_playerGO ,int p_displayDevice)
        {
            Camera l_playerCamera = GetPlayerCamera(p_playerGO);
            return new CameraData(p_playerGO, l_playerCamera, (ViewType)(p_displayDevice == (int)PlayerDevice.DisplayDevice.VR ? ViewType.WITHIN : ViewType.EXTERNAL), Mode.PLAY, Role.ACTOR);
        }
        
        /// <summary>
        /// In networked modes this only raises RequestPlayerOwnerSpawn and asks the server to
        /// spawn, then returns null. In solo mode the player is built and configured synchronously.
        /// </summary>
        private GameObject InstantiatePlayer(PlayerInfo p_playerInfo)
        {
            if (m_application.CurrentNetworkMode != NetworkMode.SOLO)
            {
                RequestPlayerOwnerSpawn?.Invoke();
                InstantiatePlayerServerRpc((int)p_playerInfo.playerRule.DisplayDevice, (int)p_playerInfo.playerRule.BodyTracker, (int)p_playerInfo.playerRule.ManipulationDevice);
                return null;
            }

            return InstantiateSoloPlayer((int)p_playerInfo.playerRule.DisplayDevice, (int)p_playerInfo.playerRule.BodyTracker, (int)p_playerInfo.playerRule.ManipulationDevice);
        }
        
        private GameObject InstantiatePlayerBase(int p_displayDevice, int p_bodyTracker, int p_manipulationDevice)
        {
            // Uses the first template whose three devices all match. With no match the template is
            // null and the call throws, so solo callers must pass a combination the library
            // contains. The server path checks this with HasPlayerTemplate first.
            GameObject l_player = Instantiate(m_library.PlayerTemplates.FirstOrDefault(
                p_item => p_item.PlayerRule.DisplayDevice == (PlayerDevice.DisplayDevice)p_displayDevice &&
                          p_item.PlayerRule.ManipulationDevice == (PlayerDevice.ManipulationDevice)p_manipulationDevice &&
                          p_item.PlayerRule.BodyTracker == (PlayerDevice.BodyTracker)p_bodyTracker).Player, m_userRoot.transform);

            AmplifyOcclusionEffect l_ssao = l_player.GetComponentInChildren<AmplifyOcclusionEffect>();
            if (l_ssao)
            {
                // The ambient occlusion effect follows the project's shadows setting.
                l_ssao.enabled = m_settingsController.CurrentProjectSettings.CurrentGraphicsSettings.shadowsEnabled;
            }

            // Ergo nodes are collected only for manikin players. For any other player the list is
            // emptied, so SetErgoNodeLayer does nothing.
            if (l_player.TryGetComponent(out ManikinManager _))
            {
                GatherSimulationLayerNode(l_player);
            }
            else
            {
                m_ergoLayerNodes.Clear();
            }
            // The ergo nodes are visible (Default layer) in every mode except SIMULATION, and
            // animation is on in every mode except DESIGN.
            SetErgoNodeLayer(l_player, !(m_application.CurrentMode == XRApplicationMode.SIMULATION));
            
            ActivateUserAnimation(l_player, (PlayerDevice.DisplayDevice)p_displayDevice, 
                !(m_application.CurrentMode == XRApplicationMode.DESIGN));

            l_player.name = "User";
            return l_player;
        }
        
        /// <summary>
        /// A solo player hides its label billboard, searching inactive children too, and is
        /// configured and added to the camera inventory right away.
        /// </summary>
        private GameObject InstantiateSoloPlayer(int p_displayDevice, int p_bodyTracker, int p_manipulationDevice)
        {
            GameObject l_player = InstantiatePlayerBase(p_displayDevice, p_bodyTracker, p_manipulationDevice);
            LabelBillboard l_billboard = l_player.GetComponentInChildren<LabelBillboard>(true);
            if (l_billboard != null)
            {
                l_billboard.gameObject.SetActive(false);
            }

            ConfigurePlayerScenePart(l_player, p_displayDevice);
            
            
            GetPlayerCamera(l_player);
            var l_camData = GetCameraData(l_player, p_displayDevice);
            m_application.SceneCameraManager.CameraInventory.AddCameraData(l_camData);
            
            return l_player;
        }

        /// <summary>
        /// RequireOwnership is false, so any client can call this. The sender's id from the RPC
        /// params decides who owns the spawned player.
        /// </summary>
        [ServerRpc(RequireOwnership = false)]
        private void InstantiatePlayerServerRpc(int p_displayDevice, int p_bodyTracker, int p_manipulationDevice, ServerRpcParams p_serverRpcParams = default)
        {
            ulong l_clientId = p_serverRpcParams.Receive.SenderClientId;
            if (!HasPlayerTemplate(p_displayDevice, p_bodyTracker, p_manipulationDevice))
            {
                Debug.LogWarning($"PlayerController::InstantiatePlayerServerRpc : No user template for client {l_clientId}.");
                return;
            }
            NetworkObject l_noInstantiated = InstantiatePlayerBase(p_displayDevice, p_bodyTracker, p_manipulationDevice).GetComponent<NetworkObject>();
            // The object is parented only after SpawnAsPlayerObject. The ClientRpc then repeats
            // the parenting on every client.
            l_noInstantiated.SpawnAsPlayerObject(l_clientId);
            l_noInstantiated.transform.SetParent(m_userRoot.transform);
            PlayerCreatedClientRpc(p_displayDevice, l_noInstantiated);
        }

        /// <summary>
        /// Unlike the lookup in InstantiatePlayerBase, this also requires the template to have a
        /// non-null prefab.
        /// </summary>
        private bool HasPlayerTemplate(int p_displayDevice, int p_bodyTracker, int p_manipulationDevice)
        {
            return m_library.PlayerTemplates.Any(
                p_item => p_item.PlayerRule.DisplayDevice == (PlayerDevice.DisplayDevice)p_displayDevice &&
                          p_item.PlayerRule.ManipulationDevice == (PlayerDevice.ManipulationDevice)p_manipulationDevice &&
                          p_item.PlayerRule.BodyTracker == (PlayerDevice.BodyTracker)p_bodyTracker &&
                          p_item.Player != null);
        }

        /// <summary>
        /// Runs on every client, the host included. The owner configures the object as its local
        /// player, while every other client treats it as a remote user and shows its label.
        /// </summary>
        [ClientRpc]
        private void PlayerCreatedClientRpc(int p_displayDevice, NetworkObjectReference p_noReference)
        {
            p_noReference.TryGet(out NetworkObject l_instance);

            l_instance.transform.SetParent(m_userRoot.transform);
            
            NetworkLabelBillboard l_label = l_instance.transform.GetComponentInChildren<NetworkLabelBillboard>();
            if (l_label != null)
            {
                m_application.ApplyUiAppearance(l_label.transform);
                // The label is marked as host when the object belongs to the server client.
                l_label.IsHost = l_instance.OwnerClientId == NetworkManager.ServerClientId;

                // Only clients that have a voice user for the owner hook speaking changes to the
                // label highlight.
                if (m_commsController.TryGetUser(l_instance.OwnerClientId, out IVoiceUser l_user))
                {
                    l_user.IsSpeakingChanged += l_label.HighLight;
                }
            }

            // The registry entry supplies the display device for remote users and the colour and
            // name shown on the label.
            ClientData l_clientData = m_application.NetworkDataModel.ReadOnlyClientRegistry[l_instance.OwnerClientId];
            if (l_instance.IsOwner)
            {
                OwnedPlayerSpawned(l_instance, p_displayDevice);

                if (l_label != null)
                {
                    l_label.gameObject.SetActive(false);
                }
            }
            else
            {
                DummyPlayerSpawned(l_instance, l_clientData);
            }
            
            Interact.PlayerInfo l_info = l_instance.GetComponentInChildren<Interact.PlayerInfo>();
            if (l_info != null)
            {
                var l_color = m_application.NetworkDataModel.ColorProvider.GetColorInfo(l_clientData.color);
                l_info.PlayerColor = l_color.Value;
                l_info.PlayerLabel.Text = l_clientData.name;
            }
        }
        
        /// <summary>
        /// Makes the spawned object the current player's scene part, configures it and registers
        /// its camera. Only in CLIENT mode does it switch straight to the simulation parts.
        /// </summary>
        private void OwnedPlayerSpawned(NetworkObject p_networkObject, int p_displayDevice)
        {
            PlayerEntity l_player = m_manager.CurrentPlayer;
            GameObject l_playerGo = p_networkObject.gameObject;
            m_manager.ReplacePlayerScenePart(l_player, l_playerGo);
            
            ConfigurePlayerScenePart(l_playerGo, p_displayDevice);
            GetPlayerCamera(l_playerGo);
            var l_camData = GetCameraData(l_playerGo, p_displayDevice);
            m_application.SceneCameraManager.CameraInventory.AddCameraData(l_camData);

            if (m_application.CurrentNetworkMode == NetworkMode.CLIENT)
            {
                PreparePlayerForSimulation();
            }
            ActivateUserAnimation(true);
            
            // Subscribing to Despawned lets the XDE components and the camera entry be cleaned up
            // when the network object goes away.
            p_networkObject.GetComponent<NetworkPlayer>().Despawned += OnNetworkPlayerDespawned;
            PlayerOwnerSpawned?.Invoke();
        }
        
        /// <summary>
        /// A remote user is culled, its VR hands are rearranged, animation is turned on for the
        /// owner's display device, and every skinned mesh is moved to the Default layer.
        /// </summary>
        private void DummyPlayerSpawned(NetworkObject p_networkObject, ClientData p_clientData)
        {
            NetworkCuller l_culler = p_networkObject.gameObject.GetComponent<NetworkCuller>();
            if (l_culler != null)
            {
                l_culler.Cull();
            }

            NetworkVrPlayer l_networkVrPlayer = p_networkObject.gameObject.GetComponent<NetworkVrPlayer>();
            if (l_networkVrPlayer != null)
            {
                l_networkVrPlayer.ReorganizeHandsHierarchy();
            }
            
            ActivateUserAnimation(p_networkObject.gameObject, (PlayerDevice.DisplayDevice)p_clientData.displayDevice, true);
            
            int l_assemblyLayer = LayerMask.NameToLayer("Default");
            var l_skins = p_networkObject.GetComponentsInChildren<SkinnedMeshRenderer>();
            foreach (SkinnedMeshRenderer l_skin in l_skins)
            {
                l_skin.gameObject.layer = l_assemblyLayer;
            }
        }
        
        /// <summary>
        /// The entities are copied to a list before iterating. Scene parts are only deactivated in
        /// XDE here, not destroyed.
        /// </summary>
        private void OnPlayerRemoved(IEnumerable<SceneEntity> p_entity)
        {
            foreach (PlayerEntity l_entity in p_entity.OfType<PlayerEntity>().ToList())
            {
                if (l_entity.ScenePart != null)
                {
                    DeactivateGameObjectAsync(l_entity.ScenePart);
                }
            }
        }
        
        /// <summary>
        /// The camera entry is removed only for the owner's own object, and not while in LAUNCHER
        /// mode.
        /// </summary>
        private void OnNetworkPlayerDespawned(NetworkBehaviour p_networkBehaviour)
        {
            if (p_networkBehaviour != null)
            {
                Debug.Log("---- [NetworkPlayer] OnNetworkDespawn 2 ");
                DeactivateGameObjectAsync(p_networkBehaviour.gameObject);
                if (p_networkBehaviour.IsOwner && m_application.ApplicationModeMachine.CurrentState.Mode != XRApplicationMode.LAUNCHER)
                {
                    Camera l_camera = GetPlayerCamera(p_networkBehaviour.gameObject);
                    m_application.SceneCameraManager.CameraInventory.RemoveCameraData(l_camera);
                }
            }
        }
        
        /// <summary>
        /// Iterating a Transform visits only its direct children, so deeper bones on "AvatarHead"
        /// are not collected. Names are appended to the list as found.
        /// </summary>
        private void GatherSimulationLayerNode(GameObject p_playerGo)
        {
            foreach (Transform l_transform in p_playerGo.transform.Find(VR_ARMATURE_PATH))
            {
                if (l_transform.gameObject.layer == LayerMask.NameToLayer("AvatarHead"))
                {
                    Debug.Log("Found node " + l_transform.name + " and add it");
                    m_ergoLayerNodes.Add(l_transform.name);
                }
            }
        }
        
        /// <summary>
        /// true puts the nodes on Default and false puts them on "AvatarHead". With an empty list
        /// nothing is looked up. Otherwise the armature and every named child must exist.
        /// </summary>
        private void SetErgoNodeLayer(GameObject p_playerGo, bool p_visible)
        {
            Transform l_armature = p_playerGo.transform.Find(VR_ARMATURE_PATH);
            foreach (string l_node in m_ergoLayerNodes)
            {
                l_armature.Find(l_node).gameObject.layer = 
                    p_visible ? 
                        LayerMask.NameToLayer("Default") : 
                        LayerMask.NameToLayer("AvatarHead");
            }
        }
        
        /// <summary>
        /// Applies the shared collision group and contact material, then writes device and user
        /// ids. Because l_hand_count stays 0, every id is 1. The identity client id is also
        /// written, all before the object is activated in the XDE scene.
        /// </summary>
        private void ConfigurePlayerScenePart(GameObject p_playerGo, int p_displayDevice)
        {
            foreach (XdeRigidBody l_xdeRigidBody in p_playerGo.GetComponentsInChildren<XdeRigidBody>())
            {
                l_xdeRigidBody.collisionGroups.Clear();
                l_xdeRigidBody.collisionGroups.Add(m_collisionGroup);
            }

            foreach (XdeSkeleton l_skeleton in p_playerGo.GetComponentsInChildren<XdeSkeleton>())
            {
                l_skeleton.contactMaterial = m_xdeContactMaterial;
            }

            int l_hand_count = 0;
            foreach (XdeLeapSkeletonDevice l_skeletonDevice in p_playerGo.GetComponentsInChildren<XdeLeapSkeletonDevice>())
            {
                l_skeletonDevice.deviceId = (l_hand_count + 1);
            }

            foreach (LeapMotionTransform l_tt_device in p_playerGo.GetComponentsInChildren<LeapMotionTransform>())
            {
                l_tt_device.deviceId = (l_hand_count + 1);
            }

            foreach (OpenVRTransform l_vrTransform in p_playerGo.GetComponentsInChildren<OpenVRTransform>())
            {
                l_vrTransform.userId = l_hand_count + 1;
            }
            
            foreach (OpenVRButtonMatcher l_vrMatcher in p_playerGo.GetComponentsInChildren<OpenVRButtonMatcher>())
            {
                l_vrMatcher.userId = l_hand_count + 1;
            }
            
            foreach (XdeOpenVRDevice l_vrDevice in p_playerGo.GetComponentsInChildren<XdeOpenVRDevice>())
            {
                l_vrDevice.userId = l_hand_count + 1;
            }

            foreach (XdeOpenVRSkeletonDevice l_vrSkeletonDevice in p_playerGo.GetComponentsInChildren<XdeOpenVRSkeletonDevice>())
            {
                l_vrSkeletonDevice.userId = l_hand_count + 1;
            }

            foreach (XdeIdentity l_identity in p_playerGo.GetComponentsInChildren<XdeIdentity>())
            {
                l_identity.clientId = "player_1";
            }
            
            m_xdeScene.ActivateGameObject(p_playerGo);


            // Reassigned for every configured player, so PlayerIsHuman reflects the most recently
            // configured one.
            m_xdeHumanManager = p_playerGo.transform.GetComponentInChildren<XdeHumanManager>();
            if (PlayerIsHuman)
            {
                // A human player is expected to carry XRErgoCalibration on its root. Its input
                // event starts CalibrateAndAttach.
                var l_calibration = p_playerGo.GetComponent<XRErgoCalibration>();
                l_calibration.CalibrationEvent += LaunchCalibrateAndAttach;
                m_ergoCalibration = l_calibration;
            }
            XdeIdentity.ActivateLocalIdentities(p_playerGo);

            m_manipulatorTool.Manipulator = p_playerGo.GetComponentInChildren<DesktopCameraManipulator>();
        }
        
        /// <summary>
        /// Returns null for a null scene part. Inactive cameras are included, a MainCamera tag
        /// wins, and the first camera is used otherwise. The result is null when there are no
        /// cameras.
        /// </summary>
        private Camera GetPlayerCamera(GameObject p_scenePart)
        {
            if (p_scenePart == null)
            {
                return null;
            }

            Camera[] l_allCamera = p_scenePart.GetComponentsInChildren<Camera>(true);
            Camera l_playerCamera = l_allCamera.FirstOrDefault(p_camera => p_camera.CompareTag("MainCamera"));
            return l_playerCamera != null ? l_playerCamera : l_allCamera.FirstOrDefault();
        }
        
        /// <summary>
        /// When any entity is a desktop player, the root collider is toggled. Otherwise the
        /// "Colliders" child is. The anti-sickness plane is always hidden here, and
        /// AvoidMotionSickness is what turns it back on.
        /// </summary>
        private void ShowPreparationUserParts(GameObject p_playerGo, bool p_activate)
        {
            if (IsAnyPlayerDesktop)
            {
                var l_playerCollider = p_playerGo.GetComponent<Collider>();
                if (l_playerCollider)
                {
                    l_playerCollider.enabled = p_activate;
                }
            }
            else
            {
                Transform l_colliders = p_playerGo.transform.Find(VR_COLLIDERS_PATH);
                if (l_colliders != null)
                {
                    l_colliders.gameObject.SetActive(p_activate);
                }
            }

            Transform l_anti_sickness = p_playerGo.transform.Find("Devices/HeadPos/Plane");
            if (l_anti_sickness != null)
            {
                l_anti_sickness.gameObject.SetActive(false);
            }

            if (p_activate == true)
            {
                // On activation, both attach flags are cleared on every hand, the menu is closed
                // and navigation is stopped.
                var l_handS = p_playerGo.GetComponentsInChildren<XdeAsbHandsSmartAttach>();
                foreach (XdeAsbHandsSmartAttach l_hand in l_handS)
                {
                    l_hand.isInfieldAttached = false;
                    l_hand.isOutfieldAttached = false;
                }

                var l_menu = p_playerGo.GetComponentInChildren<MenuController>();
                if (l_menu)
                {
                    l_menu.CloseMenu();
                }
                
                var l_navigation = p_playerGo.GetComponentInChildren<NavigationController>();
                if (l_navigation)
                {
                    l_navigation.StopNavigation();
                }
            }
        }
        
        private void ShowSimulationUserParts(GameObject p_scenePart, bool p_activate)
        {
            foreach (string l_name in m_simulationNodeNames)
            {
                Transform l_transform = p_scenePart.transform.Find(l_name);
                if (l_transform)
                {
                    l_transform.gameObject.SetActive(p_activate);
                }
            }
        }

        /// <summary>
        /// Does nothing when there is no current player, no scene part, or no plane at that path.
        /// </summary>
        public void AvoidMotionSickness()
        {
            PlayerEntity l_player = m_manager.CurrentPlayer;
            if (l_player == null)
            {
                return;
            }
            
            GameObject l_playerGo = l_player.ScenePart;
            if (l_playerGo == null)
            {
                return;
            }
            
            Transform l_antisickness = l_playerGo.transform.Find("Devices/HeadPos/Plane");
            if (l_antisickness != null)
            {
                l_antisickness.gameObject.SetActive(true);
            }
        }

        /// <summary>
        /// Searches the whole scene, not only the player, and reinitializes every operator hand and
        /// grasp manipulator.
        /// </summary>
        public void StartSimulation()
        {
            XdeAsbOperatorHands[] l_operatorHandsArray = FindObjectsOfType<XdeAsbOperatorHands>();
            foreach(XdeAsbOperatorHands l_operatorHand in l_operatorHandsArray)
            {
                l_operatorHand.Reinit();
            }
                
            XdeAsbOperatorGraspManipulator[] l_operatorGraspManipulatorArray = FindObjectsOfType<XdeAsbOperatorGraspManipulator>();
            foreach(XdeAsbOperatorGraspManipulator l_operatorGraspManipulator in l_operatorGraspManipulatorArray)
            {
                l_operatorGraspManipulator.UpdateParts();
            }
        }
        
        /// <summary>
        /// Declared async void, so callers cannot await it or observe its exceptions. Values are
        /// clamped first: a height of 2.5 becomes 2.2 and a mass of 30 becomes 40. The body is then
        /// regenerated as master, and the hands are moved afterwards.
        /// </summary>
        public async void UpdateUserAsync(GameObject p_playerGo, float p_height, float p_mass)
        {
            if (!PlayerIsHuman)
            {
                return;
            }
            
            // Limit the height and mass of the user between the admissible ranges
            p_height = Mathf.Clamp(p_height, m_minHeight, m_maxHeight);
            p_mass = Mathf.Clamp(p_mass, m_minMass, m_maxMass);

            XdeMorphologicalParameters l_xdeMorphologicalParameters =
                p_playerGo.GetComponentInChildren<XdeMorphologicalParameters>();
            l_xdeMorphologicalParameters.generatorMode = morpho_parameters_generator.basic;
            l_xdeMorphologicalParameters.stature = p_height;
            l_xdeMorphologicalParameters.mass = p_mass;
            // The empty client id skips the client filter in UpdateBodyMorphologyAsync.
            await UpdateBodyMorphologyAsync(p_playerGo, true, "", true);

            UpdateHandsPosition(p_playerGo);
        }
        
        #endregion
        
        #region BODY_MANAGEMENT
        /// <summary>
        /// A non-empty client id that differs from this client's config id skips everything.
        /// Sub-components are regenerated only if a humanoid exists, no peers monitor is found or
        /// its server list is not empty, and the simulation is stopped. A master generates full
        /// components; any other caller generates client-side ones.
        /// </summary>
        private async Task UpdateBodyMorphologyAsync(GameObject p_playerGo, bool p_isMaster, string p_clientId, bool p_cleanAfterGeneration)
        {
            if (p_clientId.Length > 0 && m_xdeClientConfig.desc.id != p_clientId) return;

            XdeHumanoid xdeHumanoid = p_playerGo.GetComponentInChildren<XdeHumanoid>();
            XdePeersMonitor PeersMonitor = FindObjectOfType<XdePeersMonitor>();
            if (xdeHumanoid != null)
            {
                if (PeersMonitor == null || PeersMonitor.serverList.Length != 0)
                {
                    if (m_xdeScene.SimulationState == SIMULATION_STATE.STOPPED)
                    {
                        if (p_isMaster)
                            await xdeHumanoid.GenerateSubComponentsAsync(false, p_cleanAfterGeneration);
                        else
                            await xdeHumanoid.GenerateClientSubComponentsAsync(false);
                    }
                }
            }
            
            XdeMorphologicalParameters l_morpho = p_playerGo.GetComponentInChildren<XdeMorphologicalParameters>();
            Transform l_avatarTransform = p_playerGo.transform.Find("Avatar");
            if (l_avatarTransform != null)
            {
                // The avatar is scaled against a 1.78 reference. Example: a topHead of 1.78 gives
                // scale 1, and 1.6 gives about 0.899. This step requires an
                // XdeMorphologicalParameters component whenever an "Avatar" child exists.
                l_avatarTransform.localScale = Vector3.one * ((float)l_morpho.internalParams.topHead/1.78f);
            }
        }
        
        private void UpdateHandsPosition(GameObject p_playerGo)
        {
            XdeParametricHand[] l_paramHands = p_playerGo.GetComponentsInChildren<XdeParametricHand>();

            for (int i = 0; i < l_paramHands.Length; ++i)
            {
                // Each enabled parametric hand is moved onto the humanoid's "left_hand" or
                // "right_hand" child, chosen by its isLeft parameter.
                string l_handName = l_paramHands[i].parameters.isLeft ? "left_hand" : "right_hand";
                if (l_paramHands[i].isActiveAndEnabled == true)
                {
                    l_paramHands[i].transform.position =
                        p_playerGo.GetComponentInChildren<XdeHumanoid>().transform.Find(l_handName).position;
                }
            }
        }
        #endregion  // BODY_MANAGEMENT
        
        #region ERGO_MANAGEMENT
        
        /// <summary>
        /// Input callback subscribed in ConfigurePlayerScenePart. The context is unused and the
        /// returned task is not awaited.
        /// </summary>
        public void LaunchCalibrateAndAttach(InputAction.CallbackContext p_ctx)
        {
            CalibrateAndAttach();
        }

        /// <summary>
        /// On success, posture cotation starts and PlayerCalibrationChanged is raised. Only
        /// MissingTrackerException is caught; any other exception stays in the unawaited task.
        /// </summary>
        private async Task CalibrateAndAttach()
        {
            if (!PlayerIsHuman)
            {
                return;
            }

            try
            {
                await m_ergoCalibration.StartCalibration();
            }
            catch (MissingTrackerException p_ex)
            {
                PlayerCalibrationChanged?.Invoke();
                // Calibration input is ignored while the warning is shown. Both dialog buttons
                // restore the listener and close the dialog.
                m_ergoCalibration.ListenToCalibrationEvent(false, m_ergoCalibration.OnStartCalibration);
                Debug.Log("not listen");
                
                Dialog l_dialog = m_application.WindowManager.CreateDialogWindow("warning");
                l_dialog.HeaderText = "Calibration failed";
                l_dialog.OkAction = (p_sender, _) =>
                {
                    m_ergoCalibration.ListenToCalibrationEvent(true, m_ergoCalibration.OnStartCalibration);
                    p_sender.Close(null, true);
                    Debug.Log("listen");
                };
                l_dialog.CancelAction = (p_sender, _) =>
                {
                    m_ergoCalibration.ListenToCalibrationEvent(true, m_ergoCalibration.OnStartCalibration);
                    p_sender.Close(null, true);
                    Debug.Log("listen");
                };
                l_dialog.GetDialogContent<WarningDialog>().FirstOrDefault().Init(m_application.IconLibrary.FetchDialog("warning").icon, "OK", null,
                    "Could not calibrate avatar.",
                    $"Please check that all trackers are connected and try again.\n\n{p_ex.GetErrorMessage()}");
                return;
            }

            StartUserCotation(PlayerScenePart);
            PlayerCalibrationChanged?.Invoke();
        }

        /// <summary>
        /// Restarts calibration, stops and resets cotation, detaches every active hand tracker and
        /// then human user 0, and raises the change event.
        /// </summary>
        public void DetachUser(PlayerEntity p_entity)
        {
            if (!PlayerIsHuman)
            {
                return;
            }
            
            m_ergoCalibration.StartCalibration();
            StopUserCotation(p_entity.ScenePart);
            foreach (XdeHandTracker l_handTracker in p_entity.ScenePart.GetComponentsInChildren<XdeHandTracker>())
            {
                if (l_handTracker.isActiveAndEnabled == true)
                {
                    l_handTracker.Detach();
                }
            }
            m_xdeHumanManager.DetachUser(0);
            PlayerCalibrationChanged?.Invoke();
        }

        /// <summary>
        /// Performs the same detach as DetachUser but without restarting calibration. Afterwards
        /// user 0's height and mass are restored from the entity's UserHandler values.
        /// </summary>
        private void ResetUser(PlayerEntity p_entity)
        {
            if (!PlayerIsHuman)
            {
                return;
            }

            CalibrationManager.ResetCalibrationProcess();
            StopUserCotation(p_entity.ScenePart);
            foreach (XdeHandTracker l_handTracker in p_entity.ScenePart.GetComponentsInChildren<XdeHandTracker>())
            {
                if (l_handTracker.isActiveAndEnabled == true)
                {
                    l_handTracker.Detach();
                }
            }
            m_xdeHumanManager.DetachUser(0);
            m_xdeHumanManager.users[0].height = p_entity.UserHandler.Height;
            m_xdeHumanManager.users[0].mass = p_entity.UserHandler.Weight;
            m_xdeHumanManager.SetUser0Height(p_entity.UserHandler.Height);
        }

        /// <summary>
        /// All three outputs are null when there is no current player, no scene part, or the player
        /// is not human.
        /// </summary>
        public void GetXdeCotation(
            out XdePostureCotation p_xdePostureCotation,
            out XdePostureCotationViewer p_viewer,
            out XdeGenericPostureCotation[] p_xdeGenericPostureCotation)
        {
            PlayerEntity l_player = m_manager.CurrentPlayer;
            if (l_player == null || l_player.ScenePart == null || !PlayerIsHuman)
            {
                p_xdePostureCotation = null;
                p_viewer = null;
                p_xdeGenericPostureCotation = null;
                return;
            }

            GameObject l_playerGo = l_player.ScenePart;
            p_xdePostureCotation = l_playerGo.GetComponentInChildren<XdePostureCotation>();
            p_viewer = l_playerGo.GetComponentInChildren<XdePostureCotationViewer>();
            p_xdeGenericPostureCotation = l_playerGo.GetComponentsInChildren<XdeGenericPostureCotation>();
        }

        /// <summary>
        /// Precondition for human players: ManikinManager sits on the scene part root, since it is
        /// read without a null check.
        /// </summary>
        public void ShowPlayerSkin(PlayerEntity p_entity, ManikinManager.AvatarModes p_avatarMode)
        {
            GameObject l_playerGo = p_entity.ScenePart; 
            if (l_playerGo == null || !PlayerIsHuman)
            {
                return;
            }
            
            ManikinManager l_manikinManager = l_playerGo.GetComponent<ManikinManager>();
            l_manikinManager.DefaultAvatar = p_avatarMode;
        }

        private void StartUserCotation(GameObject p_playerGo)
        {
            foreach (XdeGenericPostureCotation l_xdeCotation in p_playerGo.GetComponentsInChildren<XdeGenericPostureCotation>())
            {
                l_xdeCotation.StartCotation();
            }
        }

        /// <summary>
        /// Stopping also resets each cotation, so the next start begins fresh.
        /// </summary>
        private void StopUserCotation(GameObject p_playerGo)
        {
            foreach (XdeGenericPostureCotation l_xdeCotation in p_playerGo.GetComponentsInChildren<XdeGenericPostureCotation>())
            {
                l_xdeCotation.StopCotation();
                l_xdeCotation.ResetCotation();
            }
        }
        
        #endregion // ERGO_MANAGEMENT

        /// <summary>
        /// Declared async void, so callers continue once the first await yields. Every
        /// XdeBehaviour, inactive ones included, is unregistered synchronously before that.
        /// Identities are then deactivated one after another.
        /// </summary>
        private async void DeactivateGameObjectAsync(GameObject p_go)
        {
            UCScene l_ucScene = (m_xdeScene as XdeBehaviour).UnityComponent as UCScene;

            if (l_ucScene == null)
            {
                Debug.LogError("UCScene is null");
                return;
            }

            foreach (XdeBehaviour l_behaviour in p_go.GetComponentsInChildren<XdeBehaviour>(true))
            {
                l_ucScene.Manager.UnRegisterComponent(l_behaviour.UnityComponent);
            }

            // Deactivate all Xde identities.
            XdeIdentity[] l_allIdentities = p_go.GetComponentsInChildren<XdeIdentity>(true);
            foreach (XdeIdentity l_identity in l_allIdentities)
            {
                await l_identity.DeactivateIdentityAsync();
            }
        }

        /// <summary>
        /// Runs alongside OnPlayerRemoved. For an entity with no scene part, GetPlayerCamera
        /// returns null and that null is passed to the inventory.
        /// </summary>
        private void OnEntitiesRemoved(IEnumerable<SceneEntity> p_event)
        {
            foreach (SceneEntity l_entity in p_event)
            {
                Camera l_camera = GetPlayerCamera(l_entity.ScenePart);
                m_application.SceneCameraManager.CameraInventory.RemoveCameraData(l_camera);
            }
        }
        
    }
}
