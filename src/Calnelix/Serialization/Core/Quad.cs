/*
 * Rectangle primitive given by lengths along X and Y and a 2D offset, all required.
 */
using ProtoBuf;

namespace Calnelix.Serialization.Core
{
  [ProtoContract]
  public class Quad : Primitive
  {
    [ProtoMember(1, IsRequired = true)] public float LengthX;
    [ProtoMember(2, IsRequired = true)] public float LengthY;
    [ProtoMember(3, IsRequired = true)] public float OffsetX;
    [ProtoMember(4, IsRequired = true)] public float OffsetY;
  }
}
