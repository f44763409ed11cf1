/*
 * Holds two serializers for XdeRobotPositionMonitor that write different data.
 * XdeRobotPositionMonitorSerializer stores only the version and the monitored robot's id, and on
 * reading sizes currentPosition from the robot's degree-of-freedom count.
 * XdeRobotPositionMonitorRecorder stores the version and the currentPosition values themselves, as
 * a count followed by doubles. On reading, it reuses the existing array when its length already
 * matches. Both have a Size that mirrors Serialize and a Deserialize that dispatches on version 0.
 */
using RalmeTor.Core;
using RalmeTor.Robots;
using RalmeTor.Robots.Monitoring;

namespace RalmeTor.Studio.SerializerV8
{
    public class XdeRobotPositionMonitorSerializer : ComponentSerializer<XdeRobotPositionMonitor>
    {
        static int version = 0;

        public override int Size(XdeRobotPositionMonitor comp)
        {
            int size = 0;
            size += almedor.serialization.msgpack.xsm_headers.headerSize3(2); // 2 attributes in a fixed order
            size += xde_types.xde_int.size(ref version);
            size += ComponentIdSerializer.Size(comp.robot);

            // size not serialized because it can be determined with robot's DOFS

            return size;
        }

        public override int Serialize(byte[] dest, XdeRobotPositionMonitor comp, int offset)
        {
            int beginOffset = offset;

            offset += almedor.serialization.msgpack.xsm_headers.serializeArrayHeader(dest, 2, offset);

            offset += xde_types.xde_int.serialize(dest, version, offset);
            offset += ComponentIdSerializer.Serialize(dest, comp.robot, offset);

            return offset - beginOffset;
        }

        public override int Deserialize(byte[] src, XdeRobotPositionMonitor comp, int offset)
        {
            int beginOffset = offset;

            int arraySize = 0;
            offset += almedor.serialization.msgpack.xsm_headers.deserializeArrayHeader(src, offset, ref arraySize);

            int serVersion = -1;
            offset += xde_types.xde_int.deserialize(src, ref serVersion, offset);

            // Other versions are logged and leave the monitor untouched; only the header and
            // version bytes are counted.
            if (serVersion == 0) {
                offset += DeserializeV0(src, comp, offset);
            }
            else {
                UnityEngine.Debug.LogError("Cannot deserialize " + comp.GetType() + " : version " + serVersion + " not supported");
            }

            return offset - beginOffset;
        }

        static int DeserializeV0(byte[] src, XdeRobotPositionMonitor comp, int offset)
        {
            int beginOffset = offset;

            offset += ComponentIdSerializer.Deserialize(src, ref comp.robot, offset);
            // currentPosition is recreated with one zeroed slot per robot degree of freedom. When
            // the robot reference is null the array is empty rather than null, so code reading its
            // Length still works.
            comp.currentPosition = new double[comp.robot?.NumDofs ?? 0 ];

            return offset - beginOffset;
        }
    }

    /// <summary>
    /// Writes the monitored position values rather than the robot reference. Its header counts the
    /// version, the length and one element per value, so 7 positions give 2 + 7 = 9.
    /// </summary>
    public class XdeRobotPositionMonitorRecorder : ComponentSerializer<XdeRobotPositionMonitor>
    {
        static int version = 0;

        public override int Size(XdeRobotPositionMonitor comp)
        {
            int size = 0;
            // currentPosition must be non-null here and in Serialize, since its Length is read
            // directly.
            int nPositions = comp.currentPosition.Length;
            size += almedor.serialization.msgpack.xsm_headers.headerSize3(2 + nPositions); // 1 array with values of 'currentPosition'
            size += xde_types.xde_int.size(ref version);
            size += xde_types.xde_int.size(ref nPositions);

            for (int i = 0; i < comp.currentPosition.Length; i++) {
                size += xde_types.xde_double.size(ref comp.currentPosition[i]);
            }

            return size;
        }

        public override int Serialize(byte[] dest, XdeRobotPositionMonitor comp, int offset)
        {
            int beginOffset = offset;

            offset += almedor.serialization.msgpack.xsm_headers.serializeArrayHeader(dest, 2 + comp.currentPosition.Length, offset);

            offset += xde_types.xde_int.serialize(dest, version, offset);
            // The count is written before the values so DeserializeV0 knows how many doubles to
            // read.
            offset += xde_types.xde_int.serialize(dest, comp.currentPosition.Length, offset);

            for (int i = 0; i < comp.currentPosition.Length; i++) {
                offset += xde_types.xde_double.serialize(dest, comp.currentPosition[i], offset);
            }
            return offset - beginOffset;
        }

        public override int Deserialize(byte[] src, XdeRobotPositionMonitor comp, int offset)
        {
            int beginOffset = offset;

            int arraySize = 0;
            offset += almedor.serialization.msgpack.xsm_headers.deserializeArrayHeader(src, offset, ref arraySize);

            int serVersion = -1;
            offset += xde_types.xde_int.deserialize(src, ref serVersion, offset);

            if (serVersion == 0) {
                offset += DeserializeV0(src, comp, offset);
            }
            else {
                UnityEngine.Debug.LogError("Cannot deserialize " + comp.GetType() + " : version " + serVersion + " not supported");
            }

            return offset - beginOffset;
        }

        static int DeserializeV0(byte[] src, XdeRobotPositionMonitor comp, int offset)
        {
            int beginOffset = offset;

            int arraySizeE = 0;

            offset += xde_types.xde_int.deserialize(src, ref arraySizeE, offset);

            // The existing array is kept when it already has the stored length, so repeated reads
            // overwrite values in place. It is replaced only when it is null or a different size.
            if (comp.currentPosition == null || comp.currentPosition.Length != arraySizeE) {
                comp.currentPosition = new double[arraySizeE];
            }

            // Values are read straight into the array elements by ref, in stored order.
            for (int i = 0; i < arraySizeE; i++) {
                offset += xde_types.xde_double.deserialize(src, ref comp.currentPosition[i], offset);
            }

            return offset - beginOffset;
        }

    }
}
