/*
 * Scene-graph node serialized with protobuf. Each node has an Id that defaults to a new Guid, a
 * required transformation, child nodes and the Guids of the objects it references. ToString
 * returns the Name.
 */
using System;
using System.Collections.Generic;
using ProtoBuf;
using Calnelix.Serialization.Intrefaces;
namespace Calnelix.Serialization.Core
{
  [ProtoContract]
  public class Node
  {
    /// <summary>
    /// Link to the parent
    /// </summary>
    [ProtoMember(1, IsRequired = true)] public Guid Id { get; set; } = Guid.NewGuid();
    [ProtoMember(2, IsRequired = true)] public TransformationBase Transformation { get; set; }
    [ProtoMember(3)] public List<Node> Childs { get; set; }
    [ProtoMember(4)] public List<Guid> ObjectIds { get; set; }

    [ProtoMember(5)] public string Name { get; set; }

    public override string ToString() {return Name;}
  }
}
