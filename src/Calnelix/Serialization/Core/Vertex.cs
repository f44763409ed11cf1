using Calnelix.Serialization.Intrefaces;
using ProtoBuf;
using System;

namespace Calnelix.Serialization.Core
{
    [ProtoContract]
    public class Vertex : I3DPoint, IEquatable<Vertex>
    {
        /// <summary>
        /// The parameterless constructor is kept for deserialization and leaves the coordinates at
        /// 0.
        /// </summary>
        public Vertex() { }

        public Vertex(float x, float y, float z)
        {
            X = x;
            Y = y;
            Z = z;
        }

        [ProtoMember(1, IsRequired = true)]
        /// <summary>
        /// X coordinate of the vertex
        /// </summary>
        public float X { get; set; }
        [ProtoMember(2, IsRequired = true)]
        /// <summary>
        /// Y coordinate of the vertex
        /// </summary>
        public float Y { get; set; }
        [ProtoMember(3, IsRequired = true)]
        /// <summary>
        /// Z coordinate of the vertex
        /// </summary>
        public float Z { get; set; }

        /// <summary>
        /// Compare with another vertex
        /// </summary>
        /// <param name="other"></param>
        /// <returns></returns>
        public bool Equals(Vertex other)
        {
            return this.X == other.X &&
                   this.Y == other.Y &&
                   this.Z == other.Z;
        }

        /// <summary>
        /// XOR of the per-axis hashes: permuted coordinates such as (1,2,3) and (3,2,1) give the
        /// same hash, and so does any vertex with two equal coordinates.
        /// </summary>
        public override int GetHashCode()
        {
            int hashX = this.X.GetHashCode();
            int hashY = this.Y.GetHashCode();
            int hashZ = this.Z.GetHashCode();
            return hashX ^ hashY ^ hashZ;
        }
    }
}
