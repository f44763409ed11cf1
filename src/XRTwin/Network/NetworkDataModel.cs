using System;
using System.Collections.Generic;

namespace XRTwin.Network
{
    public interface IReadOnlyNetworkDataModel
    {
        event Action<IReadOnlyNetworkDataModel> ModelUpdated;
        Session Session { get; }
        IReadOnlyClientRegistry ReadOnlyClientRegistry { get; }
        IReadOnlyMessageHistory ReadOnlyMessageHistory { get; }
        ColorProvider ColorProvider { get; }
        ulong CurrentClientId { get; }
        /// <summary>
        /// The local user's entry of the registry, or its default while it is not registered.
        /// </summary>
        ClientData CurrentClient { get; }
        string Project { get; }
        string JoinCode { get; }
        string Password { get; }
        void SetHostRequest(HostRequest p_request);
        void SetClientRequest(ClientRequest p_request);
    }

    /// <summary>
    /// The state of the group session shared by the network controllers: the session, the users,
    /// the chat and the palette, plus the last host or join request made.
    /// </summary>
    public class NetworkDataModel : IReadOnlyNetworkDataModel
    {
        private readonly ClientRegistry m_clientRegistry;
        private readonly MessageHistory m_messageHistory;
        private Session m_session;

        public event Action<IReadOnlyNetworkDataModel> ModelUpdated;

        public NetworkDataModel(IEnumerable<ColorInfo> p_colors)
        {
            m_clientRegistry = new ClientRegistry();
            m_messageHistory = new MessageHistory();
            m_session = new Session();
            ColorProvider = new ColorProvider(p_colors, m_clientRegistry);
        }

        public Session Session
        {
            get => m_session;
            set
            {
                m_session = value ?? new Session();
                ModelUpdated?.Invoke(this);
            }
        }

        public ClientRegistry ClientRegistry => m_clientRegistry;
        public IReadOnlyClientRegistry ReadOnlyClientRegistry => m_clientRegistry;
        public MessageHistory MessageHistory => m_messageHistory;
        public IReadOnlyMessageHistory ReadOnlyMessageHistory => m_messageHistory;
        public ColorProvider ColorProvider { get; }
        public HostRequest HostRequest { get; private set; }
        public ClientRequest ClientRequest { get; private set; }

        public ulong CurrentClientId => m_session.identification.id;
        public ClientData CurrentClient => m_clientRegistry.HasClientConnected(CurrentClientId) ? m_clientRegistry[CurrentClientId] : default;
        public string Project => m_session.validation.project;
        public string Password => m_session.validation.password;
        public string JoinCode => string.IsNullOrEmpty(m_session.connection.relayCode) ? m_session.connection.address : m_session.connection.relayCode;

        public void SetHostRequest(HostRequest p_request)
        {
            HostRequest = p_request;
            ClientRequest = null;
        }

        public void SetClientRequest(ClientRequest p_request)
        {
            ClientRequest = p_request;
            HostRequest = null;
        }

        /// <summary>
        /// Back to no session: users, chat and session are cleared, the requests stay.
        /// </summary>
        public void Reset()
        {
            m_clientRegistry.Clear();
            m_messageHistory.Clear();
            Session = new Session();
        }
    }
}
