/*
 * Holds a rotation quaternion as four floats for protobuf-net, with W under field 1 and X, Y, Z
 * under fields 2 to 4. A new instance is the identity rotation (0,0,0,1), set both by the property
 * initializer and by the parameterless constructor.
 */
using ProtoBuf;
using System.ComponentModel;

namespace Calnelix.Serialization.Core
{
    /// <summary>
    /// Rotation quaternion
    /// </summary>
    [ProtoContract]
    public class Quaternion
    {
        [ProtoMember(2, IsRequired = true)]
        public float X { get; set; }

        [ProtoMember(3, IsRequired = true)]
        public float Y { get; set; }

        [ProtoMember(4, IsRequired = true)]
        public float Z { get; set; }

        /// <summary>
        /// IsRequired makes protobuf-net write W even when it equals the DefaultValue of 1.
        /// </summary>
        [DefaultValue(1)]
        [ProtoMember(1, IsRequired = true)]
        public float W { get; set; } = 1f;

        public Quaternion()
        {
            X = 0f;
            Y = 0f;
            Z = 0f;
            W = 1f;
        }

        public Quaternion(float x, float y, float z, float w)
        {
            X = x;
            Y = y;
            Z = z;
            W = w;
        }

        public override string ToString()
        {
            // Prints X, Y, Z, W in that order, which differs from the W-first field numbering,
            // using the current thread culture.
            return string.Format("{0},{1},{2},{3}", X, Y, Z, W);
        }
    }
}
