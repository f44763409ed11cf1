using System;

namespace Calnelix.SDK.Maths
{
    /// <summary>
    /// A rotation quaternion (X, Y, Z vector part, W scalar part); a new one is the identity.
    /// </summary>
    public class Quaternion3D
    {
        public float X { get; set; }
        public float Y { get; set; }
        public float Z { get; set; }
        public float W { get; set; } = 1f;

        public float Length()
        {
            return (float)Math.Sqrt(X * X + Y * Y + Z * Z + W * W);
        }

        public void Normalize()
        {
            var l = Length();
            if (l == 0)
                return;
            X /= l;
            Y /= l;
            Z /= l;
            W /= l;
        }

        /// <summary>
        /// Conjugate divided by the squared length, the exact inverse also for a non-unit quaternion.
        /// </summary>
        public Quaternion3D Inverse()
        {
            var n = X * X + Y * Y + Z * Z + W * W;
            return new Quaternion3D { X = -X / n, Y = -Y / n, Z = -Z / n, W = W / n };
        }

        public static Quaternion3D operator -(Quaternion3D a, Quaternion3D b)
        {
            return new Quaternion3D { X = a.X - b.X, Y = a.Y - b.Y, Z = a.Z - b.Z, W = a.W - b.W };
        }

        /// <summary>
        /// Hamilton product: rotating by the result is rotating by b, then by a.
        /// </summary>
        public static Quaternion3D operator *(Quaternion3D a, Quaternion3D b)
        {
            return new Quaternion3D
            {
                W = a.W * b.W - a.X * b.X - a.Y * b.Y - a.Z * b.Z,
                X = a.W * b.X + a.X * b.W + a.Y * b.Z - a.Z * b.Y,
                Y = a.W * b.Y - a.X * b.Z + a.Y * b.W + a.Z * b.X,
                Z = a.W * b.Z + a.X * b.Y - a.Y * b.X + a.Z * b.W
            };
        }

        /// <summary>
        /// Rotates v by the unit quaternion q (q v q*).
        /// </summary>
        public static Vector3D operator *(Quaternion3D q, Vector3D v)
        {
            var u = new Vector3D(q.X, q.Y, q.Z);
            var t = Vector3D.Cross(u, v);
            t = new Vector3D(2 * t.X, 2 * t.Y, 2 * t.Z);
            var c = Vector3D.Cross(u, t);
            return new Vector3D(v.X + q.W * t.X + c.X, v.Y + q.W * t.Y + c.Y, v.Z + q.W * t.Z + c.Z);
        }

        public override string ToString()
        {
            return string.Format("({0}, {1}, {2}, {3})", X, Y, Z, W);
        }
    }
}
