/*
 * Protobuf model for a 2D overlay: a canvas of given height and width holding lists of placed
 * images and texts. TwoDimImage and TwoDimText each carry a size and an X/Y position. Text adds a
 * font size and a color, and images refer to a file by relative path. Both lists start empty, so a
 * new container serializes with no items.
 */
using System.Collections.Generic;
using ProtoBuf;

namespace Calnelix.Serialization.Core
{
  [ProtoContract]
  public class TwoDimDataContainer
  {
    [ProtoMember(1)]
    public float CanvasHeight { get; set; }

    [ProtoMember(2)]
    public float CanvasWidth { get; set; }

    [ProtoMember(3)]
    public List<TwoDimImage> Images { get; set; } = new List<TwoDimImage> { };

    [ProtoMember(4)]
    public List<TwoDimText> Texts { get; set; } = new List<TwoDimText> { };
  }

  [ProtoContract]
  public class TwoDimImage
  {
    [ProtoMember(1)]
    public string RelativePath { get; set; }

    [ProtoMember(2)]
    public float Height { get; set; }

    [ProtoMember(3)]
    public float Width { get; set; }

    [ProtoMember(4)]
    public float Xpos { get; set; }

    [ProtoMember(5)]
    public float Ypos { get; set; }
  }

  [ProtoContract]
  public class TwoDimText
  {
    [ProtoMember(1)]
    public string Text { get; set; }

    [ProtoMember(2)]
    public float Height { get; set; }

    [ProtoMember(3)]
    public float Width { get; set; }

    [ProtoMember(4)]
    public float Xpos { get; set; }

    [ProtoMember(5)]
    public float Ypos { get; set; }

    [ProtoMember(6)]
    public float TextSize { get; set; }

    [ProtoMember(7)]
    public ColorRGB TextColor { get; set; }
  }
}
