/*
 * Protobuf line drawing types. LineStyle gives the color, shape and size of a line, and Segment
 * joins two positions with its own style.
 */
using ProtoBuf;


namespace Calnelix.Serialization.Core
{
  [ProtoContract]
  public class LineStyle
  {
    [ProtoMember(1)]
    public ColorRGB LineColor { get; set; }

    [ProtoMember(2)]
    public LineShape Shape { get; set; }

    [ProtoMember(3)]
    public float LineSize { get; set; }
  }

  [ProtoContract]
  public class Segment
  {
    [ProtoMember(1)]
    public Position Point1 { get; set; }

    [ProtoMember(2)]
    public Position Point2 { get; set; }

    [ProtoMember(3)]
    public LineStyle Style { get; set; }
  }
}
