/*
 * Base for analytic shapes under MeshBase. Include tags 1001 to 1005 pick the shape, and Color
 * stays null unless set.
 */
using ProtoBuf;

namespace Calnelix.Serialization.Core
{
  [ProtoContract]
  [ProtoInclude(1001, typeof(Sphere))]
  [ProtoInclude(1002, typeof(Cube))]
  [ProtoInclude(1003, typeof(Cylinder))]
  [ProtoInclude(1004, typeof(Quad))]
  [ProtoInclude(1005, typeof(Point))]
  public class Primitive : MeshBase
  {
    [ProtoMember(15, IsRequired = false)] public Color Color { get; set; } = null;
  }
}
