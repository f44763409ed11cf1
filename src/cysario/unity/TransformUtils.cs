/*
 * Reads translation from the fourth column and rotation from the forward and up columns. Scale is
 * the length of each basis column; for example, a column 0 of (2,0,0) gives an x scale of 2.
 */
using UnityEngine;

namespace cysario.unity
{
    /// <summary>
    /// Parts of a translation-rotation-scale matrix.
    /// </summary>
    public static class TransformUtils
    {
        public static Vector3 translation(Matrix4x4 m)
        {
            return m.GetColumn(3);
        }

        public static Quaternion rotation(Matrix4x4 m)
        {
            return Quaternion.LookRotation(m.GetColumn(2), m.GetColumn(1));
        }

        public static Vector3 scale(Matrix4x4 m)
        {
            return new Vector3(m.GetColumn(0).magnitude, m.GetColumn(1).magnitude, m.GetColumn(2).magnitude);
        }
    }
}
