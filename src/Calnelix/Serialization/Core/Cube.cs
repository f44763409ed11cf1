/*
 * Protobuf contract that extends Primitive with three lengths and three offsets as public fields.
 * IsRequired makes protobuf-net write each one even when it is zero.
 */
namespace Calnelix.Serialization.Core
{
    [ProtoBuf.ProtoContract]
    public class Cube : Primitive
    {
        [ProtoBuf.ProtoMember(1, IsRequired = true)]
        public float LengthX;

        [ProtoBuf.ProtoMember(2, IsRequired = true)]
        public float LengthY;

        [ProtoBuf.ProtoMember(3, IsRequired = true)]
        public float LengthZ;

        [ProtoBuf.ProtoMember(4, IsRequired = true)]
        public float OffsetX;

        [ProtoBuf.ProtoMember(5, IsRequired = true)]
        public float OffsetY;

        [ProtoBuf.ProtoMember(6, IsRequired = true)]
        public float OffsetZ;

    }
}
