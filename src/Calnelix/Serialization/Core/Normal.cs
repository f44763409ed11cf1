/*
 * Protobuf 3D normal vector implementing I3DPoint, with an empty constructor and one that sets X,
 * Y and Z.
 */
using System;
using Calnelix.Serialization.Intrefaces;
using ProtoBuf;

namespace Calnelix.Serialization.Core
{
  [ProtoContract]
  public class Normal: I3DPoint, IEquatable<Normal>
  {

    public Normal()
    { }

    public Normal(float x, float y, float z)
    {
      this.X = x;
      this.Y = y;
      this.Z = z;
    }

    [ProtoMember(1, IsRequired = true)]
    public float X { get; set; }

    [ProtoMember(2, IsRequired = true)]
    public float Y { get; set; }

    [ProtoMember(3, IsRequired = true)]
    public float Z { get; set; }

    /// <summary>
    /// Exact float equality on all three components. GetHashCode XORs the same three hashes, so
    /// equal normals hash equal, though (1,2,3) and (2,1,3) also share a hash.
    /// </summary>
    public bool Equals(Normal other)
    => this.X == other.X &&
       this.Y == other.Y &&
       this.Z == other.Z;

    public override int GetHashCode() => this.X.GetHashCode() ^
                                         this.Y.GetHashCode() ^ 
                                         this.Z.GetHashCode();
  }
}
