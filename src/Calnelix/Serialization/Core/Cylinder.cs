/*
 * Cylinder primitive whose fields are all required floats. Radius and TopRadius are separate, so
 * the two ends may differ, and the offsets place it on three axes.
 */
using ProtoBuf;

namespace Calnelix.Serialization.Core
{
  [ProtoContract]
  public class Cylinder : Primitive
  {
    [ProtoMember(1, IsRequired = true)] public float Radius;
    [ProtoMember(2, IsRequired = true)] public float TopRadius;
    [ProtoMember(3, IsRequired = true)] public float Height;
    [ProtoMember(4, IsRequired = true)] public float OffsetX;
    [ProtoMember(5, IsRequired = true)] public float OffsetY;
    [ProtoMember(6, IsRequired = true)] public float OffsetZ;
  }
}
