/*
 * Protobuf 3D point implementing I3DPoint, with required X, Y and Z fields. ToString prints them
 * separated by commas, so (1,2,3) gives '1,2,3'.
 */
using ProtoBuf;
using Calnelix.Serialization.Intrefaces;

namespace Calnelix.Serialization.Core
{
  [ProtoContract]
  public class Position: I3DPoint
  {
    public Position(){}

    public Position(float x, float y, float z)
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

    public override string ToString() { return $"{X},{Y},{Z}"; }
  }
}
