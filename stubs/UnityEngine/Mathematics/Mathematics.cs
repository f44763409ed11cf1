// Stand-in for the Unity package Unity.Mathematics: the vector and matrix types the combined-mesh jobs use (matrices
// are column-major, columns c0..c3) and the math functions they call, with their usual definitions, and the
// conversions to and from the engine's Vector3 and Matrix4x4.
using System;
using UnityEngine;

namespace Unity.Mathematics
{
    [Serializable]
    public struct int2 : IEquatable<int2>
    {
        public int x, y;
        public int2(int x, int y) { this.x = x; this.y = y; }
        public bool Equals(int2 other) { return x == other.x && y == other.y; }
    }

    [Serializable]
    public struct float2
    {
        public float x, y;
        public float2(float x, float y) { this.x = x; this.y = y; }
    }

    [Serializable]
    public struct float3
    {
        public float x, y, z;
        public float3(float v) { x = y = z = v; }
        public float3(float x, float y, float z) { this.x = x; this.y = y; this.z = z; }
        public static float3 operator +(float3 a, float3 b) { return new float3(a.x + b.x, a.y + b.y, a.z + b.z); }
        public static float3 operator -(float3 a, float3 b) { return new float3(a.x - b.x, a.y - b.y, a.z - b.z); }
        public static float3 operator *(float3 a, float b) { return new float3(a.x * b, a.y * b, a.z * b); }
        public static implicit operator Vector3(float3 v) { return new Vector3(v.x, v.y, v.z); }
        public static implicit operator float3(Vector3 v) { return new float3(v.x, v.y, v.z); }
    }

    [Serializable]
    public struct float4
    {
        public float x, y, z, w;
        public float4(float x, float y, float z, float w) { this.x = x; this.y = y; this.z = z; this.w = w; }
        public float4(float3 xyz, float w) : this(xyz.x, xyz.y, xyz.z, w) { }
        public float3 xyz { get { return new float3(x, y, z); } }
    }

    [Serializable]
    public struct float3x2
    {
        public float3 c0, c1;
        public float3x2(float3 c0, float3 c1) { this.c0 = c0; this.c1 = c1; }
    }

    [Serializable]
    public struct float3x3
    {
        public float3 c0, c1, c2;
        public float3x3(float3 c0, float3 c1, float3 c2) { this.c0 = c0; this.c1 = c1; this.c2 = c2; }
        public static explicit operator float3x3(float4x4 m) { return new float3x3(m.c0.xyz, m.c1.xyz, m.c2.xyz); }
    }

    [Serializable]
    public struct float4x4
    {
        public float4 c0, c1, c2, c3;
        public float4x4(float4 c0, float4 c1, float4 c2, float4 c3) { this.c0 = c0; this.c1 = c1; this.c2 = c2; this.c3 = c3; }
        public static readonly float4x4 identity = new float4x4(new float4(1, 0, 0, 0), new float4(0, 1, 0, 0), new float4(0, 0, 1, 0), new float4(0, 0, 0, 1));

        public static implicit operator float4x4(Matrix4x4 m)
        {
            return new float4x4(new float4(m.m00, m.m10, m.m20, m.m30), new float4(m.m01, m.m11, m.m21, m.m31),
                                new float4(m.m02, m.m12, m.m22, m.m32), new float4(m.m03, m.m13, m.m23, m.m33));
        }

        public static implicit operator Matrix4x4(float4x4 m)
        {
            var r = new Matrix4x4();
            r.m00 = m.c0.x; r.m10 = m.c0.y; r.m20 = m.c0.z; r.m30 = m.c0.w;
            r.m01 = m.c1.x; r.m11 = m.c1.y; r.m21 = m.c1.z; r.m31 = m.c1.w;
            r.m02 = m.c2.x; r.m12 = m.c2.y; r.m22 = m.c2.z; r.m32 = m.c2.w;
            r.m03 = m.c3.x; r.m13 = m.c3.y; r.m23 = m.c3.z; r.m33 = m.c3.w;
            return r;
        }
    }

    public static class math
    {
        public static float4 mul(float4x4 a, float4 b)
        {
            return new float4(a.c0.x * b.x + a.c1.x * b.y + a.c2.x * b.z + a.c3.x * b.w,
                              a.c0.y * b.x + a.c1.y * b.y + a.c2.y * b.z + a.c3.y * b.w,
                              a.c0.z * b.x + a.c1.z * b.y + a.c2.z * b.z + a.c3.z * b.w,
                              a.c0.w * b.x + a.c1.w * b.y + a.c2.w * b.z + a.c3.w * b.w);
        }

        public static float4x4 mul(float4x4 a, float4x4 b) { return new float4x4(mul(a, b.c0), mul(a, b.c1), mul(a, b.c2), mul(a, b.c3)); }
        /// <summary>
        /// A matrix with a determinant of exactly zero comes back as the zero matrix here, because
        /// the work goes through this stub's Matrix4x4.Inverse. Unity.Mathematics instead
        /// multiplies by the reciprocal of the determinant without a check, so it gives infinities
        /// or NaN.
        /// </summary>
        public static float4x4 inverse(float4x4 m) { return ((Matrix4x4)m).inverse; }
        public static float4x4 transpose(float4x4 m) { return ((Matrix4x4)m).transpose; }
        public static float3 min(float3 a, float3 b) { return new float3(Math.Min(a.x, b.x), Math.Min(a.y, b.y), Math.Min(a.z, b.z)); }
        public static float3 max(float3 a, float3 b) { return new float3(Math.Max(a.x, b.x), Math.Max(a.y, b.y), Math.Max(a.z, b.z)); }
        public static int min(int a, int b) { return Math.Min(a, b); }
        public static int max(int a, int b) { return Math.Max(a, b); }

        public static float3 normalize(float3 v)
        {
            float l = (float)Math.Sqrt(v.x * v.x + v.y * v.y + v.z * v.z);
            return v * (1f / l);
        }

        public static float determinant(float3x3 m)
        {
            float3 a = m.c0, b = m.c1, c = m.c2;
            return a.x * (b.y * c.z - b.z * c.y) - b.x * (a.y * c.z - a.z * c.y) + c.x * (a.y * b.z - a.z * b.y);
        }
    }
}
