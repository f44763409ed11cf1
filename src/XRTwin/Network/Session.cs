namespace XRTwin.Network
{
    /// <summary>
    /// The local side of a group session: who this user is, where the session is reached and which
    /// project and password it checks.
    /// </summary>
    public class Session
    {
        public class Identification
        {
            public ulong id;
            public string name = string.Empty;
            public byte device;
        }

        public class Connection
        {
            public string connectionType = string.Empty;
            public string relayCode = string.Empty;
            public string address = string.Empty;
        }

        public class Validation
        {
            public string project = string.Empty;
            public string password = string.Empty;
        }

        public Identification identification = new Identification();
        public Connection connection = new Connection();
        public Validation validation = new Validation();
    }

    /// <summary>
    /// What the user asked for in the create-session dialog.
    /// </summary>
    public class HostRequest
    {
        public string ConnectionType { get; private set; }
        public string Username { get; private set; }
        public byte Device { get; private set; }
        public string Project { get; private set; }
        public string Password { get; private set; }

        public static HostRequest CreateRelay(string p_connectionType, string p_username, byte p_device, string p_project, string p_password)
        {
            return new HostRequest { ConnectionType = p_connectionType, Username = p_username, Device = p_device, Project = p_project, Password = p_password ?? string.Empty };
        }
    }

    /// <summary>
    /// What the user asked for in the join-session dialog; the session is found by its join code.
    /// </summary>
    public class ClientRequest
    {
        public string ConnectionType { get; private set; }
        public string JoinCode { get; private set; }
        public string Username { get; private set; }
        public byte Device { get; private set; }
        public string Password { get; private set; }

        public static ClientRequest CreateRelay(string p_connectionType, string p_joinCode, string p_username, byte p_device, string p_password)
        {
            return new ClientRequest { ConnectionType = p_connectionType, JoinCode = p_joinCode, Username = p_username, Device = p_device, Password = p_password ?? string.Empty };
        }
    }
}
