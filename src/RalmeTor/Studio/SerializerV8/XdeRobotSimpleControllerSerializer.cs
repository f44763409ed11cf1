/*
 * Serializes XdeRobotSimpleController as a fixed five-element array: the format version, the
 * component ids of core, gripper and gripperController, then the connectAtStartup flag. Size
 * counts bytes in the order Serialize writes them. Deserialize checks the version before
 * DeserializeV0 reads the same four fields back into the given controller.
 */
using RalmeTor.Core;
using RalmeTor.Robots;

namespace RalmeTor.Studio.SerializerV8
{
    public class XdeRobotSimpleControllerSerializer : ComponentSerializer<XdeRobotSimpleController>
    {
        static int version = 0;
        public override int Size(XdeRobotSimpleController robot)
        {
            int size = 0;
            // Five elements: the version, three component ids and one bool.
            size += almedor.serialization.msgpack.xsm_headers.headerSize3(5);
            size += xde_types.xde_int.size(ref version);
            size += ComponentIdSerializer.Size(robot.core);
            size += ComponentIdSerializer.Size(robot.gripper);
            size += ComponentIdSerializer.Size(robot.gripperController);
            // connectAtStartup is passed by ref, so it has to stay a field.
            size += xde_types.xde_bool.size(ref robot.connectAtStartup);
            return size;
        }

        public override int Serialize(byte[] dest, XdeRobotSimpleController cont, int offset)
        {
            int beginOffset = offset;

            offset += almedor.serialization.msgpack.xsm_headers.serializeArrayHeader(dest, 5, offset);

            offset += xde_types.xde_int.serialize(dest, version, offset);
            offset += ComponentIdSerializer.Serialize(dest, cont.core, offset);
            offset += ComponentIdSerializer.Serialize(dest, cont.gripper, offset);
            offset += ComponentIdSerializer.Serialize(dest, cont.gripperController, offset);
            offset += xde_types.xde_bool.serialize(dest, cont.connectAtStartup, offset);

            return offset - beginOffset;
        }

        public override int Deserialize(byte[] src, XdeRobotSimpleController value, int offset)
        {
            int beginOffset = offset;

            int arraySize = 0;
            offset += almedor.serialization.msgpack.xsm_headers.deserializeArrayHeader(src, offset, ref arraySize);

            int serVersion = -1;
            offset += xde_types.xde_int.deserialize(src, ref serVersion, offset);

            // Only version 0 is read. For any other value an error is logged, the four fields keep
            // their current values, and only the header and version bytes are counted.
            if (serVersion == 0) {
                offset += DeserializeV0(src, value, offset);
            }
            else {
                UnityEngine.Debug.LogError("Cannot deserialize XdeRobotSimpleController : version " + serVersion + " not supported");
            }

            return offset - beginOffset;
        }

        static int DeserializeV0(byte[] src, XdeRobotSimpleController cont, int offset)
        {
            int beginOffset = offset;

            // The three ids must be read in the order core, gripper, gripperController, as
            // Serialize writes them; swapping them would assign references to the wrong fields.
            offset += ComponentIdSerializer.Deserialize(src, ref cont.core, offset);
            offset += ComponentIdSerializer.Deserialize(src, ref cont.gripper, offset);
            offset += ComponentIdSerializer.Deserialize(src, ref cont.gripperController, offset);
            offset += xde_types.xde_bool.deserialize(src, ref cont.connectAtStartup, offset);

            return offset - beginOffset;
        }
    }
}
