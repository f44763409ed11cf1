/*
 * Measures, each frame, the angle between an axis of this transform and an axis of a reference
 * transform, and stores it in angle. The first axis is taken to world space and then into the
 * reference's local space. It is flattened onto the plane normal to rotationAxis when that axis is
 * a unit axis, then compared with axisToUse as a signed or unsigned angle.
 */
using UnityEngine;

namespace Interact.Immersion
{
    /// <summary>
    /// Utils class to compute angle between 2 transforms
    /// </summary>
    class HandComputeAngle : MonoBehaviour
    {

        [Header("Info related to the current transform")]
        public Vector3 currentAxis = Vector3.forward;

        [Header("Info related to the compared transform")]
        public Transform refTransform;
        public Vector3 axisToUse = Vector3.forward;
        public Vector3 rotationAxis = Vector3.right;

        [Header("Does angle must be signed ?")]
        public bool signedMethod;

        [Header("result (debug)")]
        public float angle;

        // Update is called once per frame
        void Update()
        {
            angle = GetAngle();
        }

        /// <summary>
        /// refTransform must be assigned, because it is dereferenced in the computation.
        /// </summary>
        public float GetAngle()
        {
            return GetAngleBetweenAxis(
                transform, currentAxis,
                refTransform, axisToUse,
                rotationAxis, signedMethod);
        }

        /// <summary>
        /// Compute angle between two vectors (expressed in local space)
        /// </summary>
        static float GetAngleBetweenAxis(
            Transform transform1, Vector3 axisDir1,
            Transform transform2, Vector3 axisDir2,
            Vector3 rotationAxis, bool signed)
        {
            // compute direction in world space
            Vector3 dir1InWorldSpace = transform1.TransformDirection(axisDir1);

            // find direction in transformtarget space
            Vector3 dir1InTargetSpace = InverseTransformDirection(transform2, dir1InWorldSpace);


            // make it a 2d comparison

            if (rotationAxis.x == 1f || rotationAxis.x == -1f)
            {
                // Zeroing one component projects the direction onto the plane normal to the
                // rotation axis. Only an exact ±1 component counts, and x, y, z are checked in
                // that order. A rotationAxis such as (0.7, 0.7, 0) removes nothing, so the full 3D
                // angle is used.
                dir1InTargetSpace.x = 0;
            }
            else
              if (rotationAxis.y == 1f || rotationAxis.y == -1f)
            {
                dir1InTargetSpace.y = 0;
            }
            else
              if (rotationAxis.z == 1f || rotationAxis.z == -1f)
            {
                dir1InTargetSpace.z = 0;
            }

            //then electing the angle calculation
            float angle;
            // SignedAngle gives -180 to 180, with the sign taken from rotationAxis. Angle gives 0
            // to 180. For example, a direction of (0,1,0) against (0,0,1) about (1,0,0) yields
            // +90.
            if (signed)
            {
                //signed angle or not ?
                angle = Vector3.SignedAngle(dir1InTargetSpace, axisDir2, rotationAxis);
            }
            else
            {
                //simple angle
                angle = Vector3.Angle(dir1InTargetSpace, axisDir2);
            }

            return angle;
        }

        static Vector3 InverseTransformDirection(Transform transform, Vector3 axis)
        {
            // Subtracting the transformed origin cancels translation. Multiplying by lossyScale
            // then cancels the inverse scale, leaving the inverse rotation applied to axis.
            Vector3 worldPosition = transform.InverseTransformPoint(Vector3.zero);
            Vector3 afterMatrixMultiply = transform.InverseTransformPoint(axis) - worldPosition;
            afterMatrixMultiply.x *= transform.lossyScale.x;
            afterMatrixMultiply.y *= transform.lossyScale.y;
            afterMatrixMultiply.z *= transform.lossyScale.z;

            return afterMatrixMultiply;
        }
    }
}
