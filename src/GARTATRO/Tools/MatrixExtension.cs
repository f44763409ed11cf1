/*
 * Reads rotation, position and scale out of Matrix4x4 values and writes them onto Transforms. It
 * also builds a frame from three points and moves a Transform so that its pose relative to one
 * frame is reproduced relative to another. Every method that writes a Transform goes through
 * GetRotation and GetPosition and sets world rotation and position; only one overload touches
 * localScale. ApplyTranformation and all but one Move overload build unit-scale TRS matrices
 * first, which keeps the upper 3x3 a pure rotation, as GetRotation expects.
 */
using UnityEngine;

namespace GARTATRO.Tools
{
    public static class MatrixExtension
    {
        public static void SetTransformFromMatrix (this Transform transform, Matrix4x4 matrix)
        {
            transform.rotation = GetRotation (matrix);
            transform.position = matrix.GetPosition ();
        }
        /// <summary>
        /// With updateScale false this does the same as the two-argument overload.
        /// </summary>
        public static void SetTransformFromMatrix (this Transform transform, Matrix4x4 matrix, bool updateScale)
        {
            if (updateScale)
                transform.localScale = GetScale (matrix);
            transform.rotation = GetRotation (matrix);
            transform.position = matrix.GetPosition ();
        }
        /// <summary>
        /// Each component's magnitude comes from a sum of diagonal terms, clamped at zero so that
        /// rounding cannot pass a negative to Sqrt. x, y and z then take the sign of the matching
        /// off-diagonal difference. Example: a 90° turn about Z has m00=m11=0, m22=1, m10=1 and
        /// m01=-1, which gives w = z ≈ 0.707 and x = y = 0.
        /// </summary>
        public static Quaternion GetRotation (this Matrix4x4 m)
        {

            Quaternion q = new Quaternion ();
            q.w = Mathf.Sqrt (Mathf.Max (0, 1 + m [0, 0] + m [1, 1] + m [2, 2])) / 2;
            q.x = Mathf.Sqrt (Mathf.Max (0, 1 + m [0, 0] - m [1, 1] - m [2, 2])) / 2;
            q.y = Mathf.Sqrt (Mathf.Max (0, 1 - m [0, 0] + m [1, 1] - m [2, 2])) / 2;
            q.z = Mathf.Sqrt (Mathf.Max (0, 1 - m [0, 0] - m [1, 1] + m [2, 2])) / 2;
            // q.x is never negative, so the sign comes from the difference alone. When q.x is
            // zero, Mathf.Sign returns 1 and the product stays zero. w is never negated, so it is
            // always zero or more.
            q.x *= Mathf.Sign (q.x * (m [2, 1] - m [1, 2]));
            q.y *= Mathf.Sign (q.y * (m [0, 2] - m [2, 0]));
            q.z *= Mathf.Sign (q.z * (m [1, 0] - m [0, 1]));
            return q;
        }

        public static Vector3 GetPosition (this Matrix4x4 matrix)
        {
            // The translation is stored in the fourth column.
            var x = matrix.m03;
            var y = matrix.m13;
            var z = matrix.m23;

            return new Vector3 (x, y, z);
        }

        /// <summary>
        /// Each scale axis is the length of one basis column; for example, a column (0,2,0) gives
        /// 2. The sign of a negative scale is lost.
        /// </summary>
        public static Vector3 GetScale (this Matrix4x4 m)
        {
            var x = Mathf.Sqrt (m.m00 * m.m00 + m.m10 * m.m10 + m.m20 * m.m20);
            var y = Mathf.Sqrt (m.m01 * m.m01 + m.m11 * m.m11 + m.m21 * m.m21);
            var z = Mathf.Sqrt (m.m02 * m.m02 + m.m12 * m.m12 + m.m22 * m.m22);

            return new Vector3 (x, y, z);
        }


        public static Matrix4x4 GetTransformMatrix (this Transform from, Transform target)
        {

            // The result M satisfies M * from = target in world space. Applying M to anything
            // posed relative to from therefore carries it to the same pose relative to target.
            Matrix4x4 matrix = target.localToWorldMatrix * from.localToWorldMatrix.inverse;
            return matrix;
        }

        public static void SetTransformFrom3Pt (this Transform toMove, Vector3 Pt1, Vector3 Pt2, Vector3 Pt3)
        {
            Matrix4x4 matrix = GetMatrixFrom3Pt (Pt1, Pt2, Pt3);

            toMove.rotation = GetRotation (matrix);
            toMove.position = matrix.GetPosition ();
        }

        /// <summary>
        /// The origin is the centroid of the three points. x points toward Pt1 and z is normal to
        /// the plane of the points. y is recomputed as Cross(z, x), so all three axes are
        /// orthogonal even when Pt2 is not at a right angle. Example: Pt1 (3,0,0), Pt2 (0,3,0) and
        /// Pt3 (0,0,0) give origin (1,1,0) and z along (0,0,1). Collinear points give a zero cross
        /// product, which Normalize leaves at zero.
        /// </summary>
        public static Matrix4x4 GetMatrixFrom3Pt (Vector3 Pt1, Vector3 Pt2, Vector3 Pt3)
        {

            var origin = (Pt1 + Pt2 + Pt3) / 3;

            var xAxis = Pt1 - origin;
            var yTemp = Pt2 - origin;

            var zAxis = Vector3.Cross (xAxis, yTemp);
            yTemp = Vector3.Cross (zAxis, xAxis);
            xAxis.Normalize ();
            yTemp.Normalize ();
            zAxis.Normalize ();
            // Starting from identity keeps the bottom row at (0,0,0,1).
            Matrix4x4 transformMatrix = Matrix4x4.identity;
            transformMatrix.m00 = xAxis.x;
            transformMatrix.m10 = xAxis.y;
            transformMatrix.m20 = xAxis.z;

            transformMatrix.m01 = yTemp.x;
            transformMatrix.m11 = yTemp.y;
            transformMatrix.m21 = yTemp.z;

            transformMatrix.m02 = zAxis.x;
            transformMatrix.m12 = zAxis.y;
            transformMatrix.m22 = zAxis.z;
            transformMatrix.m03 = origin.x;
            transformMatrix.m13 = origin.y;
            transformMatrix.m23 = origin.z;
            return transformMatrix;
        }

        /// <summary>
        /// The transformation is post-multiplied, so it acts in toMove's own frame: a translation
        /// of (0,0,1) moves it one unit along its local forward axis. Scale is ignored.
        /// </summary>
        public static void ApplyTranformation (this Transform toMove, Matrix4x4 transformationMatrix)
        {
            Matrix4x4 sourceMatrix = new Matrix4x4 ();
            sourceMatrix.SetTRS (toMove.position, toMove.rotation, Vector3.one);

            var newMatrix = sourceMatrix * transformationMatrix;

            toMove.position = newMatrix.GetPosition ();
            toMove.rotation = GetRotation (newMatrix);
        }

        public static void Move (this Transform toMove, Transform from, Vector3 targetposition, Quaternion targetRotation)
        {
            Matrix4x4 sourceMatrix = new Matrix4x4 ();
            sourceMatrix.SetTRS (toMove.position, toMove.rotation, Vector3.one);


            Matrix4x4 targetMatrix = new Matrix4x4 ();
            targetMatrix.SetTRS (targetposition, targetRotation, Vector3.one);

            Matrix4x4 fromMatrix = new Matrix4x4 ();
            fromMatrix.SetTRS (from.position, from.rotation, Vector3.one);
            // This is toMove's pose expressed in from's frame; multiplying by targetMatrix below
            // re-expresses it in target's frame. Example: if toMove sits one unit in front of
            // from, it ends up one unit in front of target.
            Matrix4x4 moveMatrix = fromMatrix.inverse * sourceMatrix;

            Matrix4x4 newMatrix = targetMatrix * moveMatrix;

            toMove.rotation = GetRotation (newMatrix);
            toMove.position = newMatrix.GetPosition ();
        }

        /// <summary>
        /// This works like the Transform overload, but the source frame is given as a position and
        /// a rotation.
        /// </summary>
        public static void Move (this Transform toMove, Vector3 fromPosition, Quaternion fromRotation, Vector3 targetposition, Quaternion targetRotation)
        {
            Matrix4x4 sourceMatrix = new Matrix4x4 ();
            sourceMatrix.SetTRS (toMove.position, toMove.rotation, Vector3.one);


            Matrix4x4 targetMatrix = new Matrix4x4 ();
            targetMatrix.SetTRS (targetposition, targetRotation, Vector3.one);

            Matrix4x4 fromMatrix = new Matrix4x4 ();
            fromMatrix.SetTRS (fromPosition, fromRotation, Vector3.one);
            Matrix4x4 moveMatrix = fromMatrix.inverse * sourceMatrix;

            Matrix4x4 newMatrix = targetMatrix * moveMatrix;

            toMove.rotation = GetRotation (newMatrix);
            toMove.position = newMatrix.GetPosition ();
        }

        /// <summary>
        /// Unlike the other overloads, fromMatrix and targetMatrix are used as passed, so any scale
        /// they hold carries into newMatrix and into the 3x3 that GetRotation reads.
        /// </summary>
        public static void Move (this Transform toMove, Matrix4x4 fromMatrix, Matrix4x4 targetMatrix)
        {
            Matrix4x4 sourceMatrix = new Matrix4x4 ();
            sourceMatrix.SetTRS (toMove.position, toMove.rotation, Vector3.one);
            Matrix4x4 moveMatrix = fromMatrix.inverse * sourceMatrix;

            Matrix4x4 newMatrix = targetMatrix * moveMatrix;

            toMove.rotation = GetRotation (newMatrix);
            toMove.position = newMatrix.GetPosition ();
        }

        /// <summary>
        /// This gives the same result as the first Transform overload; only the order in which the
        /// three matrices are built differs.
        /// </summary>
        public static void Move (this Transform toMove, Transform fromPos, Transform targetPos)
        {
            Matrix4x4 sourceMatrix = new Matrix4x4 ();
            Matrix4x4 targetMatrix = new Matrix4x4 ();
            Matrix4x4 fromMatrix = new Matrix4x4 ();
            targetMatrix.SetTRS (targetPos.position, targetPos.rotation, Vector3.one);
            fromMatrix.SetTRS (fromPos.position, fromPos.rotation, Vector3.one);
            sourceMatrix.SetTRS (toMove.position, toMove.rotation, Vector3.one);
            var moveMatrix = fromMatrix.inverse * sourceMatrix;
            var newMatrix = targetMatrix * moveMatrix;
            toMove.rotation = GetRotation (newMatrix);
            toMove.position = newMatrix.GetPosition ();
        }
    }
}
