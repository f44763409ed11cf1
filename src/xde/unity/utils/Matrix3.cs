/*
 * Holds 3x3 and 6x6 double matrices and a six-value vector, and converts the matrices to the
 * row-major xde_types.matrix_double form, with the 3x3 kinds also read back from it. The symmetric
 * kinds store only the upper triangle and mirror it when expanded into the flat nine or thirty-six
 * values, while the full 3x3 copies every entry. Matrix3 can also build identity and rotation
 * matrices.
 */
using System;
using UnityEngine;

namespace xde.unity.utils
{
    /// <summary>
    /// Symmetric 3x3 matrix, only the upper triangle is stored
    /// </summary>
    [Serializable]
    public class Matrix3s
    {
        /// <summary>
        /// Upper-triangle entries: mRC is row R, column C, and the lower entries mirror these, so
        /// m21 equals m12.
        /// </summary>
        public double m11;
        public double m12;
        public double m13;
        public double m22;
        public double m23;
        public double m33;

        /// <summary>
        /// Reads a row-major 3x3 with at least nine entries, taking indices 0, 1, 2, 4, 5 and 8,
        /// which form the upper triangle. The lower entries at 3, 6 and 7 are ignored, so a
        /// non-symmetric input loses them, and rows and cols are not checked.
        /// </summary>
        public void fillFromXsmMatrix(xde_types.matrix_double m)
        {
            m11 = m.data[0];
            m12 = m.data[1];
            m13 = m.data[2];
            m22 = m.data[4];
            m23 = m.data[5];
            m33 = m.data[8];
        }

        public xde_types.matrix_double getAsXsmMatrix()
        {
            xde_types.matrix_double result = new xde_types.matrix_double();
            result.cols = 3;
            result.rows = 3;
            result.data = new XSMList<double>();
            result.data.Capacity = 9;
            // Each stored off-diagonal value is written twice, so m12 = 5 lands at flat indices 1
            // and 3.
            double[] values =
            {
                m11, m12, m13,
                m12, m22, m23,
                m13, m23, m33
            };
            foreach (double value in values)
            {
                result.data.Add(value);
            }
            return result;
        }
    }

    /// <summary>
    /// Full 3x3 matrix, row major
    /// </summary>
    [Serializable]
    public class Matrix3
    {
        public double m11;
        public double m12;
        public double m13;
        public double m21;
        public double m22;
        public double m23;
        public double m31;
        public double m32;
        public double m33;

        /// <summary>
        /// The flat index of row R, column C is (R-1)*3 + (C-1), so data[5] is m23.
        /// </summary>
        public void fillFromXsmMatrix(xde_types.matrix_double m)
        {
            m11 = m.data[0];
            m12 = m.data[1];
            m13 = m.data[2];
            m21 = m.data[3];
            m22 = m.data[4];
            m23 = m.data[5];
            m31 = m.data[6];
            m32 = m.data[7];
            m33 = m.data[8];
        }

        public xde_types.matrix_double getAsXsmMatrix()
        {
            xde_types.matrix_double result = new xde_types.matrix_double();
            result.rows = 3;
            result.cols = 3;
            result.data = new XSMList<double>();
            result.data.Capacity = 9;
            double[] values =
            {
                m11, m12, m13,
                m21, m22, m23,
                m31, m32, m33
            };
            foreach (double value in values)
            {
                result.data.Add(value);
            }
            return result;
        }

        public static Matrix3 identity()
        {
            return new Matrix3
            {
                m11 = 1d, m12 = 0d, m13 = 0d,
                m21 = 0d, m22 = 1d, m23 = 0d,
                m31 = 0d, m32 = 0d, m33 = 1d
            };
        }

        /// <summary>
        /// Builds the rotation matrix of q. The diagonal uses the 2x²+2w²-1 form, which equals
        /// 1-2(y²+z²) only for a unit quaternion, so q should be normalized. For example, 90
        /// degrees about z, q = (0, 0, 0.7071, 0.7071), gives m11 = 0, m12 = -1, m21 = 1 and m33 =
        /// 1.
        /// </summary>
        public static Matrix3 fromRotation(Quaternion q)
        {
            double x = q.x;
            double y = q.y;
            double z = q.z;
            double w = q.w;
            return new Matrix3
            {
                m11 = 2d * x * x + 2d * w * w - 1d,
                m12 = 2d * x * y - 2d * z * w,
                m13 = 2d * x * z + 2d * y * w,
                m21 = 2d * x * y + 2d * z * w,
                m22 = 2d * y * y + 2d * w * w - 1d,
                m23 = 2d * y * z - 2d * x * w,
                m31 = 2d * x * z - 2d * y * w,
                m32 = 2d * y * z + 2d * x * w,
                m33 = 2d * z * z + 2d * w * w - 1d
            };
        }
    }

    /// <summary>
    /// Symmetric 6x6 matrix, only the upper triangle is stored
    /// </summary>
    [Serializable]
    public class Matrix6s
    {
        public double m11;
        public double m12;
        public double m13;
        public double m14;
        public double m15;
        public double m16;
        public double m22;
        public double m23;
        public double m24;
        public double m25;
        public double m26;
        public double m33;
        public double m34;
        public double m35;
        public double m36;
        public double m44;
        public double m45;
        public double m46;
        public double m55;
        public double m56;
        public double m66;

        /// <summary>
        /// Expands the 21 stored values into 36 row-major entries. An entry below the diagonal at
        /// row i, column j is read from mji; for example, flat index 6 (row 2, column 1) is m12.
        /// </summary>
        public xde_types.matrix_double getAsXsmMatrix()
        {
            xde_types.matrix_double result = new xde_types.matrix_double();
            result.rows = 6;
            result.cols = 6;
            result.data = new XSMList<double>();
            result.data.Capacity = 36;
            double[] values =
            {
                m11, m12, m13, m14, m15, m16,
                m12, m22, m23, m24, m25, m26,
                m13, m23, m33, m34, m35, m36,
                m14, m24, m34, m44, m45, m46,
                m15, m25, m35, m45, m55, m56,
                m16, m26, m36, m46, m56, m66
            };
            foreach (double value in values)
            {
                result.data.Add(value);
            }
            return result;
        }
    }

    [Serializable]
    public struct Vector6
    {
        /// <summary>
        /// default(Vector6) leaves values null, while Zero and the constructor allocate six
        /// entries. Copies of a Vector6 share the same array.
        /// </summary>
        public double[] values;

        public Vector6(double a, double b, double c, double d, double e, double f)
        {
            values = new double[6];
            values[0] = a;
            values[1] = b;
            values[2] = c;
            values[3] = d;
            values[4] = e;
            values[5] = f;
        }

        public static Vector6 Zero
        {
            get { return new Vector6 { values = new double[6] }; }
        }
    }
}
