/*
 * Protobuf-net contract that holds a target Guid, a Position and an integer Id as fields 1, 2 and
 * 3.
 */
using System;

namespace Calnelix.Serialization.Core
{
    [ProtoBuf.ProtoContract]
    public class Anchor
    {
        [ProtoBuf.ProtoMember(1)]
        public Guid TargetId { get; set; }

        [ProtoBuf.ProtoMember(2)]
        public Position Position { get; set; }

        [ProtoBuf.ProtoMember(3)]
        public int Id { get; set; }
    }
}
