/*
 * Sphere primitive with a radius, a 3D offset and per-axis scale factors; all seven floats are
 * required protobuf fields.
 */
using ProtoBuf;

namespace Calnelix.Serialization.Core
{
  [ProtoContract]
  public class Sphere : Primitive
  {
    [ProtoMember(1, IsRequired = true)] public float Radius;
    [ProtoMember(2, IsRequired = true)] public float OffsetX;
    [ProtoMember(3, IsRequired = true)] public float OffsetY;
    [ProtoMember(4, IsRequired = true)] public float OffsetZ;
    [ProtoMember(5, IsRequired = true)] public float ScaleX;
    [ProtoMember(6, IsRequired = true)] public float ScaleY;
    [ProtoMember(7, IsRequired = true)] public float ScaleZ;
  }
}
