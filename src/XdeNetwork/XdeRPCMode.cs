namespace XdeNetwork
{
    /// <summary>
    /// XDERPCMode : enumerator for XDE RPC mode, used to specify the target of the invocation of RCP.
    /// </summary>
    public enum XdeRPCMode
    {
        /// <summary>
        /// The RPC will be broadcasted to all clients.
        /// </summary>
        All,
        /// <summary>
        /// The RPC will be sent to all other clients.
        /// </summary>
        Others,
        /// <summary>
        /// The RPC will be sent to a specific client.
        /// </summary>
        Client
    }
}
