/*
 * Triangle mesh as a vertex list plus vertex indices, three per triangle. Normals, UV and colors
 * are optional lists; UV holds u,v pairs flattened into one float list.
 */
using System.Collections.Generic;
using ProtoBuf;

namespace Calnelix.Serialization.Core
{
  [ProtoContract]
  public class MeshIndexedTriangles : MeshBase
  {
    [ProtoMember(1, IsRequired = true)] public List<Vertex> Vertices { get; set; }
    [ProtoMember(2)] public List<Normal> Normals { get; set; }
    /// <summary>
    /// The OBJ loader writes these indices 0-based, for example a face 'f 1 2 3' becomes 0, 1, 2.
    /// </summary>
    [ProtoMember(3, IsRequired = true)] public List<int> TriangleIdexes { get; set; }
    [ProtoMember(4, IsRequired = false)] public List<float> UV { get; set; }
    [ProtoMember(5, IsRequired = false)] public List<Color> Colors { get; set; }
  }
}
