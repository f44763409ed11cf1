/*
 * Serializes XdeRobotPDController as one flat array: the format version, the robot's component id,
 * then five variable-length arrays, each written as its length followed by its values. The arrays
 * are enableOnStart as bools, then desiredPosition, desiredVelocity, proportionalGain and
 * derivedGain as doubles. Size mirrors Serialize step for step to report the byte count, and
 * DeserializeV0 reads the same sequence back, allocating fresh arrays from the stored lengths. The
 * arrays may differ in length because each carries its own count. Any change to order or content
 * has to be made in all three places.
 */
using RalmeTor.Core;
using RalmeTor.Robots;

namespace RalmeTor.Studio.SerializerV8
{
    public class XdeRobotPDControllerSerializer : ComponentSerializer<XdeRobotPDController>
    {
        /// <summary>
        /// Deserialize understands only version 0, so a new layout needs a new value here and a new
        /// branch there.
        /// </summary>
        static int version = 0;
        public override int Size(XdeRobotPDController controller)
        {
            int size = 0;

            // Lengths are read once so the header count and the loops agree. Every array must be
            // non-null, because Length is read directly.
            int nEnableOnStart = controller.enableOnStart.Length;
            int nDesiredPosition = controller.desiredPosition.Length;
            int nDesiredVelocity = controller.desiredVelocity.Length;
            int nProportionalGain = controller.proportionalGain.Length;
            int nDerivedGain = controller.derivedGain.Length;

            // The element count is 7 fixed entries (version, robot id and the five length ints)
            // plus one per array value. For example, five arrays of 6 entries each give 7 + 30 =
            // 37.
            size += almedor.serialization.msgpack.xsm_headers.headerSize3(7 + nEnableOnStart + nDesiredPosition + nDesiredVelocity + nProportionalGain + nDerivedGain);
            size += xde_types.xde_int.size(ref version);
            // The robot reference counts as a single element of the array header.
            size += ComponentIdSerializer.Size(controller.robot);

            // Each array adds its length int followed by one entry per value, in the same order
            // Serialize writes them.
            size += xde_types.xde_int.size(ref nEnableOnStart);
            for (int i = 0; i < nEnableOnStart; i++) {
                size += xde_types.xde_bool.size(ref controller.enableOnStart[i]);
            }

            size += xde_types.xde_int.size(ref nDesiredPosition);
            for (int i = 0; i < nDesiredPosition; i++) {
                size += xde_types.xde_double.size(ref controller.desiredPosition[i]);
            }

            size += xde_types.xde_int.size(ref nDesiredVelocity);
            for (int i = 0; i < nDesiredVelocity; i++) {
                size += xde_types.xde_double.size(ref controller.desiredVelocity[i]);
            }

            size += xde_types.xde_int.size(ref nProportionalGain);
            for (int i = 0; i < nProportionalGain; i++) {
                size += xde_types.xde_double.size(ref controller.proportionalGain[i]);
            }

            size += xde_types.xde_int.size(ref nDerivedGain);
            for (int i = 0; i < nDerivedGain; i++) {
                size += xde_types.xde_double.size(ref controller.derivedGain[i]);
            }

            return size;
        }

        public override int Serialize(byte[] dest, XdeRobotPDController controller, int offset)
        {
            int beginOffset = offset;

            int nEnableOnStart = controller.enableOnStart.Length;
            int nDesiredPosition = controller.desiredPosition.Length;
            int nDesiredVelocity = controller.desiredVelocity.Length;
            int nProportionalGain = controller.proportionalGain.Length;
            int nDerivedGain = controller.derivedGain.Length;
            // This must be the same element count as in Size, or the header will not describe what
            // follows.
            offset += almedor.serialization.msgpack.xsm_headers.serializeArrayHeader(dest, 7 + nEnableOnStart + nDesiredPosition + nDesiredVelocity + nProportionalGain + nDerivedGain, offset);

            offset += xde_types.xde_int.serialize(dest, version, offset);
            offset += ComponentIdSerializer.Serialize(dest, controller.robot, offset);

            offset += xde_types.xde_int.serialize(dest, nEnableOnStart, offset);
            for (int i = 0; i < nEnableOnStart; i++) {
                offset += xde_types.xde_bool.serialize(dest, controller.enableOnStart[i], offset);
            }

            offset += xde_types.xde_int.serialize(dest, nDesiredPosition, offset);
            for (int i = 0; i < nDesiredPosition; i++) {
                offset += xde_types.xde_double.serialize(dest, controller.desiredPosition[i], offset);
            }

            offset += xde_types.xde_int.serialize(dest, nDesiredVelocity, offset);
            for (int i = 0; i < nDesiredVelocity; i++) {
                offset += xde_types.xde_double.serialize(dest, controller.desiredVelocity[i], offset);
            }

            offset += xde_types.xde_int.serialize(dest, nProportionalGain, offset);
            for (int i = 0; i < nProportionalGain; i++) {
                offset += xde_types.xde_double.serialize(dest, controller.proportionalGain[i], offset);
            }

            offset += xde_types.xde_int.serialize(dest, nDerivedGain, offset);
            for (int i = 0; i < nDerivedGain; i++) {
                offset += xde_types.xde_double.serialize(dest, controller.derivedGain[i], offset);
            }

            return offset - beginOffset;
        }

        public override int Deserialize(byte[] src, XdeRobotPDController value, int offset)
        {
            int beginOffset = offset;

            int arraySize = 0;
            offset += almedor.serialization.msgpack.xsm_headers.deserializeArrayHeader(src, offset, ref arraySize);

            int serVersion = -1;
            offset += xde_types.xde_int.deserialize(src, ref serVersion, offset);

            // Any version other than 0 only logs an error. The bytes after the version are not
            // consumed, so the returned length covers just the header and version.
            if (serVersion == 0) {
                offset += DeserializeV0(src, value, offset);
            }
            else {
                UnityEngine.Debug.LogError("Cannot deserialize XdeRobotPDController : version " + serVersion + " not supported");
            }

            return offset - beginOffset;
        }

        static int DeserializeV0(byte[] src, XdeRobotPDController cont, int offset)
        {
            int beginOffset = offset;

            // Fields are read in the exact order Serialize wrote them, starting with the robot
            // reference.
            offset += ComponentIdSerializer.Deserialize(src, ref cont.robot, offset);

            // arraySize is reused for each of the five counts; each read overwrites it before the
            // matching array is allocated.
            int arraySize = 0;

            // enableOnStart
            offset += xde_types.xde_int.deserialize(src, ref arraySize, offset);
            // A new array replaces whatever the controller held, so its length always equals the
            // stored count. A count of 0 yields an empty array rather than null.
            cont.enableOnStart = new bool[arraySize];
            for (int i = 0; i < arraySize; i++) {
                offset += xde_types.xde_bool.deserialize(src, ref cont.enableOnStart[i], offset);
            }

            // desiredPosition
            offset += xde_types.xde_int.deserialize(src, ref arraySize, offset);
            cont.desiredPosition = new double[arraySize];
            for (int i = 0; i < arraySize; i++) {
                offset += xde_types.xde_double.deserialize(src, ref cont.desiredPosition[i], offset);
            }

            // desiredVelocity
            offset += xde_types.xde_int.deserialize(src, ref arraySize, offset);
            cont.desiredVelocity = new double[arraySize];
            for (int i = 0; i < arraySize; i++) {
                offset += xde_types.xde_double.deserialize(src, ref cont.desiredVelocity[i], offset);
            }

            // proportionalGain
            offset += xde_types.xde_int.deserialize(src, ref arraySize, offset);
            cont.proportionalGain = new double[arraySize];
            for (int i = 0; i < arraySize; i++) {
                offset += xde_types.xde_double.deserialize(src, ref cont.proportionalGain[i], offset);
            }

            // derivedGain
            offset += xde_types.xde_int.deserialize(src, ref arraySize, offset);
            cont.derivedGain = new double[arraySize];
            for (int i = 0; i < arraySize; i++) {
                offset += xde_types.xde_double.deserialize(src, ref cont.derivedGain[i], offset);
            }

            // Returns the bytes consumed by the body, which Deserialize adds to the header and
            // version bytes.
            return offset - beginOffset;
        }
    }
}
