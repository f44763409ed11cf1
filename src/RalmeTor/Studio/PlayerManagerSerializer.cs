/*
 * Serializes the players as one record per session, since IsSingleton returns true. The record is
 * a version int, the player count, then one int per player type in the order PlayerTypes yields
 * them. Deserialize reads the same sequence and passes the list of types to RefreshAllPlayers.
 */
using System.Collections.Generic;
using UnityEngine;
using xde_types;

namespace RalmeTor.Studio
{
    /// <summary>
    /// Records the players of a session once, with the record: after a version, their count and
    /// the template each player was made from. A replay rebuilds the same players.
    /// </summary>
    public class PlayerManagerSerializer : SerializerV8.ComponentSerializer<PlayerManager>
    {
        static int version = 0;

        public override bool IsSingleton()
        {
            return true;
        }

        public override int Size(PlayerManager manager)
        {
            int count = manager.PlayerCount;
            // Size must match what Serialize writes: the version, the count, and one int per type
            // yielded by PlayerTypes.
            int size = xde_int.size(ref version) + xde_int.size(ref count);
            foreach (int type in manager.PlayerTypes())
            {
                // Copied into a local because xde_int.size takes a ref, and a foreach iteration
                // variable cannot be passed by ref.
                int t = type;
                size += xde_int.size(ref t);
            }
            return size;
        }

        public override int Serialize(byte[] dest, PlayerManager manager, int offset)
        {
            int initialOffset = offset;
            offset += xde_int.serialize(dest, version, offset);
            // The count is written from PlayerCount and the types from PlayerTypes. If the two
            // disagreed, Deserialize would read a different number of types than were written.
            offset += xde_int.serialize(dest, manager.PlayerCount, offset);
            foreach (int type in manager.PlayerTypes())
                offset += xde_int.serialize(dest, type, offset);
            return offset - initialOffset;
        }

        public override int Deserialize(byte[] src, PlayerManager manager, int offset)
        {
            int initialOffset = offset;
            int loadedVersion = 0, count = 0;
            offset += xde_int.deserialize(src, ref loadedVersion, offset);
            // An unknown version returns after the version int, so RefreshAllPlayers is not called
            // and the current players are left as they are.
            if (loadedVersion != 0)
            {
                Debug.LogError("Cannot deserialize PlayerManager : version " + loadedVersion + " not supported");
                return offset - initialOffset;
            }
            offset += xde_int.deserialize(src, ref count, offset);
            // Types are read in order into a list; for example, version 0, count 2, then types 1
            // and 3 give [1, 3].
            var types = new List<int>(count);
            for (int i = 0; i < count; i++)
            {
                int type = 0;
                offset += xde_int.deserialize(src, ref type, offset);
                types.Add(type);
            }
            manager.RefreshAllPlayers(types);
            return offset - initialOffset;
        }
    }
}
