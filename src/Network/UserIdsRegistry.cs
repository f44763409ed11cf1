/*
 * Holds a list of UserId entries that Netcode for GameObjects can send over the network, and looks
 * entries up by client id or voice id. NetworkSerialize picks the write or read path from the
 * serializer's direction, and both paths move the list as an array. Reading replaces the list
 * object, so a reference taken earlier from UserIds no longer follows later updates.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Unity.Netcode;

namespace Network
{
    public class UserIdsRegistry : INetworkSerializable, IEquatable<UserIdsRegistry>
    {
        private List<UserId> m_userIds;

        public List<UserId> UserIds => m_userIds;

        public UserIdsRegistry()
        {
            m_userIds = new List<UserId>();
        }

        public void NetworkSerialize<T>(BufferSerializer<T> p_serializer) where T : IReaderWriter
        {
            // The same method runs when sending and when receiving, and IsWriter chooses which
            // helper handles the buffer.
            if (p_serializer.IsWriter)
            {
                Serialize(p_serializer);
            }
            else
            {
                Deserialize(p_serializer);
            }
        }

        private void Serialize<T>(BufferSerializer<T> p_serializer) where T : IReaderWriter
        {
            // SerializeValue takes an array by ref, so the list is first copied into an array.
            var userIds = m_userIds.ToArray();
            p_serializer.SerializeValue(ref userIds);
        }

        private void Deserialize<T>(BufferSerializer<T> p_serializer) where T : IReaderWriter
        {
            // The empty array is only a starting value, and the reader fills userIds with the
            // received entries.
            var userIds = new UserId[0];
            p_serializer.SerializeValue(ref userIds);
            m_userIds = new List<UserId>(userIds);
        }

        public bool TryGetFromClientId(ulong p_clientId, out UserId p_userId)
        {
            p_userId = m_userIds.FirstOrDefault(a => a.clientId == p_clientId);
            // FirstOrDefault yields default(UserId) when nothing matches, and the result is tested
            // against exactly that value.
            return !p_userId.Equals(default(UserId));
        }

        public bool TryGetFromVoiceId(string p_voiceId, out UserId p_userId)
        {
            p_userId = m_userIds.FirstOrDefault(a => a.voiceId == p_voiceId);
            return !p_userId.Equals(default(UserId));
        }

        public bool Equals(UserIdsRegistry p_other)
        {
            if (p_other == null)
            {
                return false;
            }

            if (ReferenceEquals(this, p_other))
            {
                return true;
            }

            return Equals(m_userIds, p_other.m_userIds);
        }

        public override bool Equals(object p_obj)
        {
            if (p_obj == null)
            {
                return false;
            }

            if (ReferenceEquals(this, p_obj))
            {
                return true;
            }

            // The runtime types must match exactly, so an instance of a subclass is never equal to
            // a base-class instance.
            if (p_obj.GetType() != GetType())
            {
                return false;
            }

            return Equals((UserIdsRegistry) p_obj);
        }

        public override int GetHashCode()
        {
            return (m_userIds != null ? m_userIds.GetHashCode() : 0);
        }
    }
}
