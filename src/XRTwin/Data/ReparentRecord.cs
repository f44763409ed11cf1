/*
 * Stores one hierarchy move for the undo history. For each moved entity it keeps the ref, old
 * parent ref, depth and old child index. For the move as a whole it keeps the destination ref and
 * the drop action.
 */
using System.Collections.Generic;
using System.IO;

namespace XRTwin.Data
{
    public class ReparentRecord : IXRRecord
    {
        public string Name => "reparent";
        public List<EntityInfo> MovedEntitiesInfo { get; set; }
        public MovementInfo MoveInfo { get; set; }

        public ReparentRecord(List<EntityInfo> p_movedEntitiesInfo, MovementInfo p_moveInfo)
        {
            MovedEntitiesInfo = p_movedEntitiesInfo;
            MoveInfo = p_moveInfo;
        }

        public void Serialize(Stream p_stream, BinaryWriter p_writer) { }

        public void Deserialize(Stream p_stream, BinaryReader p_reader) { }

        public struct EntityInfo
        {
            public readonly int entityRef;
            public readonly int parentsRef;
            public readonly int depth;
            /// <summary>
            /// Position among the old parent's children, used by Undo to reinsert the entity at the
            /// same place.
            /// </summary>
            public readonly int index;

            public EntityInfo(int p_entityRef, int p_parentRef, int p_depth, int p_index)
            {
                this.entityRef = p_entityRef;
                this.parentsRef = p_parentRef;
                this.depth = p_depth;
                this.index = p_index; 
            }
        }

        public struct MovementInfo
        {
            public readonly int destinationRef;
            /// <summary>
            /// The ItemDropAction value cast to int; Redo casts it back.
            /// </summary>
            public readonly int dropAction;

            public MovementInfo(int p_destinationRef, int p_dropAction)
            {
                destinationRef = p_destinationRef;
                dropAction = p_dropAction;
            }
        }
    }
}
