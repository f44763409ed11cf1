using System;

namespace Calnelix.SDK.Maths
{
    /// <summary>
    /// A 3D vector or point in single precision.
    /// </summary>
    public class Vector3D
    {
        public float X { get; set; }
        public float Y { get; set; }
        public float Z { get; set; }

        public Vector3D() { }

        public Vector3D(float x, float y, float z)
        {
            X = x;
            Y = y;
            Z = z;
        }

        public float Length
        {
            get { return (float)Math.Sqrt(X * X + Y * Y + Z * Z); }
        }

        /// <summary>
        /// Scales this vector to unit length; a zero vector is left as it is.
        /// </summary>
        public void Normalize()
        {
            var l = Length;
            if (l == 0)
                return;
            X /= l;
            Y /= l;
            Z /= l;
        }

        /// <summary>
        /// Component-wise product.
        /// </summary>
        public Vector3D Scale(Vector3D s)
        {
            return new Vector3D(X * s.X, Y * s.Y, Z * s.Z);
        }

        /// <summary>
        /// Component-wise inverse, so that v.Scale(Inverse(v)) is (1,1,1).
        /// </summary>
        public static Vector3D Inverse(Vector3D v)
        {
            return new Vector3D(1f / v.X, 1f / v.Y, 1f / v.Z);
        }

        public static Vector3D Cross(Vector3D a, Vector3D b)
        {
            return new Vector3D(a.Y * b.Z - a.Z * b.Y, a.Z * b.X - a.X * b.Z, a.X * b.Y - a.Y * b.X);
        }

        /// <summary>
        /// Unit normal of the triangle v[0], v[1], v[2] (counter-clockwise winding).
        /// </summary>
        public static bool ComputeTriangleNormal(Vector3D[] v, out Vector3D normal)
        {
            normal = Cross(v[1] - v[0], v[2] - v[0]);
            normal.Normalize();
            return true;
        }

        public static Vector3D operator +(Vector3D a, Vector3D b)
        {
            return new Vector3D(a.X + b.X, a.Y + b.Y, a.Z + b.Z);
        }

        public static Vector3D operator -(Vector3D a, Vector3D b)
        {
            return new Vector3D(a.X - b.X, a.Y - b.Y, a.Z - b.Z);
        }

        public override string ToString()
        {
            return string.Format("({0}, {1}, {2})", X, Y, Z);
        }
    }
}
