/*
 * Stores a transform as Position, Quaternion and Scale, defaulting to zero translation, identity
 * rotation and unit scale, with Scale the only field protobuf-net treats as optional. Equals
 * compares two transforms part by part with a small absolute tolerance, and ToString prints
 * position and rotation.
 */
using Calnelix.SDK.Maths;
using ProtoBuf;
using Calnelix.Serialization.Intrefaces.Internal;
using Calnelix.Serialization.Tools;
using System;

namespace Calnelix.Serialization.Core
{
    [ProtoContract]
    public class TransformationQuaternionScale : TransformationBase, IEquatable<TransformationBase>
    {
        /// <summary>
        /// Compare with another Trafo
        /// </summary>
        /// <param name="other"></param>
        /// <returns></returns>
        public bool Equals(TransformationBase other)
        {
            // null and any other TransformationBase subtype compare unequal.
            var trfQ = other as TransformationQuaternionScale;
            if (trfQ == null)
                return false;

            // compare translations
            var difference = Position.ToVector3D() - trfQ.Position.ToVector3D();
            var magnitude = difference.Length;
            // Tolerance is max(1% of the difference length, 0.0001), and every component must be
            // strictly below it. The largest component is at least length/√3, so the 1% branch
            // never passes, and in effect each component must be under 0.0001. Example: a
            // difference of (0.00005,0,0) is equal, while (0.02,0,0) gives tolerance 0.0002 and is
            // not.
            var tolerance = Math.Max(0.01f * magnitude, 0.0001);
            var result = true;
            // An exact match skips the component test.
            if (magnitude != 0)
            {
                result = result && ((Math.Abs(difference.X) < tolerance) && (Math.Abs(difference.Y) < tolerance) && (Math.Abs(difference.Z) < tolerance));
            }
            if (!result)
                return false;

            // compare scale
            difference = Scale.ToVector3D() - trfQ.Scale.ToVector3D();
            magnitude = difference.Length;
            tolerance = Math.Max(0.01f * magnitude, 0.0001);
            if (magnitude != 0)
            {
                result = result && ((Math.Abs(difference.X) < tolerance) && (Math.Abs(difference.Y) < tolerance) && (Math.Abs(difference.Z) < tolerance));
            }
            if (!result)
                return false;

            // compare quaternion
            var differenceQ = Quaternion.ToQuaternion3D() - trfQ.Quaternion.ToQuaternion3D();
            // The same tolerance rule applies to all four quaternion components, W included.
            magnitude = differenceQ.Length();
            tolerance = Math.Max(0.01f * magnitude, 0.0001);
            if (magnitude != 0)
            {
                result = result && ((Math.Abs(differenceQ.X) < tolerance) && (Math.Abs(differenceQ.Y) < tolerance) && (Math.Abs(differenceQ.Z) < tolerance) && (Math.Abs(differenceQ.W) < tolerance));
            }
            return result;
        }



        /// <summary>
        /// Override of ToString
        /// </summary>
        /// <returns></returns>
        public override string ToString()
        {
            // Scale is left out of the text.
            return string.Format("[({0}),({1})]",Position,Quaternion);
        }

        [ProtoMember(1, IsRequired = true)]
        public Position Position { get; set; } = new Position(0, 0, 0);

        [ProtoMember(2, IsRequired = true)]
        public Quaternion Quaternion { get; set; } = new Quaternion(0, 0, 0, 1);

        /// <summary>
        /// Unlike Position and Quaternion, this member is not marked required.
        /// </summary>
        [ProtoMember(3)]
        public Position Scale { get; set; } = new Position(1, 1, 1);
    }
}
