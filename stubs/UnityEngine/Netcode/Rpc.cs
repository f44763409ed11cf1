// Stand-in for the Unity package Unity.Netcode: the RPC attributes and their parameters. Netcode's code generation
// (stubs/NetcodeCodegen) sends the RPC methods through NetworkBehaviour.__RpcRuns; one that runs here runs where it is
// called, as it does on a host that sends to itself; the sender in the received parameters is then the local client.
using System;

namespace Unity.Netcode
{
    public enum SendTo { Owner, NotOwner, Server, NotServer, Me, NotMe, Everyone, ClientsAndHost, Authority, NotAuthority, SpecifiedInParams }

    [AttributeUsage(AttributeTargets.Method)]
    public class RpcAttribute : Attribute
    {
        public SendTo SendTo { get; }
        public bool RequireOwnership { get; set; }
        public RpcAttribute(SendTo target) { SendTo = target; }
    }

    [AttributeUsage(AttributeTargets.Method)]
    public class ServerRpcAttribute : Attribute { public bool RequireOwnership { get; set; } = true; }

    [AttributeUsage(AttributeTargets.Method)]
    public class ClientRpcAttribute : Attribute { }

    public struct ServerRpcReceiveParams { public ulong SenderClientId { get { return NetworkManager.Singleton != null ? NetworkManager.Singleton.LocalClientId : NetworkManager.ServerClientId; } } }
    public struct ServerRpcParams { public ServerRpcReceiveParams Receive; }

    public struct ClientRpcSendParams { public System.Collections.Generic.IReadOnlyList<ulong> TargetClientIds; }
    public struct ClientRpcParams { public ClientRpcSendParams Send; }

    public struct RpcReceiveParams { public ulong SenderClientId { get { return NetworkManager.Singleton != null ? NetworkManager.Singleton.LocalClientId : NetworkManager.ServerClientId; } } }
    public struct RpcParams { public RpcReceiveParams Receive; }
}
