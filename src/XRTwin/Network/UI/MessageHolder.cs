/*
 * Pairs a chat message with whether the local user sent it; MessageItem.Item expects this wrapper
 * and reads both values from it.
 */
using System;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace XRTwin.Network.UI
{
    [Serializable]
    public class MessageHolder
    {
        public Message Message { get; }
        public bool IsSelf { get; }

        public MessageHolder(Message p_message, bool p_isSelf)
        {
            Message = p_message;
            IsSelf = p_isSelf;
        }
    }
}
