/*
 * Wires the top bar, the menu commands and the application mode machine together for the life of
 * the scene. Awake builds the shared controllers. Start hooks the top bar and the mode machine's
 * Entered and Exited events, and OnEnable and OnDisable pair up the cursor, tool and
 * project-status subscriptions. Menu commands arrive through Validate and Execute. Validate allows
 * or blocks each command by network and application mode. Execute opens dialogs, web pages or the
 * log folder, or asks the application to switch mode. The m_enableSimulation flag is shared state:
 * Start sets it, reporting mode clears it, and Validate reads it for the start-simulation command.
 */
using System.IO;
using System.Linq;
using GARTATRO.RuntimeEditor;
using UnityEngine;
using Battlehub.RTCommon;
using UnityEngine.Events;
using RalmeTor.Studio;
using System.Diagnostics;
using XRTwin.UI.Scene;
using XRTwin.Data;
using Debug = UnityEngine.Debug;

namespace XRTwin
{

    public class ApplicationController : MonoBehaviour, ICommandHandler
    {
        /// <summary>
        /// Command identifiers: Commands exposes them, Validate and Execute match on them, and
        /// Start also hands the start and stop simulation ones to the simulation controller.
        /// </summary>
        private const string GOTOLAUNCHER_CMD = "gotolauncher";
        private const string GOTOSIMULATION_CMD = "gotosimulation";
        private const string STOPSIMULATION_CMD = "stopsimulation";
        private const string ABOUT_CMD = "about";
        private const string DOCUMENTATION_CMD = "gotodocumentation";
        private const string RELEASENOTE_CMD = "gotoreleasenote";

        private const string SHOWLOGFOLDER_CMD = "openlogfolder";

        // URLs
        public const string DOCUMENTATION_URL = "https://documentation.example/xrtwin/";
        /// <summary>
        /// Opened by the release-note command and passed to the About dialog together with the
        /// documentation address.
        /// </summary>
        private const string RELEASENOTE_URL = "https://documentation.example/xrtwin/changelog";

        [SerializeField]
        private XRApplication               m_application;
        [SerializeField]
        private XRTwinProjectManager        m_project;
        [SerializeField]
        private ControllerCache             m_controllerCache;
        [SerializeField]
        private NetworkControllerCache      m_networkControllerCache;
        [SerializeField]
        private XRNativeWindowController    m_applicationWindow;

        /// <summary>
        /// Runtime editor service resolved from the IOC container in Awake; only its cursor helper
        /// is used, and it goes to the cursor skin controller.
        /// </summary>
        private IRTE                        m_irte;
        private XRSceneView                 m_sceneView;
        private WarningManager              m_warningManager;

        // Simulation
        bool                                m_enableSimulation;
        
        /// <summary>
        /// Builds a new array on every read, so callers can't change the stored command set.
        /// </summary>
        public string[] Commands
        {
            get
            {
                return new string[]{
                    GOTOLAUNCHER_CMD,
                    GOTOSIMULATION_CMD,
                   STOPSIMULATION_CMD,
                   ABOUT_CMD,
                   DOCUMENTATION_CMD,
                   RELEASENOTE_CMD,
                   SHOWLOGFOLDER_CMD
                };
            }
        }

        /// <summary>
        /// Runs before OnEnable and Start, so the application and controllers those methods
        /// subscribe to are initialised here first. The checker manager is added to this GameObject
        /// and stored in the cache before Init receives that cache.
        /// </summary>
        private void Awake()
        {
            m_controllerCache.checkerManager = gameObject.AddComponent<CheckerManager>();

            m_application.Init(m_controllerCache, m_networkControllerCache);

            // init warning manager
            m_warningManager = new WarningManager(m_application);

            m_irte = IOC.Resolve<IRTE>();
            m_controllerCache.cursorSkinController.CursorHelper = m_irte.CursorHelper;

            m_application.ApplyUiAppearance(m_controllerCache.mainWindowController.transform);
        }

        /// <summary>
        /// Subscriptions made here last until OnDestroy, unlike the ones in OnEnable, which follow
        /// the component's enabled state.
        /// </summary>
        private void Start()
        {
            m_application.InitOctopclEngine();
            m_application.RegisterHandler(this);

            // subscribe screenshot function
            m_controllerCache.topBar.ScreenshotButton.onClick.AddListener(() => m_application.OnExecuteCommand("screenshot"));
           
            // A play-toggle change arrives as a bool: true asks for SIMULATION, false for DESIGN.
            m_controllerCache.topBar.ApplicationModeChanged += OnPlayButtonPressed;
            m_controllerCache.topBar.ApplicationModeChangedToLauncher += GoToLauncher;
            m_application.ApplicationModeMachine[XRApplicationMode.LAUNCHER].Entered += OnLauncherEntered;
            m_application.ApplicationModeMachine[XRApplicationMode.DESIGN].Entered += OnDesignEntered;
            m_application.ApplicationModeMachine[XRApplicationMode.SIMULATION].Entered += OnSimulationEntered;
            m_application.ApplicationModeMachine[XRApplicationMode.REPORTING].Entered += OnReportingEntered;
            m_application.ApplicationModeMachine[XRApplicationMode.REPORTING].Exited += OnReportingExited;
            // The machine entered the launcher in Awake (Init), before the subscription above, and before the main
            // window laid its default layout, whose scene view registered its camera: the launcher drops it again.
            m_application.SceneCameraManager.OnLauncherEnter();
            OnLauncherEntered();

            // CREATE task: makes the project folder and its subfolders (kept if they exist).
            m_project.CreateTask = new CreateXRTwinProjectTask(DesktopProjectManager.ProjectTask.CREATE, m_controllerCache.sceneController);

            // Simulation
            m_controllerCache.simulationController.SetSimulationCmd(GOTOSIMULATION_CMD, STOPSIMULATION_CMD);
            // The flag stays false until this line, so the start-simulation command is refused
            // before Start has run; OnReportingEntered and OnReportingExited toggle it afterwards.
            m_enableSimulation = true;

            // Window controller
            m_applicationWindow.InitializeWindowControl(m_controllerCache.sceneSerializationController, m_project);
        }

        /// <summary>
        /// Called once per frame so the application can poll for a debug-mode change.
        /// </summary>
        public void Update()
        {
            m_application.DetectAndFireDebugModeChange();
        }

        /// <summary>
        /// Each += here has a matching -= in OnDisable, so disabling and re-enabling the component
        /// doesn't stack duplicate handlers.
        /// </summary>
        private void OnEnable()
        {
            m_application.ApplicationModeMachine.CheckSimulationFailed += OnCheckSimulationSimulationFailed;
            
            // cursor events subscription
            m_application.NavigationController.OnOrbitalChanged += m_controllerCache.cursorSkinController.OnOrbitChange;
            m_application.NavigationController.OnPanChanged += m_controllerCache.cursorSkinController.OnPanChange;
            m_controllerCache.toolsController.ToolChanged += m_controllerCache.cursorSkinController.OnSelectedToolChange;

            // project
            m_project.ProjectStatusChanged += OnProjectStatusChanged;
        }

        private void OnDisable()
        {
            m_application.ApplicationModeMachine.CheckSimulationFailed -= OnCheckSimulationSimulationFailed;
            
            // cursor events subscription
            m_application.NavigationController.OnOrbitalChanged -= m_controllerCache.cursorSkinController.OnOrbitChange;
            m_application.NavigationController.OnPanChanged -= m_controllerCache.cursorSkinController.OnPanChange;
            m_controllerCache.toolsController.ToolChanged -= m_controllerCache.cursorSkinController.OnSelectedToolChange;

            // project
            m_project.ProjectStatusChanged -= OnProjectStatusChanged;
        }

        private void OnDestroy()
        { 
            m_controllerCache.topBar.ApplicationModeChanged -= OnPlayButtonPressed;
            m_controllerCache.topBar.ApplicationModeChangedToLauncher -= GoToLauncher;
            m_application.ApplicationModeMachine[XRApplicationMode.LAUNCHER].Entered -= OnLauncherEntered;
            m_application.ApplicationModeMachine[XRApplicationMode.DESIGN].Entered -= OnDesignEntered;
            m_application.ApplicationModeMachine[XRApplicationMode.SIMULATION].Entered -= OnSimulationEntered;
            m_application.ApplicationModeMachine[XRApplicationMode.REPORTING].Entered -= OnReportingEntered;
            m_application.ApplicationModeMachine[XRApplicationMode.REPORTING].Exited -= OnReportingExited;
            m_application.UnregisterHandler(this);
        }
        
        /// <summary>
        /// Stop simulation is allowed only in SOLO network mode, start simulation only while
        /// m_enableSimulation is true, and go-to-launcher follows CanGoToLauncher for the current
        /// mode. Every other command, unknown ones included, is allowed.
        /// </summary>
        public bool Validate(MenuItemValidationArgs p_args)
        {
            switch (p_args.Command)
            {
                case STOPSIMULATION_CMD:
                    return (m_application.CurrentNetworkMode == NetworkMode.SOLO);
                case GOTOSIMULATION_CMD:
                    return m_enableSimulation;
                case GOTOLAUNCHER_CMD:
                    return CanGoToLauncher(m_application.ApplicationModeMachine.CurrentState.Mode, m_application.CurrentNetworkMode);

                default:
                    return true;   
            }
        }
        
        /// <summary>
        /// Simulation commands only request a mode switch; the top bar is updated by the Entered
        /// handlers below when the mode changes. Unknown commands fall through and do nothing.
        /// </summary>
        public async void Execute(string p_cmd)
        {
            switch (p_cmd)
            {
                case GOTOLAUNCHER_CMD:
                    GoToLauncher();
                    break;
                case ABOUT_CMD:
                    OpenAboutDialog();
                    break;
                case RELEASENOTE_CMD:
                    Application.OpenURL(RELEASENOTE_URL);
                    break;
                case DOCUMENTATION_CMD:
                    Application.OpenURL(DOCUMENTATION_URL);
                    break;
                case SHOWLOGFOLDER_CMD:
                    OpenLogsFolder();
                    break;
                // Simulation
                case GOTOSIMULATION_CMD:
                    m_application.SwitchMode(XRApplicationMode.SIMULATION);
                    break;
                case STOPSIMULATION_CMD:
                    m_application.SwitchMode(XRApplicationMode.DESIGN);
                    break;

            }
        }

        #region Project

        /// <summary>
        /// Inverts the dirty flag, so a dirty project shows on the top bar as not saved.
        /// </summary>
        private void OnProjectStatusChanged(bool p_isDirty)
        {
            m_controllerCache.topBar.IsProjectSaved = !p_isDirty;
        }

        #endregion


        #region Buttons Callback

        /// <summary>
        /// Creates the dialog from the category named by the command and passes both addresses to
        /// its first AboutDialog content.
        /// </summary>
        private void OpenAboutDialog()
        {
            Dialog dialog = m_application.WindowManager.CreateDialogWindow(ABOUT_CMD);
            AboutDialog page = dialog.GetDialogContent<AboutDialog>().FirstOrDefault();
            page.Init(
                RELEASENOTE_URL,
                DOCUMENTATION_URL);
        }

        /// <summary>
        /// Opens the system file explorer on the log folder with the log file selected. The folder
        /// is checked first, so a missing folder logs an error and starts no process.
        /// </summary>
        private void OpenLogsFolder()
        {
            string logFilePath = GetLogsPath();

            if (string.IsNullOrEmpty(logFilePath))
            {
                return;
            }

            string folderPath = Path.GetDirectoryName(logFilePath);

            if (!Directory.Exists(folderPath))
            {
                Debug.LogError("Log folder path doesn't exist : " + folderPath, gameObject);
                return;
            }

            // The select argument takes a Windows path, so forward slashes are turned into
            // backslashes; for example C:/Data/Player.log becomes C:\Data\Player.log.
            string filePath = logFilePath.Replace("/", @"\");

            ProcessStartInfo processStartInfo = new ProcessStartInfo
            {
                FileName = "explorer.exe",
                Arguments = "/select," + filePath,
                UseShellExecute = true
            };

            Process process = new Process
            {
                StartInfo = processStartInfo
            };

            process.Start();
        }

        /// <summary>
        /// Joins Unity's persistent data path with the name Player.log to form the player log path.
        /// </summary>
        private string GetLogsPath()
        {
            string filePath = Path.Combine(Application.persistentDataPath, "Player.log");

            if (string.IsNullOrEmpty(filePath))
            {
                Debug.LogError("Log file path is empty.", gameObject);
            }

            return filePath;
        }

        /// <summary>
        /// Only acts in SOLO network mode; in any other mode it logs an error and leaves the mode
        /// unchanged.
        /// </summary>
        private void OnPlayButtonPressed(bool p_state)
        {

            if (m_application.CurrentNetworkMode != NetworkMode.SOLO)
                {
                    Debug.LogError("This n\"OnapplicationModeChangedn\" shouldn't be called on networking mode");
                    return;
                }
                m_application.SwitchMode(p_state ? XRApplicationMode.SIMULATION : XRApplicationMode.DESIGN);
            }

        /// <summary>
        /// Raised when the mode machine refuses to start a simulation. The play toggle is set back
        /// to off so it matches the mode that stayed active, and then the reason is shown in a
        /// warning dialog.
        /// </summary>
        private void OnCheckSimulationSimulationFailed(string p_message)
        {
            // set the play button to false
            m_controllerCache.topBar.SetPlayButton(false);

            // warning message
            m_warningManager.OpenWarningDialog(
				m_application.IconLibrary.FetchDialog("warning").icon,
                "Warning !",
                "Cannot start simulation.",
                p_message,
                "OK");
        }

        #endregion
        
        
        #region ApplicationMode
        
        /// <summary>
        /// Resets the navigation configuration and loads the launcher into the main window; the
        /// cast expects the window manager to be a MainWindow.
        /// </summary>
        private void OnLauncherEntered()
        {
            m_application.NavigationController.Configuration.Reset();
            ((MainWindow)m_application.WindowManager).LoadLauncher();
        }

        /// <summary>
        /// Expects a current project to be loaded, because its metadata name is shown on the top
        /// bar.
        /// </summary>
        private void OnDesignEntered()
        {
            m_controllerCache.topBar.SetDesignButtons(m_project.CurrentProject.Metadata.Name);
        }

        /// <summary>
        /// Counts connected users from the client registry. CanGoToLauncher is asked with
        /// SIMULATION, so it returns false in every network mode and the home button is never
        /// interactable here.
        /// </summary>
        private void OnSimulationEntered()
        {
            int numberOfUsers = m_application.NetworkDataModel.ReadOnlyClientRegistry.Count;
            m_controllerCache.topBar.SetSimulationButtons(m_application.CurrentNetworkMode, m_project.CurrentProject.Metadata.Name, numberOfUsers, CanGoToLauncher(XRApplicationMode.SIMULATION, m_application.CurrentNetworkMode), m_controllerCache.commsController);
        }

        /// <summary>
        /// Blocks the start-simulation command until OnReportingExited allows it again.
        /// </summary>
        private void OnReportingEntered()
        {
            m_enableSimulation = false;
            m_controllerCache.topBar.SetReportingButtons(m_project.CurrentProject.Metadata.Name);
        }

        private void OnReportingExited()
        {
            m_enableSimulation = true;
        }

        /// <summary>
        /// Going to the launcher is allowed only in SOLO network mode and outside SIMULATION. For
        /// example, SOLO with DESIGN gives true, SOLO with SIMULATION gives false, and HOST with
        /// DESIGN gives false.
        /// </summary>
        private bool CanGoToLauncher(XRApplicationMode p_applicationState, NetworkMode p_networkMode)
        {
            if (p_networkMode != NetworkMode.SOLO || p_applicationState == XRApplicationMode.SIMULATION)
                return false;
            else
                return true;
        }

        /// <summary>
        /// Asks for confirmation, then runs the chosen action only when the dialog is accepted. The
        /// texts, icon, dialog category and action depend on the current mode; LAUNCHER and any
        /// other unlisted mode return without a dialog.
        /// </summary>
        private void GoToLauncher()
        {
			string dialogCategory = "warning";
            string headerText = "Warning !";
            Sprite icon = null;
            string warningMessage = "";
            string detailMessage = "";
            string acceptText = "";
            System.Action<DialogContent> closeAction;

            switch (m_application.ApplicationModeMachine.CurrentState.Mode)
            {
                // Leave project in DESIGN
                case XRApplicationMode.DESIGN:
                    {
                        warningMessage = "You are about to leave the current project.\nDon't forget to save it to avoid losing unsaved changes.";
                        icon = m_application.IconLibrary.FetchDialog("warning").icon;
                        acceptText = "Leave project";
                        closeAction = (p_dialog) => 
                        {
                            m_application.SwitchMode(XRApplicationMode.LAUNCHER);
                        };

                        break;
                    }

                // Leave Replay mode
                case XRApplicationMode.REPORTING:
                    {
                        warningMessage = "You are about to leave the reporting mode";
                        icon = m_application.IconLibrary.FetchDialog("warning").icon;
                        acceptText = "Leave";
                        closeAction = (p_dialogContent) =>
                        {
                            // Leaving reporting is handed to the replay controller instead of
                            // switching mode here.
                            m_controllerCache.replayController.ExitReportingMode();
                        };

                        break;
                    }

                // Simulation
                case XRApplicationMode.SIMULATION:
                    {
                        // In SOLO no dialog is shown; the session texts below apply only to HOST
                        // and CLIENT.
                        if (m_application.CurrentNetworkMode == NetworkMode.SOLO)
                        {
                            return;
                        }

						dialogCategory = "confirmation-destructive";
                        // HOST gets the close-session texts, and any other non-SOLO mode, such as
                        // CLIENT, gets the leave-session texts.
                        if (m_application.CurrentNetworkMode == NetworkMode.HOST)
                        {
                            icon = null;
                            headerText = "Close session";
                            warningMessage = "Are you sure you want to close the group session?";
                            detailMessage = "All viewers that are currently logged in\nthe group session will be disconnected";
                            acceptText = "Close session";
                        }
                        else
                        {
                            icon = null;
                            headerText = "Leave session";
                            warningMessage = "Are you sure you want to leave?";
                            detailMessage = "You will be disconnected from\nthe group session";
                            acceptText = "Leave session";
                        }
                        // The switch to LAUNCHER is awaited before the network mode goes back to
                        // SOLO, so the two steps run in that order.
                        closeAction = async (p_dialog) => 
                        {
                            await m_application.SwitchMode(XRApplicationMode.LAUNCHER);
                            await m_application.SwitchNetworkMode(NetworkMode.SOLO);
                        };

                        break;
                    }
                default: return;
            }

            // Every path that reaches here has set closeAction, because the default case and the
            // SOLO simulation case return early.
            Dialog dialog = m_application.WindowManager.CreateDialogWindow(dialogCategory);
            dialog.HeaderText = headerText;
            WarningDialog content = dialog.GetDialogContent<WarningDialog>().FirstOrDefault();
            content.Init(icon, acceptText, "Cancel", warningMessage, detailMessage);
            // The action is attached to Accepted only, so the mode change happens only when the
            // user confirms.
            content.Accepted += closeAction;
        }
        #endregion
    }
}
