/*
 * Connects the voice chat service to Netcode sessions: a voice session starts when the client
 * connection succeeds and stops on disconnect, with the room's relay code or address as the
 * channel. Voice users reported by the service are kept in a local dictionary keyed by voice id,
 * while a server-owned network variable maps each Netcode client id to a voice id so any peer can
 * find the voice user behind a client. Clients claim their own mapping through a server RPC, and
 * the server edits the registry and marks it dirty so it replicates. The same controller builds
 * and reuses the audio settings panel and drives the microphone toggle from the local user's mute
 * state.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using System.Threading.Tasks;
using UnityEngine;
using XRTwin;
using XRTwin.Network;
using XRTwin.Network.UI;
using Unity.Netcode;
using UnityEngine.UI;
using GARTATRO.RuntimeEditor;
using AudioSettings = XRTwin.Network.UI.AudioSettings;

namespace Network
{
    /// <summary>
    /// Pairs a Netcode client id with a voice service user id; NetworkSerialize is used for both
    /// reading and writing, so the field order here defines the wire format.
    /// </summary>
    [Serializable]
    public struct UserId : INetworkSerializable
    {
        public ulong clientId;
        public string voiceId;

        public void NetworkSerialize<T>(BufferSerializer<T> p_serializer) where T : IReaderWriter
        {
            p_serializer.SerializeValue(ref clientId);
            p_serializer.SerializeValue(ref voiceId);
        }
    }

    public class CommsController : NetworkBehaviour, INetworkController
    {
        private IVoiceService m_voiceService;
        [SerializeField] private XRApplication m_application;
        [SerializeField] private NetworkConnectionController m_connectionController;
        [SerializeField] private AudioSettings m_audioSettingsPrefab;


        /// <summary>
        /// Replicated registry of client-to-voice mappings; only the server assigns and edits it,
        /// and clients read the replicated copy.
        /// </summary>
        private NetworkVariable<UserIdsRegistry> m_userIds;
        /// <summary>
        /// Voice users known to this peer, keyed by voice id; filled by the service's join and
        /// leave callbacks and cleared when the session stops or the local user leaves.
        /// </summary>
        private Dictionary<string, IVoiceUser> m_users;
        public NetworkDataModel NetworkDataModel { get => m_networkDataModel; set => m_networkDataModel = value; }
        public IVoiceService VoiceService => m_voiceService;

        private NetworkDataModel m_networkDataModel;
        private AudioSettings m_audioSettingsInstance;

        private void Awake()
        {
            // The service receives the join and leave callbacks here, while Init is deferred to
            // Start, after the collections below exist and the controller is registered with the
            // application.
            m_voiceService = new VivoxService(VoiceUserJoined, VoiceUserLeft);
            m_userIds = new NetworkVariable<UserIdsRegistry>();
            m_users = new Dictionary<string, IVoiceUser>();
        }

        private void Start()
        {
            m_application.RegisterNetworkController(this);
            InitializeServices();
        }

        private void InitializeServices()
        {
            m_voiceService.Init();
        }

        public void OnEnable()
        {
            m_connectionController.ClientEvent.ConnectionSucceedeed += OnConnectionSucceed;
            m_connectionController.ClientEvent.Disconnected += OnDisconnect;
        }


        public void OnDisable()
        {
            m_connectionController.ClientEvent.ConnectionSucceedeed -= OnConnectionSucceed;
            m_connectionController.ClientEvent.Disconnected -= OnDisconnect;
        }

        public override void OnNetworkSpawn()
        {
            base.OnNetworkSpawn();
            // Only the server creates the registry; clients get its value through replication, and
            // every peer listens for later changes.
            if (IsServer) m_userIds.Value = new UserIdsRegistry();
            m_userIds.OnValueChanged += UserRegistryUpdated;
        }

        public bool TryGetService<T>(out T p_value) where T : IVoiceService
        {
            // The pattern match lets callers ask for a concrete service such as VivoxService; it
            // fails with default when the service is of another type.
            if (m_voiceService is T t)
            {
                p_value = t;
                return true;
            }

            p_value = default;
            return false;
        }

        public void DisplayAudioSettings(Transform p_parent, Vector3 p_position, UIControl p_settingsToggle)
        {
            // The panel is built once; later calls only reactivate it, so the parent, position and
            // toggle passed then are ignored.
            if (m_audioSettingsInstance != null)
            {
                m_audioSettingsInstance.gameObject.SetActive(true);
                return;
            }

            InitializeAudioSettings(p_parent, p_position, p_settingsToggle);
        }

        private void InitializeAudioSettings(Transform p_parent, Vector3 p_position, UIControl p_settingsToggle)
        {
            // mainUser stays null if the local client has no mapping yet and is passed to the
            // panel as is.
            TryGetUser(m_application.NetworkDataModel.CurrentClientId, out var mainUser);

            m_audioSettingsInstance = Instantiate(m_audioSettingsPrefab, p_parent);
            m_audioSettingsInstance.Initialize(m_voiceService, mainUser, m_application.UIAppearance);

            ClosablePanel closeablePanel = m_audioSettingsInstance.GetComponent<ClosablePanel>();
            ClosableDeadZone deadZone = p_settingsToggle.GetComponent<ClosableDeadZone>();
            closeablePanel.AddDeadZone(deadZone);

            UITint toggleTint = p_settingsToggle.GetComponent<UITint>();
            // The toggle's dead zone stays registered with the panel only while the tint is in its
            // default state and is removed in any other state.
            toggleTint.StateChanged += () =>
            {
                if (toggleTint.State == default(State))
                {
                    closeablePanel.AddDeadZone(deadZone);
                    return;
                }
                closeablePanel.RemoveDeadZone(deadZone);
            };

            Toggle toggle = p_settingsToggle.GetComponent<Toggle>();

            // Hiding or closing the panel turns the toggle off without firing its change handlers.
            closeablePanel.PanelHidden += (p_param) => toggle.SetIsOnWithoutNotify(false);
            m_audioSettingsInstance.Closed += () => toggle.SetIsOnWithoutNotify(false);

            m_audioSettingsInstance.GetComponent<RectTransform>().anchoredPosition = p_position;
            m_application.ApplyUiAppearance(m_audioSettingsInstance.transform);
        }

        public void HideAudioSettings()
        {
            // Does nothing before the panel is first built; the instance is kept so
            // DisplayAudioSettings can show it again.
            if (m_audioSettingsInstance == null) return;
            m_audioSettingsInstance.Close();
        }

        public void InitializeMicroToggle(MicroToggle p_microToggle)
        {
            if (TryGetService<VivoxService>(out var service))
            {
                // The toggle is interactable only once the service reports READY_TO_TALK.
                bool allowToSpeak = service.VivoxState == VivoxStateName.READY_TO_TALK;
                p_microToggle.SetControlState(allowToSpeak);
                p_microToggle.ValueChanged += EnableMicro;

                TryGetUser(m_application.NetworkDataModel.CurrentClientId, out var mainUix);
                if (mainUix != null)
                {
                    // Toggle on means not muted; with no mapped local user it defaults to on.
                    p_microToggle.SetToggleWithoutNotify(!mainUix.IsMuted);
                    return;
                }

                p_microToggle.SetToggleWithoutNotify(true);
            }
        }

        /// <summary>
        /// Mutes or unmutes the local voice user, and does nothing unless the service is ready to
        /// talk and the local client is mapped to a voice user.
        /// </summary>
        public void EnableMicro(bool p_value)
        {
            if (TryGetService<VivoxService>(out var service))
            {
                if (service.VivoxState == VivoxStateName.READY_TO_TALK)
                {
                    TryGetUser(m_application.NetworkDataModel.CurrentClientId, out IVoiceUser userToMute);
                    if (userToMute == null) return;
                    if (p_value) userToMute.UnmutePlayerLocally();
                    else userToMute.MutePlayerLocally();
                }
            }
        }

        public void SwitchMicrophone(int p_index)
        {
            m_voiceService.SelectMicrophone(p_index);
        }

        public void SwitchSpeaker(int p_index)
        {
            m_voiceService.SelectSpeaker(p_index);
        }

        /// <summary>
        /// Resolves in two steps: client id to voice id through the replicated registry, then voice
        /// id to the local voice user. For example, client 3 mapped to voice id v only succeeds if
        /// v has also joined on this peer; either miss logs a warning and returns null.
        /// </summary>
        public bool TryGetUser(ulong p_clientId, out IVoiceUser p_user)
        {

            if (!m_userIds.Value.TryGetFromClientId(p_clientId, out UserId match))
            {
                Debug.LogWarning($"CommsController::TryGetUser : player not found in user netcode / user vivox ID map {p_clientId}");
                p_user = null;
                return false;
            }
            if (m_users.ContainsKey(match.voiceId)) p_user = m_users[match.voiceId];
            else
            {
                Debug.LogWarning("CommsController::TryGetUser : voice id not found in registery " + match.voiceId);
                p_user = null;
                return false;
            }      
            return true;
        }

        public async Task StartVoiceSession()
        {
            ClientData localClientData = NetworkDataModel.CurrentClient;
            // The relay code is the channel when set, otherwise the connection address, so every
            // peer in one session joins the same voice channel.
            string roomCode = string.IsNullOrEmpty(NetworkDataModel.Session.connection.relayCode)
                ? NetworkDataModel.Session.connection.address
                : NetworkDataModel.Session.connection.relayCode;

            m_voiceService.StartVoiceSession(new CommsData()
            {
                channel = roomCode,
                username = localClientData.name
            });
            Debug.Log("End start");
        }

        public void StopVoiceSession()
        {
            Debug.Log("Disconnect voice user");
            // Only the local users are cleared after stopping; the replicated registry is not
            // touched here.
            m_voiceService.StopVoiceSession();
            ResetData();
        }

        private void OnConnectionSucceed()
        {
            _ = StartVoiceSession();
        }

        private void OnDisconnect(string p_reason)
        {
            StopVoiceSession();
        }

        private void ResetData()
        {
            m_users.Clear();
        }

        private void VoiceUserJoined(IVoiceUser p_user)
        {
            // Only the local user claims a mapping, using this peer's client id; remote users are
            // just stored. Dictionary.Add throws if the same voice id is added twice.
            if (p_user.IsSelf)
            {
                ClaimUser(NetworkManager.LocalClientId, p_user.Id);
            }
            m_users.Add(p_user.Id, p_user);
            Debug.Log($"CommsController::VoiceUserJoined : Registered voice user {p_user.Id}");
        }

        private void VoiceUserLeft(IVoiceUser p_user)
        {
            // When the local user leaves, all known users are dropped; registry cleanup on the
            // server runs only for remote users.
            if (p_user.IsSelf)
            {
                ResetData();
                return;
            }
            m_users.Remove(p_user.Id);

            if (IsServer)
            {
                // SetDirty is needed because editing the list inside the value does not by itself
                // mark the network variable as changed.
                UserId match = m_userIds.Value.UserIds.FirstOrDefault(x => x.voiceId == p_user.Id);
                m_userIds.Value.UserIds.Remove(match);
                m_userIds.SetDirty(true);
                Debug.Log($"CommsController::VoiceUserLeft : Remove client {match.clientId} to voice user {match.voiceId}");
            }
        }

        #region network voice
        private void ClaimUser(ulong p_clientId, string p_voiceId)
        {
            // On the server the mapping is added directly; a client forwards it to the server by
            // RPC.
            if (IsServer)
            {
                m_userIds.Value.UserIds.Add(new UserId()
                {
                    clientId = p_clientId,
                    voiceId = p_voiceId
                });
                m_userIds.SetDirty(true);
                Debug.Log($"CommsController::ClaimUser : Mapped client {p_clientId} to voice user {p_voiceId}");
            }
            else
            {
                ClaimUserServerRpc(p_clientId, p_voiceId);
            }
        }

        [Rpc(SendTo.Server)]
        private void ClaimUserServerRpc(ulong p_clientId, string p_voiceId, RpcParams p_rpcParams = default)
        {
            // The server uses the RPC sender's id rather than the passed client id, so the mapping
            // always records the calling client's id.
            ClaimUser(p_rpcParams.Receive.SenderClientId, p_voiceId);
        }
        #endregion

        #region voiceUi

        /// <summary>
        /// Runs on every peer when the registry is replaced or marked dirty, logging each mapping
        /// and looking up that client's data in the connection controller's registry.
        /// </summary>
        private void UserRegistryUpdated(UserIdsRegistry p_prevRegistry, UserIdsRegistry p_newRegistry)
        {
            foreach (UserId user in p_newRegistry.UserIds)
            {
                Debug.Log($"CommsController::UserRegistryUpdated: Populate display data for user {user.clientId}#{user.voiceId}.");
                ClientData clientData = m_connectionController.NetworkDataModel.ClientRegistry[user.clientId];
            }
        }

        #endregion
    }
}
