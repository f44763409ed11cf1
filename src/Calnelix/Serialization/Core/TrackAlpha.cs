/*
 * Alpha animation track: a list of KeyAlpha keys plus float T0 and TF values, tied to the
 * inherited TargetId.
 */
using System.Collections.Generic;
using ProtoBuf;

namespace Calnelix.Serialization.Core
{
  [ProtoContract]
  public class TrackAlpha : TrackBase
  {
    [ProtoMember(1)]
    public List<KeyAlpha> Keys { get; set; }

    [ProtoMember(2)]
    public float T0 { get; set; }

    [ProtoMember(3)]
    public float TF { get; set; }
  }
}
