/*
 * Protobuf polyline stored as a list of segments, empty by default.
 */
using System.Collections.Generic;
using ProtoBuf;

namespace Calnelix.Serialization.Core
{
  [ProtoContract]
  public class Polyligne
  {
    [ProtoMember(1)]
    public List<Segment> SegmentList { get; set; } = new List<Segment>();
  }
}
