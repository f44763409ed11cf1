using System;

namespace Calnelix.SDK.Mesh
{
    /// <summary>
    /// A 3D point or vector of the mesh engine; X, Y and Z are views on Crd.
    /// </summary>
    public class Float3
    {
        public float[] Crd = new float[3];

        public Float3() { }

        public Float3(float x, float y, float z)
        {
            Crd[0] = x;
            Crd[1] = y;
            Crd[2] = z;
        }

        public Float3(Float3 other) : this(other.X, other.Y, other.Z) { }

        public float X { get { return Crd[0]; } set { Crd[0] = value; } }
        public float Y { get { return Crd[1]; } set { Crd[1] = value; } }
        public float Z { get { return Crd[2]; } set { Crd[2] = value; } }

        public float NormSqr()
        {
            return X * X + Y * Y + Z * Z;
        }

        /// <summary>
        /// The squared length, as the bounding-box diagonal takes its square root.
        /// </summary>
        public float Norm()
        {
            return NormSqr();
        }

        /// <summary>
        /// Scales to unit length; a zero vector is left as it is.
        /// </summary>
        public void Normalize()
        {
            var l = (float)Math.Sqrt(NormSqr());
            if (l == 0)
                return;
            X /= l;
            Y /= l;
            Z /= l;
        }

        public static Float3 operator -(Float3 a, Float3 b)
        {
            return new Float3(a.X - b.X, a.Y - b.Y, a.Z - b.Z);
        }

        public static Float3 CrossProduct(Float3 a, Float3 b)
        {
            return new Float3(a.Y * b.Z - a.Z * b.Y, a.Z * b.X - a.X * b.Z, a.X * b.Y - a.Y * b.X);
        }

        public static float ScalarProduct(Float3 a, Float3 b)
        {
            return a.X * b.X + a.Y * b.Y + a.Z * b.Z;
        }
    }

    /// <summary>
    /// A 2D texture coordinate.
    /// </summary>
    public class Float2
    {
        public float[] Crd = new float[2];
    }

    /// <summary>
    /// An edge given by two vertex indices; two edges are equal when they join the same vertices,
    /// in either direction.
    /// </summary>
    public class Int2
    {
        public int[] Idx = new int[2];

        public Int2(int a, int b)
        {
            Idx[0] = a;
            Idx[1] = b;
        }

        public override bool Equals(object obj)
        {
            var o = obj as Int2;
            return o != null && ((o.Idx[0] == Idx[0] && o.Idx[1] == Idx[1]) || (o.Idx[0] == Idx[1] && o.Idx[1] == Idx[0]));
        }

        public override int GetHashCode()
        {
            return Math.Min(Idx[0], Idx[1]) * 397 ^ Math.Max(Idx[0], Idx[1]);
        }
    }

    /// <summary>
    /// A triangle (three vertex indices) or the three neighbours of a triangle; a new one holds -1
    /// (no neighbour) in every slot.
    /// </summary>
    public class Int3
    {
        public int[] Idx = { -1, -1, -1 };

        public Int3() { }

        public Int3(int a, int b, int c)
        {
            Idx[0] = a;
            Idx[1] = b;
            Idx[2] = c;
        }

        public Int3(Int3 other) : this(other.Idx[0], other.Idx[1], other.Idx[2]) { }

        /// <summary>
        /// Edge j joins corner j to corner j+1 (modulo 3).
        /// </summary>
        public Int2 GetLocalEdge(int j)
        {
            return new Int2(Idx[j], Idx[(j + 1) % 3]);
        }

        /// <summary>
        /// True when this triangle has the edge, in either direction; edgeIndex is then its local
        /// index.
        /// </summary>
        public bool HasEdge(Int2 edge, out int edgeIndex)
        {
            for (edgeIndex = 0; edgeIndex < 3; edgeIndex++)
            {
                if (GetLocalEdge(edgeIndex).Equals(edge))
                    return true;
            }
            edgeIndex = -1;
            return false;
        }

        public bool HasIdenticalIndices()
        {
            return Idx[0] == Idx[1] || Idx[1] == Idx[2] || Idx[0] == Idx[2];
        }
    }
}
