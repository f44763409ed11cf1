/*
 * Protobuf-serialized RGBA color with float channels; R, G and B default to 0 and A to 1, giving
 * opaque black.
 */
using ProtoBuf;

namespace Calnelix.Serialization.Core
{
  [ProtoContract]
  public class Color
  {
    [ProtoMember(1)]
    public float R { get; set; } = 0;

    [ProtoMember(2)]
    public float G { get; set; } = 0;

    [ProtoMember(3)]
    public float B { get; set; } = 0;

    [ProtoMember(4)]
    public float A { get; set; } = 1;
  }
}
