/*
 * Drives a local simulation server process and the client connection to it for a Unity scene.
 * Awake snapshots the shared client settings as JSON and fills in a default id and role, and
 * OnDestroy writes the snapshot back. ShouldRun's license check stores a signature that
 * GetArguments appends to the launch arguments. After the process starts, the client waits for the
 * simulation to report STOPPED, connects, and can then start physics, running the
 * BeforeStartPhysics hook first. Stopping halts physics and deactivates every root object of every
 * loaded scene.
 */
using System;
using System.Threading.Tasks;
using UnityEngine;
using Interact.Actors;
using Zenject;
using UnityEngine.SceneManagement;
using Interact.LicenseManager;
using RalmeTor.Core;
using XdeNetwork;

namespace Interact.Server
{
    public class XdeServer : AServer
    {
        [Inject] 
        private XsmSceneManager                  m_sceneManager;
        
        [Tooltip("Optional, if you leave this to null there will be no loading screen waiting physics to start")]
        [SerializeField] private SimulationLoadingScreen m_loadingScreenPrefab;

        [Tooltip("Check if you want physics to be active directly after server started. If you combine it with StartOnPlay it will start both server and physics when you enter play mode.")]
        [SerializeField] private bool   m_startPhysicsOnPlay        = false;

        private SimulationLoadingScreen m_loadingUi;

        /// <summary>
        /// Found once in Awake. IsPhysicsStarted, the connection and the physics calls all go
        /// through it.
        /// </summary>
        private XdeScene    m_xdeScene;
        private ConnectionSettings m_connectionSettings;
        private ClientDescription m_clientDescription;
        /// <summary>
        /// JSON snapshots of the shared client description and its connection settings, taken in
        /// Awake and restored in OnDestroy.
        /// </summary>
        private string      m_xdeConnectionSettingsBackup   = string.Empty;
        private string      m_xdeClientDescBackup           = string.Empty;
        /// <summary>
        /// Filled by IsLicenseValid. GetArguments throws while it is still empty, so the license
        /// check has to run before arguments are built.
        /// </summary>
        private string      m_signature                     = string.Empty;

        public bool AutoStartPhysics
        {
            get => m_startPhysicsOnPlay;
            set => m_startPhysicsOnPlay = value;
        }

        public bool IsMultiplayer { get; private set; }
        public bool IsClientConnected { get; private set; }
        public bool IsPhysicsStarted => m_xdeScene.SimulationState == SIMULATION_STATE.ACTIVE;


        /// <summary>
        /// Optional async hook awaited just before physics starts. An exception from it is logged
        /// as a warning, and physics starts anyway.
        /// </summary>
        public BeforeStartPhysicsHandler BeforeStartPhysics { get; set; }
        public delegate Task BeforeStartPhysicsHandler(XdeServer p_server);

        /// <summary>
        /// Read from the client description's connection on first access and cached after that.
        /// </summary>
        public ConnectionSettings ConnectionSettings
        {
            get
            {
                if (m_connectionSettings == null)
                {
                    m_connectionSettings = ClientDescription.connection;
                }

                return m_connectionSettings;
            }
        }

        public ClientDescription ClientDescription
        {
            get
            {
                if (m_clientDescription == null)
                {
                    // The as cast yields null when the settings' description is not a
                    // ClientDescription.
                    m_clientDescription = XdeNetwork.ClientSettings.getClientSettings().desc as ClientDescription;
                }

                return m_clientDescription;
            }
        }

        private void Awake()
        {
            // More than one PlayerInfo in the scene counts as multiplayer.
            IsMultiplayer = FindObjectsByType<PlayerInfo>(FindObjectsSortMode.None).Length > 1;

            m_xdeScene = FindFirstObjectByType<XdeScene>();
            // The snapshots are taken before the default id and role below are written into the
            // shared settings. OnDestroy therefore restores the values as they were before this
            // component changed them.
            m_xdeClientDescBackup = JsonUtility.ToJson(XdeNetwork.ClientSettings.getClientSettings().desc);
            m_xdeConnectionSettingsBackup = JsonUtility.ToJson(XdeNetwork.ClientSettings.getClientSettings().desc.connection);

            if (string.IsNullOrEmpty(ClientDescription.id))
            {
                ClientDescription.id = "player_1";
            }

            if (string.IsNullOrEmpty(ClientDescription.role))
            {
                ClientDescription.role = "player_1";
            }
        }

        protected override void OnDestroy()
        {
            base.OnDestroy();

            JsonUtility.FromJsonOverwrite(m_xdeClientDescBackup, XdeNetwork.ClientSettings.getClientSettings().desc);
            JsonUtility.FromJsonOverwrite(m_xdeConnectionSettingsBackup, XdeNetwork.ClientSettings.getClientSettings().desc.connection);
        }

        /// <summary>
        /// Runs only in play mode. It stops physics through the scene manager, then deactivates
        /// each root object of each loaded scene one at a time, awaiting each before the next.
        /// </summary>
        protected override async Task OnBeforeStopProcess()
        {
            if (Application.isPlaying)
            {
                await m_sceneManager.StopPhysic();

                int l_i = 0;

                // Call deactivate from XdeScene tools
                // Needed to deactivate items forcefully
                while (l_i < SceneManager.sceneCount)
                {
                    foreach(GameObject item in SceneManager.GetSceneAt(l_i).GetRootGameObjects())
                    {
                        await m_xdeScene.DeactivateGameObjectAsync(item, true);
                    }

                    ++l_i;
                }
            }
        }

        protected override Task OnAfterStopProcess()
        {
            IsClientConnected = false;

            return Task.CompletedTask;
        }

        public override Task OnBeforeStartProcess()
        {
            CreateLoadingScreen();

            return Task.CompletedTask;
        }

        public override async Task OnAfterStartProcess()
        {
            // Connects first, so that StartPhysics finds a connected client and starts physics at
            // once instead of deferring it.
            await ConnectToServer();

            if (AutoStartPhysics)
            {
                await StartPhysics();
            }
        }

        /// <summary>
        /// Returns at once if already connected. Otherwise it waits for the simulation to report
        /// STOPPED, subscribes a handler that sets IsClientConnected, starts the connection, and
        /// polls the flag every 100 ms with no timeout.
        /// </summary>
        public async Task ConnectToServer()
        {
            if (IsClientConnected)
            {
                return;
            }

            await WaitForServerOnline();

            m_xdeScene.OnServerConnection += ()=>
            {
                IsClientConnected = true;
                return Task.CompletedTask;
            };
            m_xdeScene.ConnectToServer(ClientDescription);

            while(!IsClientConnected)
            {
                await Task.Delay(100);
            }
        }

        /// <summary>
        /// Does nothing when physics is already active. With a connected client, the hook and
        /// physics run now. Otherwise a handler on OnServerConnection runs them on the first
        /// connection, and the l_deferredStartDone flag keeps later connection events from starting
        /// physics again.
        /// </summary>
        public async Task StartPhysics()
        {
            if (IsPhysicsStarted)
            {
                return;
            }

            if (IsClientConnected)
            {
                await TriggerHandlerAndStartPhysics();
            }
            else
            {
                bool l_deferredStartDone = false;
                m_xdeScene.OnServerConnection += async () => 
                {
                    if (l_deferredStartDone)
                    {
                        return;
                    }

                    l_deferredStartDone = true;
                    await TriggerHandlerAndStartPhysics();
                };
            }
        }

        public async Task StopPhysics()
        {
            if (!IsPhysicsStarted)
            {
                return;
            }
            
            await m_xdeScene.StopPhysicAsync();
        }

        /// <summary>
        /// Checks and manage the current license validity.
        /// </summary>
        private bool IsLicenseValid()
        {
            bool l_is_valid = false;
            if (Application.isEditor)
            {
                InteractLicenseManager.Instance.service.CheckLicense();

                l_is_valid = InteractLicenseManager.Instance.service.IsLicenseValid;

                string l_code;
                // The editor path asks the license service for a time-based code for the
                // run_server action and keeps it as the signature.
                InteractLicenseManager.Instance.service.GetTOTP("run_server", out l_code);
                m_signature = l_code;
            }
            else
            {
                string l_out_code;
                // Built players take both the validity and the code from LicenseSignature instead.
                l_is_valid = LicenseSignature.GetSignature(out l_out_code);
                m_signature = l_out_code;
            }
            return l_is_valid;
        }

        protected override bool ShouldRun()
        {
            return IsLicenseValid();
        }

        protected override string GetArguments()
        {
            // A primary client launches the process as host on the configured port and realm. Any
            // other client launches it as a client pointed at GetConnectionString.
            string l_args = (ClientDescription.isPrimary) ? GetHostArgs() : GetClientArgs();

            // The persistence folder sits beside Assets in the editor and under the data folder in
            // a build. A trailing slash is added inside the quotes.
            string l_persistencePath = (Application.isEditor) ? Application.dataPath + "/../.xde-persistence" : Application.dataPath + "/XDE/Persistence";
            l_args += " -P \"" + EscapeArgument(l_persistencePath) + "/\"";

            if (!string.IsNullOrEmpty(m_signature))
            {
                l_args += " --totp " + m_signature;
            }
            else 
            {
                throw new Exception("TOTP key was missing");
            }

            return l_args;
        }

        private string GetHostArgs()
        {
            return string.Format(" --port \"{0}\"", ConnectionSettings.serverPort) +
                   " --realm \"" + EscapeArgument(ConnectionSettings.serverRealm) + "\"" + 
                   " --location \"" + EscapeArgument(ConnectionSettings.location) + "\"";
        }

        private string GetClientArgs()
        {
            return "--server \"" + EscapeArgument(GetConnectionString()) + "\"" + 
                   " --location \"" + EscapeArgument(ConnectionSettings.location) + "\"";
        }

        /// <summary>
        /// Backslash-escapes double quotes so values stay inside the quoted argument; for example,
        /// a"b becomes a\"b. A null value passes through as null.
        /// </summary>
        private static string EscapeArgument(string p_value)
        {
            return p_value?.Replace("\"", "\\\"");
        }

        public string GetConnectionString()
        {
            string l_url = string.Empty;

            string l_protocolPrefix = (ConnectionSettings.useWss) ? "wss" : "ws";
            try
            {
                string l_authority = (string.IsNullOrEmpty(ConnectionSettings.userName)) ? "" : ConnectionSettings.password;

                UriBuilder l_uriBuilder = new UriBuilder(l_protocolPrefix, ConnectionSettings.serverAddress, ConnectionSettings.serverPort, "ws")
                {
                    UserName = ConnectionSettings.userName,
                    Password = l_authority
                };

                string l_realm = (string.IsNullOrEmpty(ConnectionSettings.serverRealm)) ? string.Empty : ConnectionSettings.serverRealm + "@";

                l_url = string.Format("{0}{1}", l_realm, l_uriBuilder.Uri);
            }
            catch (UriFormatException f_uriE)
            {
                Debug.LogError(f_uriE);
            }

            return l_url;
        }

        private async Task TriggerHandlerAndStartPhysics()
        {
            if (BeforeStartPhysics != null)
            {
                try
                {
                    await BeforeStartPhysics(this);
                }
                catch (Exception f_e)
                {
                    Debug.LogWarning("Crash occurred on executing delegate BeforeStartPhysics. Exception : \n" + f_e.Message +"\n" + f_e.StackTrace);
                }
            }

            await m_xdeScene.StartPhysicAsync();
        }

        private async Task WaitForServerOnline()
        {
            // Checks at least once after a 100 ms delay, then keeps polling until a scene manager
            // is injected and its simulation reports STOPPED.
            do 
            {
                await Task.Delay(100);
            }while (m_sceneManager == null || m_sceneManager.SimulationState != SIMULATION_STATE.STOPPED);
        }

        /// <summary>
        /// Does nothing without a prefab. The canvas camera is the last camera named UICam, or
        /// Camera.main when no camera has that name. Desktop players get a screen-space overlay
        /// canvas instead.
        /// </summary>
        private void CreateLoadingScreen()
        {
            if (m_loadingScreenPrefab == null)
            {
                return;
            }

            Camera l_camera = Camera.main;
            foreach (Camera camera in Camera.allCameras)
            {
                if (camera.gameObject.name.Equals("UICam"))
                {
                    l_camera = camera;
                }
            }

            m_loadingUi = Instantiate(m_loadingScreenPrefab);
            m_loadingUi.XdeServer = this;
            m_loadingUi.SceneManager = m_sceneManager;
            m_loadingUi.GetComponent<Canvas>().worldCamera = l_camera;
            m_loadingUi.GetComponent<Canvas>().planeDistance = 10f;

            if (l_camera != null && l_camera.transform.root.GetComponent<PlayerInfo>() != null &&
                l_camera.transform.root.GetComponent<PlayerInfo>().DisplayDevice == DisplayDevice.DESKTOP)
            {
                m_loadingUi.GetComponent<Canvas>().renderMode = RenderMode.ScreenSpaceOverlay;
            }
        }

        /// <summary>
        /// Returns false without starting when the license check fails. ShowConsole is overridden
        /// only for this start and is put back once InternalStartProcess completes.
        /// </summary>
        public async Task<bool> StartLocalServer(bool p_showConsole = false)
        {
            if (!ShouldRun())
            {
                Debug.LogError("Failed to validate license at start local server");
                return false;
            }

            var l_showConsole = this.ShowConsole;

            this.ShowConsole = p_showConsole;

            await InternalStartProcess();

            this.ShowConsole = l_showConsole;
            
            return true;
        }

        /// <summary>
        /// This is async void, so callers cannot await the stop or observe its exceptions.
        /// </summary>
        public async void StopLocalServer()
        {
            await StopProcess();
        }
    }
}
