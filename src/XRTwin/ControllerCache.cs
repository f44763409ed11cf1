using System;
using XRTwin.AppLogic.Scene;
using XRTwin.Data;
using XRTwin.Network;
using XRTwin.Physics.UI;
using XRTwin.Settings;

namespace XRTwin
{
    /// <summary>
    /// The scene's controllers, set in the main scene on the ApplicationController and handed to
    /// XRApplication.Init. The checker manager is added at start.
    /// </summary>
    [Serializable]
    public class ControllerCache
    {
        [NonSerialized] public CheckerManager checkerManager;
        public DesktopNavigation desktopNavigation;
        public PlayerController playerController;
        public SimulationController simulationController;
        public ScenarioController scenarioController;
        public SceneObjectController sceneController;
        public ReplayController replayController;
        public ResourceController resourceController;
        public ToolsController toolsController;
        public SettingsController settingsController;
        public NetworkEntitiesSynchronizer networkEntitySynchronizer;
        public CursorSkinController cursorSkinController;
        public MainWindowController mainWindowController;
        public XRTopBar topBar;
        public SceneSerializationController sceneSerializationController;
        public global::Network.CommsController commsController;
    }

    /// <summary>
    /// The network session's controllers, set in the main scene on the ApplicationController.
    /// </summary>
    [Serializable]
    public class NetworkControllerCache
    {
        public NetworkConnectionController connectionController;
        public NetworkLobbyController lobbyController;
    }
}
