/*
 * Computes the Euclidean distance between two Positions, and the direction from one Position to
 * another.
 */
using Calnelix.SDK.Maths;
using Calnelix.Serialization.Core;
using System;

namespace Calnelix.Serialization.Tools
{
    public static class MathExtensions
    {
        public static float DistanceTo(this Position point1, Position point2)
        {
            var dx = point2.X - point1.X;
            var dy = point2.Y - point1.Y;
            var dz = point2.Z - point1.Z;
            // Example: from (0,0,0) to (3,4,0), the result is sqrt(9+16+0) = 5.
            return (float)Math.Sqrt(dx * dx + dy * dy + dz * dz);
        }

        public static Vector3D NormalizedVectorTo(this Position point1, Position point2)
        {
            // The vector runs from point1 to point2. For example, (0,0,0) to (0,2,0) gives (0,2,0)
            // before normalization.
            Vector3D V = new Vector3D(point2.X - point1.X, point2.Y - point1.Y, point2.Z - point1.Z);
            V.Normalize();
            return V;
        }
    }
}
