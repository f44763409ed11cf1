/*
 * Drives the lobby side of a networked session: host registration, client admission, removal of
 * leaving members, chat relay, and moving everyone into the shared scene. When a client connects,
 * the host sends it a targeted RPC to check that it has the session's project. The client then
 * stores its session and confirms back with its own data. When the host starts loading a scene,
 * every other registered client is told to open that project, and each peer reports its loaded
 * state through UpdateSelfClientData. Broadcast target lists are drawn from the client registry
 * and exclude OwnerClientId.
 */
namespace XRTwin.Network
{
    using System;
    using System.Linq;
    using GARTATRO.RuntimeEditor;
    using Unity.Netcode;
    using UnityEngine;

    using CommsController = global::Network.CommsController;

    public partial class NetworkLobbyController : NetworkBehaviour, INetworkController, ICommandHandler
    {
        /// <summary>
        /// These are the command names this handler answers. Commands exposes all four, and
        /// Validate and Execute compare against them.
        /// </summary>
        private const string START_COLLAB_CMD = "startcollab";
        public const string SEND_LOBBY_MESSAGE_CMD = "sendlobbymessage";
        public const string CREATESESSION_CMD = "createsession";
        private const string JOINSESSION_CMD = "joinsession";

        [Header("Project references")] [SerializeField]
        private XRApplication m_application;

        [SerializeField] private XRTwinProjectManager m_projectManager;

        [Header("Scene references")] [SerializeField]
        private SimulationController m_simulationController;

        [SerializeField] private NetworkConnectionController m_connectionController;
        [SerializeField] private global::XRTwin.AppLogic.Scene.SceneSerializationController m_sceneSerializationController;
        [SerializeField] private CommsController m_commsController;

        private NetworkDataModel m_networkDataModel;
        private NetworkDialogService m_networkDialogService;
        private GARTATRO.RuntimeEditor.Dialog m_lobbyDialog;

        public NetworkDataModel NetworkDataModel
        {
            get => m_networkDataModel;
            set => m_networkDataModel = value;
        }

        /// <summary>
        /// Builds a new array on each read.
        /// </summary>
        public string[] Commands => new[] { START_COLLAB_CMD, SEND_LOBBY_MESSAGE_CMD, CREATESESSION_CMD, JOINSESSION_CMD };

        /// <summary>
        /// Registers with the application and hooks the network-mode entry events. OnDestroy undoes
        /// the same three subscriptions, so the two lists must be kept in step.
        /// </summary>
        private void Start()
        {
            m_networkDialogService = new NetworkDialogService(m_application);
            m_application.RegisterHandler(this);
            m_application.RegisterNetworkController(this);

            m_application.NetworkModeMachine[NetworkMode.CLIENT].Entered += ClientEntered;
            m_application.NetworkModeMachine[NetworkMode.HOST].Entered += HostEntered;
            m_application.NetworkModeMachine[NetworkMode.DISCONNECTING].Entered += DisconnectingEntered;
        }

        private void OnDestroy()
        {
            m_application.NetworkModeMachine[NetworkMode.CLIENT].Entered -= ClientEntered;
            m_application.NetworkModeMachine[NetworkMode.HOST].Entered -= HostEntered;
            m_application.NetworkModeMachine[NetworkMode.DISCONNECTING].Entered -= DisconnectingEntered;
        }

        /// <summary>
        /// Server connection events are only listened to while the component is enabled.
        /// </summary>
        private void OnEnable()
        {
            m_connectionController.ServerEvent.ClientConnected += ClientConnected;
            m_connectionController.ServerEvent.ClientDisconnected += ClientDisconnected;
        }

        private void OnDisable()
        {
            m_connectionController.ServerEvent.ClientConnected -= ClientConnected;
            m_connectionController.ServerEvent.ClientDisconnected -= ClientDisconnected;
        }

        public override void OnNetworkSpawn()
        {
            // Only the host reacts to scene loading, because it is the one telling clients what to
            // open. Additive client sync mode makes synchronized scenes load alongside the scenes
            // a client already has.
            if (IsHost)
            {
                m_sceneSerializationController.SceneLoading += OnStartSceneLoading;
                NetworkManager.Singleton.SceneManager.SetClientSynchronizationMode(UnityEngine.SceneManagement.LoadSceneMode.Additive);
            }

            m_sceneSerializationController.SceneLoaded += OnSceneLoaded;
        }

        public override void OnNetworkDespawn()
        {
            if (IsHost)
                m_sceneSerializationController.SceneLoading -= OnStartSceneLoading;

            // Clears the shared data model when this object leaves the network.
            m_networkDataModel.Reset();
            m_sceneSerializationController.SceneLoaded -= OnSceneLoaded;
        }

        #region server client events

        private void ClientConnected(ulong p_clientId, bool p_isHost)
        {
            // The host's own connection skips the compatibility check and is registered at once,
            // using the session's name and device and the first available color.
            if (p_isHost)
            {
                //Add host to client registry
                m_networkDataModel.ClientRegistry.AddClient(p_clientId, new ClientData
                    { name = m_networkDataModel.Session.identification.name, displayDevice = m_networkDataModel.Session.identification.device, color = m_networkDataModel.ColorProvider.GetFirstAvailable().Ref });
                return;
            }

            // Any other client receives the project id through an RPC addressed to it alone.
            var target = CreateTargetParams(p_clientId);
            CheckSceneCompatibilityClientRpc(m_networkDataModel.Project, target);
        }

        /// <summary>
        /// Runs on the joining client only. The project folder is rescanned before the lookup so
        /// that the current project list is checked. A missing project disconnects with
        /// CLIENT_SCENE_MISMATCH and nothing is confirmed.
        /// </summary>
        [ClientRpc]
        private void CheckSceneCompatibilityClientRpc(string p_guid, ClientRpcParams p_clientRpcParams = default)
        {
            ((DesktopProjectManager)m_projectManager).UpdateProjectFolder();

            if (!((DesktopProjectManager)m_projectManager).Projects.Contains(p_guid))
            {
                Debug.LogError($"[XRTwinNetwork] Join a session with missing scene {p_guid}.");
                m_connectionController.Disconnect(true, Error.Code.CLIENT_SCENE_MISMATCH);
                return;
            }

            //Save identification
            var session = new Session()
            {
                identification = new() { id = NetworkManager.LocalClientId },
                validation = new() { project = p_guid }
            };
            // Keeps the local client id and the project id for this session.
            m_connectionController.StashSessionData(session);

            //Change project as compatibility is confirmed
            m_projectManager.CurrentProjectID = p_guid;

            // The color is sent as an empty string in the confirmation.
            var payload = new ClientDataPayload(new ClientData() { name = m_networkDataModel.Session.identification.name, displayDevice = m_networkDataModel.Session.identification.device, color = string.Empty });
            
            //Ready for session
            ConfirmUserJoinServerRpc(payload);
        }

        private void ClientDisconnected(ulong p_clientId)
        {
            //Check if client is registerd -> otherwise early return
            if (!m_networkDataModel.ClientRegistry.HasClientConnected(p_clientId))
                return;

            //Remove client from list
            m_networkDataModel.ClientRegistry.RemoveClient(p_clientId);

            // The target list is read after the removal, so the departed client is not messaged.
            // For example, with ids 0, 1 and 2 and owner 0, when client 2 leaves, only client 1 is
            // targeted.
            var target = CreateBroadcastParams(m_application.NetworkDataModel.ReadOnlyClientRegistry
                .Select(p_clientData => p_clientData.Key).Where(p_id => p_id != OwnerClientId).ToArray());
            DispatchUserLeftClientRpc(p_clientId, target);
        }

        /// <summary>
        /// Each remaining client drops the departed one from its own registry.
        /// </summary>
        [ClientRpc]
        private void DispatchUserLeftClientRpc(ulong p_clientId, ClientRpcParams p_clientRpcParams = default)
        {
            m_networkDataModel.ClientRegistry.RemoveClient(p_clientId);
        }

        #endregion

        /// <summary>
        /// Host only; subscribed in OnNetworkSpawn. Sends the current project id to every
        /// registered client except the owner.
        /// </summary>
        private void OnStartSceneLoading()
        {
            var target = CreateBroadcastParams(m_application.NetworkDataModel.ReadOnlyClientRegistry
                .Select(p_clientData => p_clientData.Key)
                .Where(p_id => p_id != OwnerClientId).ToArray());
            OpenSceneClientRpc(m_projectManager.CurrentProjectID, target);
        }

        /// <summary>
        /// Closes the client lobby dialog kept by ClientEntered, if there is one, and clears the
        /// reference before switching the project and opening it in simulation mode.
        /// </summary>
        [ClientRpc]
        private void OpenSceneClientRpc(string p_guid, ClientRpcParams p_clientRpcParams = default)
        {
            if (m_lobbyDialog != null)
            {
                m_lobbyDialog.Close();
                m_lobbyDialog = null;
            }

            m_projectManager.CurrentProjectID = p_guid;
            m_sceneSerializationController.OpenCurrentProject(XRApplicationMode.SIMULATION);
        }

        /// <summary>
        /// Runs on every peer once its scene has loaded: the local client entry is marked as loaded
        /// and sent to the server.
        /// </summary>
        private void OnSceneLoaded()
        {
            var oldClientData = m_networkDataModel.CurrentClient;
            oldClientData.hasSceneLoaded = true;
            
            UpdateSelfClientData(oldClientData);

            //Mark clients also loaded (this includes the host itself)
            if (IsHost)
                m_networkDataModel.ClientRegistry.StartClientsWaiting();
        }

        /// <summary>
        /// Sends the local client's data to the server under NetworkManager.LocalClientId. It is
        /// also handed to the lobby dialogs as their update callback.
        /// </summary>
        public void UpdateSelfClientData(ClientData p_newClientData)
        {
            UpdateClientDataServerRpc(NetworkManager.LocalClientId, new ClientDataPayload(p_newClientData));
        }
        
        /// <summary>
        /// p_writeData stamps the sender's session id and client name on the message; pass false
        /// for a message that already carries them.
        /// </summary>
        public void AddMessage(Message p_message, bool p_writeData = true)
        {
            if (p_writeData)
            {
                p_message.ownerId = m_networkDataModel.Session.identification.id;
                p_message.ownerName = m_networkDataModel.CurrentClient.name;
            }

            //Check role to dispatch to hub
            if (IsServer)
            {
                // On the server, the message is stamped with local time, stored in the history,
                // then relayed to every registered client except the owner. A client instead
                // forwards it through AddMessageServerRpc, and no time is set on that path.
                p_message.time = DateTime.Now;
                m_networkDataModel.MessageHistory.AddMessage(p_message);

                var target = CreateBroadcastParams(m_networkDataModel.ClientRegistry.Ids.Where(p_id => p_id != OwnerClientId).ToArray());
                DispatchMessageClientRpc(new MessagePayload(p_message), target);
            }
            else
                AddMessageServerRpc(new MessagePayload(p_message));
        }
        
        /// <summary>
        /// For menu validation, creating a session needs the group-session feature, joining needs a
        /// VALID license, and every other command is enabled.
        /// </summary>
        public bool Validate(MenuItemValidationArgs p_args)
        {
            switch (p_args.Command)
            {
                case CREATESESSION_CMD:
                    return m_application.FeatureRegistry.IsFeatureAvailable(AppLogic.FeatureRegistry.Feature.CREATE_GROUP_SESSION);
                case JOINSESSION_CMD:
                    return m_application.License.Status.state == LicenseManager.LicenseState.VALID;
                default:
                    return true;
            }
        }

        public void Execute(string p_cmd)
        {
            // Execute repeats the same checks, so a command that fails them does nothing even when
            // invoked directly. The checks are separate ifs rather than a chain, but each compares
            // against a different name, so at most one branch runs.
            if (p_cmd.Equals(CREATESESSION_CMD) && m_application.FeatureRegistry.IsFeatureAvailable(AppLogic.FeatureRegistry.Feature.CREATE_GROUP_SESSION))
                OpenCreateSessionDialog();

            var hasValidLicense = m_application.License.Status.state == LicenseManager.LicenseState.VALID;
            if (p_cmd.Equals(JOINSESSION_CMD) && hasValidLicense)
                OpenJoinSessionDialog();

            if (p_cmd.Equals(START_COLLAB_CMD))
                m_sceneSerializationController.OpenCurrentProject(XRApplicationMode.SIMULATION);

            if (p_cmd.Equals(SEND_LOBBY_MESSAGE_CMD))
            {
                // Sends the locally composed message with the sender's id and name filled in.
                AddMessage(m_networkDataModel.MessageHistory.LocalMessage);
                m_networkDataModel.MessageHistory.LocalMessage = default; //clear local message after sending
            }
        }

        #region Dialogs

        private void OpenJoinSessionDialog()
        {
            // Returns without opening the dialog when the process check fails.
            if (!m_simulationController.XdeChecker.ValidateXDEProcess("Failed to join session."))
                return;

            m_networkDialogService.CreateJoinSessionDialog(m_connectionController.ClientEvent);       
        }

        private void OpenCreateSessionDialog()
        {
            if (!m_simulationController.XdeChecker.ValidateXDEProcess("Failed to create session."))
                return;

            m_networkDialogService.CreateNewSessionDialog(m_projectManager, m_connectionController.ClientEvent);
        }

        private void ClientEntered()
        {
            // The client lobby dialog is kept so that OpenSceneClientRpc can close it when the
            // scene opens.
            m_lobbyDialog = m_networkDialogService.CreateClientLobbyDialog(UpdateSelfClientData, m_commsController);
        }

        private void HostEntered()
        {
            // The host's lobby is linked rather than created, and no dialog reference is kept.
            m_networkDialogService.LinkHostLobbyCreation(UpdateSelfClientData, m_commsController);
        }

        private void DisconnectingEntered()
        {
            // The stopped-session dialog is skipped when the app is already in launcher mode; the
            // dialog's callback returns the app to the launcher.
            if (m_application.ApplicationModeMachine.CurrentState.Mode != XRApplicationMode.LAUNCHER)
                m_networkDialogService.CreateSessionStoppedDialog(() => m_application.SwitchMode(XRApplicationMode.LAUNCHER));
        }

        #endregion

        #region Network utils

        /// <summary>
        /// Wraps one client id as the only RPC target.
        /// </summary>
        public static ClientRpcParams CreateTargetParams(ulong p_clientId)
        {
            return new()
            {
                Send = new()
                {
                    TargetClientIds = new[] { p_clientId }
                }
            };
        }

        /// <summary>
        /// Uses the given array directly as the target list.
        /// </summary>
        public static ClientRpcParams CreateBroadcastParams(ulong[] p_clientIds)
        {
            return new()
            {
                Send = new()
                {
                    TargetClientIds = p_clientIds
                }
            };
        }

        #endregion
    }
}
