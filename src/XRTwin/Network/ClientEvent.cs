using System;

namespace XRTwin.Network
{
    /// <summary>
    /// What happens to the local connection: it succeeded, was refused with an error code, was lost
    /// after it succeeded, or ended (with a reason).
    /// </summary>
    public class ClientEvent
    {
        public delegate void ConnectionSucceedeedHandler();
        public delegate void ConnectionRefusedHandler(Error.Code p_code);

        public event ConnectionSucceedeedHandler ConnectionSucceedeed;
        public event ConnectionRefusedHandler ConnectionRefused;
        public event Action ConnectionLost;
        public event Action<string> Disconnected;

        public void RaiseConnectionSucceedeed() => ConnectionSucceedeed?.Invoke();
        public void RaiseConnectionRefused(Error.Code p_code) => ConnectionRefused?.Invoke(p_code);
        public void RaiseConnectionLost() => ConnectionLost?.Invoke();
        public void RaiseDisconnected(string p_reason) => Disconnected?.Invoke(p_reason);
    }

    /// <summary>
    /// What the server sees of its clients; the flag tells the host's own connection.
    /// </summary>
    public class ServerEvent
    {
        public event Action<ulong, bool> ClientConnected;
        public event Action<ulong> ClientDisconnected;

        public void RaiseClientConnected(ulong p_clientId, bool p_isHost) => ClientConnected?.Invoke(p_clientId, p_isHost);
        public void RaiseClientDisconnected(ulong p_clientId) => ClientDisconnected?.Invoke(p_clientId);
    }
}
