/*
 * Composes, inverts and applies translation-rotation-scale transforms. Each method converts the
 * parts to Vector3D and Quaternion3D values, computes, and writes back Position and Quaternion.
 * Apply sends a point p to translation + rotation·(scale.Scale(p)). CompoundRight and CompoundLeft
 * build one transform from two by multiplying rotations and combining scales with Scale.
 * SceneExtensions chains CompoundRight from the root to a leaf and uses Apply and ApplyDual to
 * bake meshes.
 */
using Calnelix.SDK.Maths;
using Calnelix.Serialization.Intrefaces;
using Calnelix.Serialization.Tools;
using System;

namespace Calnelix.Serialization.Core
{
    public static class TransformationExtensions
    {
        /// <summary>
        /// Returns trf1∘trf2, with trf2 applied first: translation t1 + r1·(s1 scaled t2), rotation
        /// r1·r2, scale s1 scaled by s2. This matches trf1.Apply(trf2.Apply(p)) exactly when trf1's
        /// scale is uniform, since folding the scales together assumes s1 commutes with r2.
        /// </summary>
        public static TransformationQuaternionScale CompoundRight(this TransformationQuaternionScale trf1, TransformationQuaternionScale trf2)
        {
            var result = new TransformationQuaternionScale();
            var translation1 = trf1.Position.ToVector3D();
            var rotation1 = trf1.Quaternion.ToQuaternion3D();
            var scale1 = trf1.Scale.ToVector3D();

            var translation2 = trf2.Position.ToVector3D();
            var rotation2 = trf2.Quaternion.ToQuaternion3D();
            var scale2 = trf2.Scale.ToVector3D();

            result.Position = (translation1 + rotation1 * (scale1.Scale(translation2))).ToPosition();
            result.Quaternion = (rotation1 * rotation2).ToQuaternion();
            result.Scale = scale1.Scale(scale2).ToPosition();
            return result;
        }

        /// <summary>
        /// Gives trf2 expressed in trf1's frame, without normalizing either rotation first.
        /// </summary>
        public static TransformationQuaternionScale InverseAndCompoundRight(this TransformationQuaternionScale trf1, TransformationQuaternionScale trf2)
        {
            var result = new TransformationQuaternionScale();

            // Calcul inverse
            var translation1 = trf1.Position.ToVector3D();
            var rotation1 = trf1.Quaternion.ToQuaternion3D();
            var scale1 = trf1.Scale.ToVector3D();

            var translation2 = trf2.Position.ToVector3D();
            var rotation2 = trf2.Quaternion.ToQuaternion3D();
            var scale2 = trf2.Scale.ToVector3D();

            // Inverse trf1
            var rotation1Inv = rotation1.Inverse();

            // The inverse of trf1 is applied to trf2, with the translation difference rotated and
            // divided by trf1's scale, and trf2's scale left out of it.
            result.Position = Vector3D.Inverse(scale1).Scale(rotation1Inv * (translation2 - translation1)).ToPosition();
            // Relative rotation: r1⁻¹ on the left undoes trf1's orientation.
            result.Quaternion = (rotation1Inv * rotation2).ToQuaternion();
            result.Scale = Vector3D.Inverse(scale1).Scale(scale2).ToPosition();

            return result;
        }

        /// <summary>
        /// Normalizes both rotations, then builds rotation r2·r1⁻¹ and translation t2 minus r2·r1⁻¹
        /// applied to t1 scaled by the inverse of s1, that result scaled by s2. Unlike
        /// InverseAndCompoundRight, the inverse sits on the right of the rotation product.
        /// </summary>
        public static TransformationQuaternionScale InverseAndCompoundLeft(this TransformationQuaternionScale trf1, TransformationQuaternionScale trf2)
        {
            var result = new TransformationQuaternionScale();

            // Calcul inverse
            var translation1 = trf1.Position.ToVector3D();
            var rotation1 = trf1.Quaternion.ToQuaternion3D(); rotation1.Normalize();
            var scale1 = trf1.Scale.ToVector3D();

            var translation2 = trf2.Position.ToVector3D();
            var rotation2 = trf2.Quaternion.ToQuaternion3D(); rotation2.Normalize();
            var scale2 = trf2.Scale.ToVector3D();

            // Inverse trf1
            var rotation1Inv = rotation1.Inverse();
            var scale1Inv = Vector3D.Inverse(scale1);

            result.Position = (translation2 - (rotation2 * rotation1Inv * translation1.Scale(scale1Inv)).Scale(scale2)).ToPosition();
            result.Quaternion = (rotation2 * rotation1Inv).ToQuaternion();
            result.Scale = scale1Inv.Scale(scale2).ToPosition();

            return result;
        }

        /// <summary>
        /// Negates the translation, conjugates the quaternion and takes per-component reciprocals
        /// of the scale, each part independently. Example: position (1,2,3), quaternion
        /// (0,0,0.7071,0.7071) and scale (2,4,0.5) give (-1,-2,-3), (0,0,-0.7071,0.7071) and
        /// (0.5,0.25,2). Conjugation inverts only a unit quaternion, and a zero scale component
        /// becomes infinity.
        /// </summary>
        public static TransformationQuaternionScale Inverse(this TransformationQuaternionScale trf)
        {
            var result = new TransformationQuaternionScale();

            result.Position = new Position(-trf.Position.X, -trf.Position.Y, -trf.Position.Z);
            result.Quaternion = new Quaternion(-trf.Quaternion.X, -trf.Quaternion.Y, -trf.Quaternion.Z, trf.Quaternion.W);
            result.Scale = new Position(1.0f/trf.Scale.X, 1.0f / trf.Scale.Y, 1.0f / trf.Scale.Z);
            return result;
        }

        /// <summary>
        /// The receiver trf2 is the inner transform: the result equals trf1.CompoundRight(trf2),
        /// applying trf2 first.
        /// </summary>
        public static TransformationQuaternionScale CompoundLeft(this TransformationQuaternionScale trf2, TransformationQuaternionScale trf1)
        {
            var result = new TransformationQuaternionScale();
            var translation1 = trf1.Position.ToVector3D();
            var rotation1 = trf1.Quaternion.ToQuaternion3D();
            var scale1 = trf1.Scale.ToVector3D();

            var translation2 = trf2.Position.ToVector3D();
            var rotation2 = trf2.Quaternion.ToQuaternion3D();
            var scale2 = trf2.Scale.ToVector3D();


            result.Position = (translation1 + rotation1 * (scale1.Scale(translation2))).ToPosition();
            result.Quaternion = (rotation1 * rotation2).ToQuaternion();
            result.Scale = (scale1.Scale(scale2)).ToPosition();
            return result;
        }

        /// <summary>
        /// Scales the point first, then rotates it, then adds the translation.
        /// </summary>
        public static Position Apply(this TransformationQuaternionScale trf, Position crd)
        {
            var trans = trf.Position.ToVector3D();
            var rot = trf.Quaternion.ToQuaternion3D();
            var scale = trf.Scale.ToVector3D();
            var point = crd.ToVector3D();
            return (trans + rot * scale.Scale(point)).ToPosition();
        }

        /// <summary>
        /// Computes t + r·(s scaled p), the same expression as Apply.
        /// </summary>
        public static Position ApplyDual(this TransformationQuaternionScale trf, Position crd)
        {
            var trans = trf.Position.ToVector3D();
            var rot = trf.Quaternion.ToQuaternion3D();
            var scale = trf.Scale.ToVector3D();
            var point = crd.ToVector3D();
            return (trans + rot * scale.Scale(point)).ToPosition();
        }
    }
}
