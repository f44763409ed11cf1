/// <summary>
/// How this instance takes part in a session. Interact's user selector sets HOST, CLIENT or LOCAL_MULTIPLAYER;
/// XRTwin's network state machine moves between SOLO, CONNECTING, HOST, CLIENT and DISCONNECTING. In the global
/// namespace, where both see it.
/// </summary>
public enum NetworkMode { NONE, SOLO, CONNECTING, HOST, CLIENT, DISCONNECTING, LOCAL_MULTIPLAYER }
