using System;
using UnityEngine;

namespace xde.unity.math
{
    /// <summary>
    /// Double-precision 2D vector of the server's wire types; converts to and from Unity's Vector2.
    /// </summary>
    [Serializable]
    public struct Vector2d
    {
        public double x;
        public double y;

        public Vector2d(double x, double y) { this.x = x; this.y = y; }

        public static implicit operator Vector2d(Vector2 v) { return new Vector2d(v.x, v.y); }
        public static implicit operator Vector2(Vector2d v) { return new Vector2((float)v.x, (float)v.y); }

        public override bool Equals(object o) { return o is Vector2d && this == (Vector2d)o; }
        public override int GetHashCode() { return x.GetHashCode() ^ (y.GetHashCode() << 2); }
        public static bool operator ==(Vector2d l, Vector2d r) { return l.x == r.x && l.y == r.y; }
        public static bool operator !=(Vector2d l, Vector2d r) { return !(l == r); }
    }

    /// <summary>
    /// Double-precision 3D vector of the server's wire types; converts to and from Unity's Vector3.
    /// </summary>
    [Serializable]
    public struct Vector3d
    {
        public double x;
        public double y;
        public double z;

        public Vector3d(double x, double y, double z) { this.x = x; this.y = y; this.z = z; }

        public static implicit operator Vector3d(Vector3 v) { return new Vector3d(v.x, v.y, v.z); }
        public static implicit operator Vector3(Vector3d v) { return new Vector3((float)v.x, (float)v.y, (float)v.z); }

        public override bool Equals(object o) { return o is Vector3d && this == (Vector3d)o; }
        public override int GetHashCode() { return x.GetHashCode() ^ (y.GetHashCode() << 2) ^ (z.GetHashCode() >> 2); }
        public static bool operator ==(Vector3d l, Vector3d r) { return l.x == r.x && l.y == r.y && l.z == r.z; }
        public static bool operator !=(Vector3d l, Vector3d r) { return !(l == r); }
    }

    /// <summary>
    /// Double-precision rotation quaternion (x, y, z, w), w the scalar part.
    /// </summary>
    [Serializable]
    public struct Quaterniond
    {
        public double x;
        public double y;
        public double z;
        public double w;

        public Quaterniond(double x, double y, double z, double w) { this.x = x; this.y = y; this.z = z; this.w = w; }

        public static Quaterniond identity { get { return new Quaterniond(0, 0, 0, 1); } }

        public static implicit operator Quaterniond(Quaternion q) { return new Quaterniond(q.x, q.y, q.z, q.w); }
        public static implicit operator Quaternion(Quaterniond q) { return new Quaternion((float)q.x, (float)q.y, (float)q.z, (float)q.w); }

        /// <summary>
        /// The unit quaternion along q; a zero quaternion gives the identity.
        /// </summary>
        public static Quaterniond Normalize(Quaterniond q)
        {
            double n = Math.Sqrt(q.x * q.x + q.y * q.y + q.z * q.z + q.w * q.w);
            return n > 0 ? new Quaterniond(q.x / n, q.y / n, q.z / n, q.w / n) : identity;
        }

        /// <summary>
        /// Unity's float rotation to the double one, normalized.
        /// </summary>
        public static Quaterniond CastAndNormalize(Quaternion q) { return Normalize(q); }

        /// <summary>
        /// The double rotation to Unity's float one, normalized before the cast.
        /// </summary>
        public static Quaternion CastAndNormalize(Quaterniond q) { return Normalize(q); }

        public static Quaterniond Inverse(Quaterniond q)
        {
            double n2 = q.x * q.x + q.y * q.y + q.z * q.z + q.w * q.w;
            return new Quaterniond(-q.x / n2, -q.y / n2, -q.z / n2, q.w / n2);
        }

        public static Quaterniond operator *(Quaterniond a, Quaterniond b)
        {
            return new Quaterniond(
                a.w * b.x + a.x * b.w + a.y * b.z - a.z * b.y,
                a.w * b.y - a.x * b.z + a.y * b.w + a.z * b.x,
                a.w * b.z + a.x * b.y - a.y * b.x + a.z * b.w,
                a.w * b.w - a.x * b.x - a.y * b.y - a.z * b.z);
        }

        /// <summary>
        /// Rotates v by q (v + 2w(u×v) + 2u×(u×v) for a unit q = (u, w)).
        /// </summary>
        public static Vector3d operator *(Quaterniond q, Vector3d v)
        {
            double tx = 2 * (q.y * v.z - q.z * v.y), ty = 2 * (q.z * v.x - q.x * v.z), tz = 2 * (q.x * v.y - q.y * v.x);
            return new Vector3d(
                v.x + q.w * tx + (q.y * tz - q.z * ty),
                v.y + q.w * ty + (q.z * tx - q.x * tz),
                v.z + q.w * tz + (q.x * ty - q.y * tx));
        }

        public override bool Equals(object o) { return o is Quaterniond && this == (Quaterniond)o; }
        public override int GetHashCode() { return x.GetHashCode() ^ (y.GetHashCode() << 2) ^ (z.GetHashCode() >> 2) ^ (w.GetHashCode() >> 1); }
        public static bool operator ==(Quaterniond l, Quaterniond r) { return l.x == r.x && l.y == r.y && l.z == r.z && l.w == r.w; }
        public static bool operator !=(Quaterniond l, Quaterniond r) { return !(l == r); }
    }
}
