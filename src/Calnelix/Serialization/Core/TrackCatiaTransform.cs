/*
 * Track of KeyCatiaTrans keys whose T0 and TF are TransformationQuaternionScale values, not
 * TransformationCatia.
 */
using ProtoBuf;

using System.Collections.Generic;

namespace Calnelix.Serialization.Core
{
  [ProtoContract]
  public class TrackCatiaTransform : TrackBase
  {
    [ProtoMember(1)]
    public List<KeyCatiaTrans> Keys { get; set; }

    [ProtoMember(2)]
    public TransformationQuaternionScale T0 { get; set; }

    [ProtoMember(3)]
    public TransformationQuaternionScale TF { get; set; }
  }
}
