using System;
using System.Collections.Generic;
using ProtoBuf;

namespace Calnelix.Serialization.Core
{
  /// <summary>
  /// An object model is a collection of MeshBase (<see cref="MeshBase"/>) that contain graphical definition (points, triangles, etc)
  /// </summary>
  [ProtoContract]
  public class ObjectModel
  {
    /// <summary>
    /// A new id is generated per instance and replaced by the saved one on load.
    /// </summary>
    [ProtoMember(1, IsRequired = true)] public Guid Id { get; set; } = Guid.NewGuid();
    /// <summary>
    /// Entries may be any MeshBase subtype; each keeps its subtype tag.
    /// </summary>
    [ProtoMember(2, IsRequired = true)] public List<MeshBase> Meshes { get; set; }
    [ProtoMember(3)] public string Name { get; set; }
    [ProtoMember(4)] public string ExternalId { get; set; }
    [ProtoMember(5, IsRequired = true)] public Guid MaterialId { get; set; }
  }
}
