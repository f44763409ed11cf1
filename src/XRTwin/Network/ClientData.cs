using System;
using UnityEngine;

namespace XRTwin.Network
{
    /// <summary>
    /// What a session knows of one connected user. A struct, so a copy is edited and sent back to
    /// the server to change it; devices are PlayerDevice values as bytes and the colour is the Ref of
    /// a palette colour.
    /// </summary>
    [Serializable]
    public struct ClientData
    {
        public string name;
        public byte displayDevice;
        public byte manipulationDevice;
        public byte bodyTracker;
        public string color;
        public bool hasSceneLoaded;
    }

    /// <summary>
    /// A lobby chat message; the owner fields are stamped by the sender and the time by the server.
    /// </summary>
    [Serializable]
    public struct Message
    {
        public ulong ownerId;
        public string ownerName;
        public string content;
        public DateTime time;

        public Message(string p_content)
        {
            ownerId = 0;
            ownerName = string.Empty;
            content = p_content;
            time = DateTime.Now;
        }
    }

    /// <summary>
    /// A named colour of the network palette: users are told apart by it and it is sent by its Ref.
    /// </summary>
    [Serializable]
    public struct ColorInfo
    {
        public string Ref;
        public Color Value;
    }

    public enum ConnectionState
    {
        WAITING,
        SUCCESS,
        FAIL
    }
}
