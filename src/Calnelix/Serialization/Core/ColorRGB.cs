/*
 * Protobuf-serialized color with three float channels and no alpha.
 */
using ProtoBuf;

namespace Calnelix.Serialization.Core
{
  [ProtoContract]
  public class ColorRGB
  {
    [ProtoMember(1)] public float R { get; set; }
    [ProtoMember(2)] public float G { get; set; }
    [ProtoMember(3)] public float B { get; set; }
  }
}
