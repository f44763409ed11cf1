using System.Collections;
using System.Threading.Tasks;
using Unity.Netcode;
using UnityEngine;

namespace XRTwin.Network
{
    /// <summary>
    /// Starts and ends the Netcode session the network state machine asks for, from the host or
    /// join request of the data model, and reports it through ClientEvent and ServerEvent. Once the
    /// connection is settled the state machine is evaluated again on the next frame, as the
    /// transition into CONNECTING is still running when the result arrives.
    /// </summary>
    public class NetworkConnectionController : MonoBehaviour, INetworkController
    {
        private const string JOIN_CODE_CHARACTERS = "ABCDEFGHJKLMNPQRSTUVWXYZ23456789";
        private const int JOIN_CODE_LENGTH = 6;

        [SerializeField] private XRApplication m_application;

        private bool m_isConnected;

        public ClientEvent ClientEvent { get; } = new ClientEvent();
        public ServerEvent ServerEvent { get; } = new ServerEvent();
        public NetworkDataModel NetworkDataModel { get; set; }

        private void Start()
        {
            m_application.RegisterNetworkController(this);
        }

        public async Task StartHost()
        {
            HostRequest l_request = NetworkDataModel.HostRequest;
            NetworkManager l_manager = NetworkManager.Singleton;
            if (l_request == null || l_manager == null)
            {
                Refuse(Error.Code.HOST_CONNEXION_FAILED);
                return;
            }

            // The session is known before the host starts, since the lobby registers the host from
            // it when its connection is reported.
            Session l_session = new Session();
            l_session.identification.name = l_request.Username;
            l_session.identification.device = l_request.Device;
            l_session.identification.id = NetworkManager.ServerClientId;
            l_session.validation.project = l_request.Project;
            l_session.validation.password = l_request.Password;
            l_session.connection.connectionType = l_request.ConnectionType;
            l_session.connection.relayCode = CreateJoinCode();
            NetworkDataModel.Session = l_session;

            Listen(l_manager);
            if (!l_manager.StartHost())
            {
                Unlisten(l_manager);
                Refuse(Error.Code.HOST_CONNEXION_FAILED);
                return;
            }

            m_isConnected = true;
            ClientEvent.RaiseConnectionSucceedeed();
            StartCoroutine(EvaluateNextFrame(NetworkMode.HOST));
            await Task.CompletedTask;
        }

        public async Task StartClient()
        {
            ClientRequest l_request = NetworkDataModel.ClientRequest;
            NetworkManager l_manager = NetworkManager.Singleton;
            if (l_request == null || l_manager == null || string.IsNullOrEmpty(l_request.JoinCode))
            {
                Refuse(Error.Code.CLIENT_INVALID_SESSIONID);
                return;
            }

            Session l_session = new Session();
            l_session.identification.name = l_request.Username;
            l_session.identification.device = l_request.Device;
            l_session.validation.password = l_request.Password;
            l_session.connection.connectionType = l_request.ConnectionType;
            l_session.connection.relayCode = l_request.JoinCode;
            NetworkDataModel.Session = l_session;

            Listen(l_manager);
            if (!l_manager.StartClient())
            {
                Unlisten(l_manager);
                Refuse(Error.Code.CLIENT_CONNEXION_FAILED);
                return;
            }

            m_isConnected = true;
            NetworkDataModel.Session.identification.id = l_manager.LocalClientId;
            ClientEvent.RaiseConnectionSucceedeed();
            StartCoroutine(EvaluateNextFrame(NetworkMode.CLIENT));
            await Task.CompletedTask;
        }

        /// <summary>
        /// Ends the session. With an error the refusal is reported and the connection counts as
        /// lost, so the state machine goes back to SOLO.
        /// </summary>
        public void Disconnect(bool p_isError = false, Error.Code p_code = Error.Code.UNKNOWN)
        {
            NetworkManager l_manager = NetworkManager.Singleton;
            bool l_wasConnected = m_isConnected;
            m_isConnected = false;
            if (l_manager != null)
            {
                Unlisten(l_manager);
                l_manager.Shutdown();
            }

            if (p_isError) ClientEvent.RaiseConnectionRefused(p_code);
            if (l_wasConnected) ClientEvent.RaiseDisconnected(p_isError ? Error.GetErrorMessage(p_code) : string.Empty);
            if (p_isError && l_wasConnected) ClientEvent.RaiseConnectionLost();
        }

        /// <summary>
        /// Keeps what the joining client learnt of itself (its id and the session's project) before
        /// the server confirms it.
        /// </summary>
        public void StashSessionData(Session p_session)
        {
            Session l_session = NetworkDataModel.Session;
            if (p_session.identification != null) l_session.identification.id = p_session.identification.id;
            if (p_session.validation != null && !string.IsNullOrEmpty(p_session.validation.project)) l_session.validation.project = p_session.validation.project;
            NetworkDataModel.Session = l_session;
        }

        private void Refuse(Error.Code p_code)
        {
            ClientEvent.RaiseConnectionRefused(p_code);
            StartCoroutine(EvaluateNextFrame(NetworkMode.SOLO));
        }

        private IEnumerator EvaluateNextFrame(NetworkMode p_target)
        {
            yield return null;
            m_application.SwitchNetworkMode(p_target);
        }

        private string CreateJoinCode()
        {
            char[] l_code = new char[JOIN_CODE_LENGTH];
            System.Random l_random = new System.Random();
            for (int i = 0; i < l_code.Length; i++) l_code[i] = JOIN_CODE_CHARACTERS[l_random.Next(JOIN_CODE_CHARACTERS.Length)];
            return new string(l_code);
        }

        private void Listen(NetworkManager p_manager)
        {
            p_manager.OnClientConnectedCallback += OnClientConnected;
            p_manager.OnClientDisconnectCallback += OnClientDisconnected;
        }

        private void Unlisten(NetworkManager p_manager)
        {
            p_manager.OnClientConnectedCallback -= OnClientConnected;
            p_manager.OnClientDisconnectCallback -= OnClientDisconnected;
        }

        private void OnClientConnected(ulong p_clientId)
        {
            NetworkManager l_manager = NetworkManager.Singleton;
            if (l_manager.IsServer) ServerEvent.RaiseClientConnected(p_clientId, p_clientId == l_manager.LocalClientId);
        }

        /// <summary>
        /// The server forgets a client that leaves; a client whose own connection drops has lost
        /// the session.
        /// </summary>
        private void OnClientDisconnected(ulong p_clientId)
        {
            NetworkManager l_manager = NetworkManager.Singleton;
            if (l_manager.IsServer && p_clientId != l_manager.LocalClientId)
            {
                ServerEvent.RaiseClientDisconnected(p_clientId);
                return;
            }
            if (p_clientId == l_manager.LocalClientId && m_isConnected)
            {
                m_isConnected = false;
                Unlisten(l_manager);
                ClientEvent.RaiseDisconnected(l_manager.DisconnectReason);
                ClientEvent.RaiseConnectionLost();
            }
        }
    }
}
