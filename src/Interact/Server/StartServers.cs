/*
 * Sets up the simulation client's description and connection settings, then launches the child
 * AServer components in order. In single-player mode Start does the setup and launch at once. In
 * multiplayer mode it mutes every audio listener and waits for a player to be picked in a pop-up,
 * and that pop-up's onPlayerSelected event resumes the same path. Command-line arguments are
 * applied after either setup, so they override it. In Awake the XdeServer is given
 * BeforeStartPhysics as a callback, which prepares scene bodies, cullers and audio before physics
 * runs.
 */
using System;
using System.Diagnostics;
using System.Linq;
using System.Threading.Tasks;

using UnityEngine;

using Interact.UserManagement;
using Interact.Simulation;
using RalmeTor.Core;
using XdeNetwork;

namespace Interact.Server
{
    public class StartServers : MonoBehaviour
    {
        [SerializeField]
        private XdeServer m_xdeServer;
        [SerializeField]
        private StartXr m_startXr;
        /// <summary>
        /// Set only in multiplayer mode. Its root object is destroyed once a player is chosen.
        /// </summary>
        private UserSelector m_playerSelectionPopUp;

        public XdeServer XdeServer { get => m_xdeServer; }

        /// <summary>
        /// Registered in Awake so the callback is already in place before Start can launch any
        /// server.
        /// </summary>
        private void Awake()
        { m_xdeServer.BeforeStartPhysics = BeforeStartPhysics; }

        private void Start()
        {
            if (m_xdeServer.IsMultiplayer)
            {
                DisableAudioListeners();
                ShowPlayerSelectionPopUp();
            }
            else
            {
                SetupXdeSinglePlayer(XdeServer);
                AutoStartServers();
            }
        }

        private async void AutoStartServers()
        {
            // Collects the auto-start child servers other than the XdeServer, which is handled
            // separately so that it starts first. The query is lazy and only runs when the loop
            // below enumerates it.
            var l_servers = gameObject.GetComponentsInChildren<AServer>().Where(p_s => p_s.AutoStart && p_s != XdeServer);

            bool l_autoStartPhysics = XdeServer.AutoStartPhysics;
            // The physics flag is cleared while the servers start and restored afterwards. Physics
            // is then started here explicitly, after the XdeServer and every other auto-start
            // server have been awaited one after another.
            XdeServer.AutoStartPhysics = false;
            if (XdeServer.AutoStart)
            { await StartServer(XdeServer); }

            foreach (var l_server in l_servers)
            { await StartServer(l_server); }

            XdeServer.AutoStartPhysics = l_autoStartPhysics;

            // Physics starts only when the XdeServer auto-starts and its flag was set before this
            // method ran. For example, AutoStart true with the flag false leaves physics
            // unstarted.
            if (XdeServer.AutoStart && l_autoStartPhysics)
            {
                XdeServer.AutoStartPhysics = true;
                await XdeServer.StartPhysics();
            }
        }

        private void DisableAudioListeners()
        {
            // Multiplayer waits for a player to be selected, so every listener stays muted until
            // the chosen player's listener is enabled again.
            AudioListener[] l_audioListeners = FindObjectsByType<AudioListener>(FindObjectsSortMode.None);
            foreach (AudioListener l_audioListener in l_audioListeners)
            { l_audioListener.enabled = false; }
        }

        private void ShowPlayerSelectionPopUp()
        {
            GameObject l_userSelectionPanel = (GameObject)Instantiate(Resources.Load("SimulationUI/PlayerSelectionPopUp"));
            // The UserSelector receives the scene's PlayerInfo list and this manager, and reports
            // the choice through onPlayerSelected.
            m_playerSelectionPopUp = l_userSelectionPanel.GetComponent<UserSelector>();
            m_playerSelectionPopUp.PlayerInfos = FindObjectsByType<PlayerInfo>(FindObjectsSortMode.None);
            m_playerSelectionPopUp.ServerManager = this;
            m_playerSelectionPopUp.onPlayerSelected += OnPlayerSelected;
        }

        private async void OnPlayerSelected(User p_user, UserConnectionSettings p_settings)
        {
            // AutoStartServers returns void, so the XR start for an HMD display does not wait for
            // the servers to finish starting.
            if (m_playerSelectionPopUp) { Destroy(m_playerSelectionPopUp.transform.root.gameObject); }
            SetupXdeMultiplayer(m_xdeServer, p_user, p_settings);
            AutoStartServers();
            if(p_user.Display == Interact.Actors.DisplayDevice.HMD)
            { await m_startXr.StartOpenXr(); }
        }

        /// <summary>
        /// Method to start a server and inform in the console if it was successful
        /// </summary>
        /// <param name="p_server">The server to start</param>
        /// <returns>True if started, false otherwise</returns>
        public async Task<bool> StartServer(AServer p_server)
        {
            // A non-primary XdeServer joins a session hosted elsewhere, so no local process is
            // launched and only its start hooks run. A second attempt while it is connected is
            // refused.
            if (p_server is XdeServer l_xdeServer && !l_xdeServer.ClientDescription.isPrimary)
            {
                if (l_xdeServer.IsClientConnected)
                {
                    UnityEngine.Debug.LogError($"[INTERACT] Client {l_xdeServer.name} is already connected.");
                    return false;
                }

                await l_xdeServer.OnBeforeStartProcess();
                await l_xdeServer.OnAfterStartProcess();
                return true;
            }

            // Any other server is refused while its process is still running. Otherwise
            // StartProcess returns false only when ShouldRun fails.
            if (p_server.IsStarted)
            {
                UnityEngine.Debug.LogError($"[INTERACT] Server {p_server.name} is already started.");
                return false;
            }

            return await p_server.StartProcess();
        }

        /// <summary>
        /// Method to stop a server and inform in the console if it was successful
        /// </summary>
        /// <param name="p_server">The server to stop</param>
        /// <returns>True if stopped, false otherwise</returns>
        public async Task<bool> StopServer(AServer p_server)
        {
            // IsStarted is true only while a process object exists and has not exited, so a server
            // whose process has already exited is refused here.
            if (!p_server.IsStarted)
            {
                UnityEngine.Debug.LogError($"[INTERACT] Server {p_server.name} is not started.");
                return false;
            }

            await p_server.StopProcess();
            return true;
        }

        private async Task BeforeStartPhysics(XdeServer p_server)
        {
            // Bodies are cycled only in single-player mode. Cullers, listeners and the joint check
            // run in both modes.
            if(!p_server.IsMultiplayer) await ActivateXdeObjects();
            ActivateCullers();
            EnableAudioListeners(p_server);

            CheckForStaticJoints();
        }

        private void CheckForStaticJoints()
        {
            XdeJoint[] l_joints = FindObjectsByType<XdeJoint>(FindObjectsSortMode.None);
            foreach (XdeJoint l_joint in l_joints)
            {
                // Only a warning is logged and the joint is left as it is. A subclass of
                // XdeFixedJoint also triggers the warning because the type comparison is exact.
                if(l_joint.gameObject.isStatic && l_joint.GetType() != typeof(XdeFixedJoint))
                {
                    UnityEngine.Debug.LogWarning($"{l_joint.gameObject.name} has a non-fixed joint attached to a static object. This will not work in the simulation.");
                }
            }
        }

        /// <summary>
        /// Before starting XDE, we need to activate the objects in the scene that have an XdeRigidBody
        /// </summary>
        private async Task ActivateXdeObjects()
        {
            XdeScene l_xdeScene = InteractPhysicsManager.Instance.XdeScene;
            // Inactive objects are included, so every body in the scene is deactivated (awaited)
            // and then activated again, one at a time.
            XdeRigidBody[] l_bodies = FindObjectsByType<XdeRigidBody>(FindObjectsInactive.Include, FindObjectsSortMode.None);
            foreach (XdeRigidBody l_body in l_bodies)
            {
                await l_xdeScene.DeactivateGameObjectAsync(l_body.gameObject, true);
                l_xdeScene.ActivateGameObject(l_body.gameObject);
            }
        }

        /// <summary>
        /// Before starting XDE, we need to cull the out of range objects
        /// </summary>
        public void ActivateCullers()
        {
            XdeNetworkCuller[] l_outOfRangeObjects = FindObjectsByType<XdeNetworkCuller>(FindObjectsSortMode.None);
            foreach (XdeNetworkCuller l_outOfRange in l_outOfRangeObjects)
            { if (!l_outOfRange.cullAtAwake) l_outOfRange.Cull(); }
        }

        private void EnableAudioListeners(XdeServer p_server)
        {
            ClientDescription l_clientDescription = p_server.ClientDescription;

            // The id must split into exactly two parts on '_'. For example, "player_2" gives
            // ["player","2"], so user id 2 results and only the PlayerInfo with PlayerId 2 keeps
            // its listener enabled. "player_1_b" splits into three parts, so an error is logged
            // and the listeners are left unchanged.
            if (l_clientDescription.id.Split("_").Length != 2)
            {
                UnityEngine.Debug.LogError($"[INTERACT] Invalid player id {l_clientDescription.id} - expected format is player_#. Simulation may not work as expected.");
                return;
            }

            int l_userId = int.Parse(l_clientDescription.id.Split("_")[1]);

            PlayerInfo[] l_infos = FindObjectsByType<PlayerInfo>(FindObjectsSortMode.None);
            foreach (var l_info in l_infos)
            {
                AudioListener l_listener = l_info.GetComponentInChildren<AudioListener>();
                // Players without an AudioListener child are skipped.
                if (l_listener)
                { l_listener.enabled = l_info.PlayerId == l_userId; }
            }
        }

        /// <summary>
        /// This method kill all run_server and run_art_server process lefted running from a previous crashed
        /// simulation
        /// </summary>
        public static void KillPersistentProcesses()
        {
            // Every running process with each of the three names is killed, whoever started it.
            var l_serverProcesses = Process.GetProcessesByName("run_server");
            foreach (var l_process in l_serverProcesses) l_process.Kill();

            var l_artServerProcesses = Process.GetProcessesByName("run_art_server");
            foreach (var l_process in l_artServerProcesses) l_process.Kill();

            var l_opitrackServerProcesses = Process.GetProcessesByName("run_optitrack_server");
            foreach (var l_process in l_opitrackServerProcesses) l_process.Kill();
        }

        private static void SetupXdeSinglePlayer(XdeServer p_server)
        {
            // Single player defaults to the primary client with id and role "player_1".
            // Command-line arguments can still demote it or replace the id and role.
            p_server.ClientDescription.isPrimary = true;
            p_server.ClientDescription.id = "player_1";
            p_server.ClientDescription.role = "player_1";
            SetupClientFromCommandArgs(p_server);
        }

        private static void SetupXdeMultiplayer(XdeServer p_server, User p_user, UserConnectionSettings p_settings)
        {
            // Primary status follows Identifier, while the id string uses UniqueId. For example,
            // Identifier 1 with UniqueId 5 gives a primary client whose id and role are
            // "player_5".
            p_server.ClientDescription.isPrimary = p_user.Identifier == 1;
            string l_playerId = $"player_{p_user.UniqueId}";
            p_server.ClientDescription.id = l_playerId;
            p_server.ClientDescription.role = l_playerId;

            if (!p_server.ClientDescription.isPrimary)
            { UnityEngine.Debug.Log("Multiplayer simulation starting, waiting for host ..."); }

            p_server.ConnectionSettings.serverAddress = p_settings.Host;
            p_server.ConnectionSettings.location = p_settings.Path;
            p_server.ConnectionSettings.serverRealm = p_settings.Realm;
            // LOCAL_MULTIPLAYER parses the configured port text and turns WSS off. CLIENT picks
            // port 443 when secure and 80 otherwise. Any other mode leaves the port and WSS as
            // they were.
            if (p_settings.NetworkMode == NetworkMode.LOCAL_MULTIPLAYER)
            {
                p_server.ConnectionSettings.serverPort = int.Parse(p_settings.Port);
                p_server.ConnectionSettings.useWss = false;
            }
            else if (p_settings.NetworkMode == NetworkMode.CLIENT)
            {
                bool l_useWSS = p_settings.UseSecure;
                p_server.ConnectionSettings.serverPort = p_settings.UseSecure ? 443 : 80;
                p_server.ConnectionSettings.useWss = l_useWSS;
            }

            int l_playerLayer = LayerMask.NameToLayer("Default");

            // The local player, whose PlayerId equals Identifier, gets its listener enabled again.
            // Every other player's skinned meshes are moved to the Default layer.
            foreach (PlayerInfo l_info in FindObjectsByType<PlayerInfo>(FindObjectsSortMode.None))
            {
                if (l_info.PlayerId == p_user.Identifier)
                { l_info.GetComponentInChildren<AudioListener>().enabled = true; }
                else
                {
                    foreach (SkinnedMeshRenderer l_renderer in l_info.GetComponentsInChildren<SkinnedMeshRenderer>())
                    { l_renderer.gameObject.layer = l_playerLayer; }
                }
            }

            // Applied last so that command-line values override the pop-up settings.
            SetupClientFromCommandArgs(p_server);
        }

        private static void SetupClientFromCommandArgs(XdeServer p_server)
        {
            string[] l_commands = System.Environment.GetCommandLineArgs();
            // Every argument is tested against every option by substring, so one argument can set
            // several fields. Values are taken after the last '='.
            foreach (string l_command in l_commands)
            {
                if (l_command.Contains("-slave"))
                {
                    UnityEngine.Debug.LogWarning("-slave is deprecated, use -client or -replica instead");
                }
                // Any one of these three flags demotes this instance from primary, even after a
                // setup that made it primary.
                if (l_command.Contains("-slave") || l_command.Contains("-client") || l_command.Contains("-replica"))
                {
                    p_server.ClientDescription.isPrimary = false;
                }

                if (l_command.Contains("-id"))
                {
                    int l_equalPos = l_command.LastIndexOf("=", StringComparison.Ordinal);
                    if (l_equalPos != -1)
                    { p_server.ClientDescription.id = l_command.Substring(l_equalPos + 1); }
                }
                if (l_command.Contains("-role"))
                {
                    int l_equalPos = l_command.LastIndexOf("=", StringComparison.Ordinal);
                    if (l_equalPos != -1)
                    { p_server.ClientDescription.role = l_command.Substring(l_equalPos + 1); }
                }
                // For example, "-server=host:9000" has '=' at index 7 and ':' at index 12, so the
                // address is the 4 characters "host" and the port is 9000.
                if (l_command.Contains("-server"))
                {
                    int l_equalPos = l_command.LastIndexOf("=", StringComparison.Ordinal);
                    int l_separator = l_command.LastIndexOf(":", StringComparison.Ordinal);
                    p_server.ConnectionSettings.serverAddress = l_command.Substring(l_equalPos + 1, l_separator - l_equalPos - 1);
                    p_server.ConnectionSettings.serverPort = int.Parse(l_command.Substring(l_separator + 1));
                }
                if (l_command.Contains("-location"))
                {
                    p_server.ConnectionSettings.location = l_command.Substring(l_command.LastIndexOf("=", StringComparison.Ordinal) + 1);
                }
                if (l_command.Contains("-realm"))
                {
                    p_server.ConnectionSettings.serverRealm = l_command.Substring(l_command.LastIndexOf("=", StringComparison.Ordinal) + 1);
                }
            }
        }

        private void Reset()
        {
            // Unity calls Reset in the editor when the component is added or reset, which fills
            // the reference from a child object.
            m_xdeServer = GetComponentInChildren<XdeServer>();
        }
    }
}
