/*
 * Extension methods that convert between the SDK maths types and the serialization Core types.
 * Each one builds a new object and copies the components by name, without normalizing, scaling or
 * reordering axes, so a round trip such as Vertex to Position and back gives the same X, Y and Z.
 */
using Calnelix.SDK.Maths;
using Calnelix.Serialization.Core;

namespace Calnelix.Serialization.Tools
{
    public static class CoreExtensions
    {
        public static Quaternion3D ToQuaternion3D(this Quaternion q)
        {
            // W is set by name, so the result does not depend on any constructor argument order.
            return new Quaternion3D() { W = q.W, X = q.X, Y = q.Y, Z = q.Z };
        }

        public static Quaternion ToQuaternion(this Quaternion3D q)
        {
            // The arguments are passed as X, Y, Z, W. That order must match the Quaternion
            // constructor's parameters for the round trip with ToQuaternion3D to keep W as the
            // scalar part.
            return new Quaternion(q.X, q.Y, q.Z, q.W);
        }

        public static Vertex ToVertex(this Vector3D v)
        {
            return new Vertex() { X = v.X, Y = v.Y, Z = v.Z };
        }

        public static Vertex ToVertex(this Position v)
        {
            return new Vertex() { X = v.X, Y = v.Y, Z = v.Z };
        }

        public static Position ToPosition(this Vertex v)
        {
            return new Position() { X = v.X, Y = v.Y, Z = v.Z };
        }

        public static Vector3D ToVector3D(this Vertex v)
        {
            return new Vector3D { X = v.X, Y = v.Y, Z = v.Z };
        }

        /// <summary>
        /// The components are copied as they are. The Normal has unit length only if the source
        /// vector already had it.
        /// </summary>
        public static Normal ToNormal(this Vector3D v)
        {
            return new Normal() { X = v.X, Y = v.Y, Z = v.Z };
        }

        public static Normal ToNormal(this Position v)
        {
            return new Normal() { X = v.X, Y = v.Y, Z = v.Z };
        }

        public static Position ToPosition(this Normal v)
        {
            return new Position() { X = v.X, Y = v.Y, Z = v.Z };
        }

        public static Vector3D ToVector3D(this Position v)
        {
            return new Vector3D { X = v.X, Y = v.Y, Z = v.Z };
        }

        public static Position ToPosition(this Vector3D v)
        {
            return new Position() { X = v.X, Y = v.Y, Z = v.Z };
        }

        /// <summary>
        /// This overload returns a Vector3D rather than a Position. It accepts any I3DPoint
        /// implementation.
        /// </summary>
        public static Vector3D ToPosition(this Intrefaces.I3DPoint v)
        {
            return new Vector3D() { X = v.X, Y = v.Y, Z = v.Z };
        }
    }
}
