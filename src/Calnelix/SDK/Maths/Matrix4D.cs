namespace Calnelix.SDK.Maths
{
    /// <summary>
    /// A 4x4 matrix, mRC for row R and column C; a new one is the identity.
    /// </summary>
    public class Matrix4D
    {
        public float m00 = 1, m01, m02, m03;
        public float m10, m11 = 1, m12, m13;
        public float m20, m21, m22 = 1, m23;
        public float m30, m31, m32, m33 = 1;
    }
}
