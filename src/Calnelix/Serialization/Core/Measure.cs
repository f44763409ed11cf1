/*
 * Protobuf model for measurement annotations. Measure holds the shared label, two anchors, a line
 * style and the segments and circles to draw. DistanceMeasure and AngleMeasure extend it, and
 * MeasuresData keeps the two kinds in separate lists that start empty.
 */
using ProtoBuf;

using System.Collections.Generic;

namespace Calnelix.Serialization.Core
{
  /// <summary>
  /// Include tags 100 and 200 stay clear of Measure's own fields 1 to 6. Subtype members numbered
  /// from 100 and 200 live in the nested subtype message, so they do not collide with the include
  /// tags.
  /// </summary>
  [ProtoContract]
  [ProtoInclude(100, typeof(DistanceMeasure))]
  [ProtoInclude(200, typeof(AngleMeasure))]
  public class Measure
  {
    [ProtoMember(1)]
    public Label MeasureLabel { get; set; }

    [ProtoMember(2)]
    public Position Anchor1 { get; set; }

    [ProtoMember(3)]
    public Position Anchor2 { get; set; }

    [ProtoMember(4)]
    public LineStyle Style { get; set; }

    [ProtoMember(5)]
    public List<Segment> SegmentList { get; set; } = new List<Segment>();

    [ProtoMember(6)]
    public List<Circle> CircleList { get; set; } = new List<Circle>();
  }

  [ProtoContract]
  public class DistanceMeasure : Measure
  {
    [ProtoMember(100)]
    public Position LabelLinePos { get; set; }

    [ProtoMember(101)]
    public Position ArrowHead1 { get; set; }

    [ProtoMember(102)]
    public Position ArrowHead2 { get; set; }
  }

  [ProtoContract]
  public class AngleMeasure : Measure
  {
    [ProtoMember(200)]
    public Position CenterPos { get; set; }

    [ProtoMember(201)]
    public Position ArcPos { get; set; }
  }

  [ProtoContract]
  public class MeasuresData
  {
    [ProtoMember(1)]
    public List<DistanceMeasure> Distances { get; set; } = new List<DistanceMeasure>();

    [ProtoMember(2)]
    public List<AngleMeasure> Angles { get; set; } = new List<AngleMeasure>();
  }
}
