/*
 * Protobuf base for animation tracks. Each track names its target by Guid, and include tags 10 to
 * 13 pick the track subtype.
 */
using ProtoBuf;
using System;

namespace Calnelix.Serialization.Core
{
  [ProtoContract]
  [ProtoInclude(10, typeof(TrackAlpha))]
  [ProtoInclude(11, typeof(TrackColor))]
  [ProtoInclude(12, typeof(TrackQuaternionPositionScale))]
  [ProtoInclude(13, typeof(TrackCatiaTransform))]
  public class TrackBase
  {
    [ProtoMember(1)]
    public Guid TargetId { get; set; }
  }
}
