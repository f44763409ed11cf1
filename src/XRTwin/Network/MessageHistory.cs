using System;
using System.Collections.Generic;

namespace XRTwin.Network
{
    public interface IReadOnlyMessageHistory
    {
        event Action<Message> MessageAdded;
        IReadOnlyList<Message> Messages { get; }
        /// <summary>
        /// The message being written, read by the send command.
        /// </summary>
        Message LocalMessage { get; set; }
    }

    /// <summary>
    /// The lobby chat, in the order the server stamped the messages.
    /// </summary>
    public class MessageHistory : IReadOnlyMessageHistory
    {
        private readonly List<Message> m_messages = new List<Message>();

        public event Action<Message> MessageAdded;
        public IReadOnlyList<Message> Messages => m_messages;
        public Message LocalMessage { get; set; }

        public void AddMessage(Message p_message)
        {
            m_messages.Add(p_message);
            MessageAdded?.Invoke(p_message);
        }

        public void Clear()
        {
            m_messages.Clear();
            LocalMessage = default;
        }
    }
}
