/*
 * Abstract protobuf root for meshes; include tags 1000 and 2000 select indexed-triangle meshes or
 * primitives.
 */
using ProtoBuf;

namespace Calnelix.Serialization.Core
{
  [ProtoContract]
  [ProtoInclude(1000, typeof(MeshIndexedTriangles))]
  [ProtoInclude(2000, typeof(Primitive))]
  public abstract class MeshBase
  {
    protected MeshBase(){}
  }
}
