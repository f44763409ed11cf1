/*
 * Transformation track of KeyQuaternionPositionScale keys, with T0 and TF of the same
 * TransformationQuaternionScale type as the keys.
 */
using ProtoBuf;

using System.Collections.Generic;

namespace Calnelix.Serialization.Core
{
  [ProtoContract]
  public class TrackQuaternionPositionScale : TrackBase
  {
    [ProtoMember(1)]
    public List<KeyQuaternionPositionScale> Keys { get; set; }

    [ProtoMember(2)]
    public TransformationQuaternionScale T0 { get; set; }

    [ProtoMember(3)]
    public TransformationQuaternionScale TF { get; set; }
  }
}
