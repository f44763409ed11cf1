/*
 * Color animation track: a list of KeyColor keys plus ColorRGB T0 and TF values.
 */
using System.Collections.Generic;
using ProtoBuf;

namespace Calnelix.Serialization.Core
{
  [ProtoContract]
  public class TrackColor : TrackBase
  {
    [ProtoMember(1)]
    public List<KeyColor> Keys { get; set; }

    [ProtoMember(2)]
    public ColorRGB T0 { get; set; }

    [ProtoMember(3)]
    public ColorRGB TF { get; set; }
  }
}
