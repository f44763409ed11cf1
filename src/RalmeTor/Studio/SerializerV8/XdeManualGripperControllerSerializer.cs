/*
 * Writes and reads the angle settings of XdeManualGripperController as one array: a header
 * counting 5 elements, the format version, then closeAngle, currentAngle, openAngle and step as
 * doubles. Size adds up the bytes that Serialize will write, and Serialize returns the bytes it
 * wrote. Deserialize checks the version before DeserializeV0 reads the remaining fields, so all
 * three methods must keep the same field order.
 */
using RalmeTor.Robots;

namespace RalmeTor.Studio.SerializerV8
{
    public class XdeManualGripperControllerSerializer : ComponentSerializer<XdeManualGripperController>
    {
        /// <summary>
        /// The format version is written ahead of the fields. Deserialize accepts only 0, so a
        /// change to the layout needs a new value here and a matching branch there.
        /// </summary>
        static int version = 0;

        public override int Size(XdeManualGripperController comp)
        {
            int size = 0;
            size += almedor.serialization.msgpack.xsm_headers.headerSize3(5); // 5 attributes in a fixed order
            size += xde_types.xde_int.size(ref version);
            // Fields are passed by ref, so they must stay fields: C# cannot pass a property this
            // way.
            size += xde_types.xde_double.size(ref comp.closeAngle);
            size += xde_types.xde_double.size(ref comp.currentAngle);
            size += xde_types.xde_double.size(ref comp.openAngle);
            size += xde_types.xde_double.size(ref comp.step);
            return size;
        }

        public override int Serialize(byte[] dest, XdeManualGripperController comp, int offset)
        {
            int beginOffset = offset;

            offset += almedor.serialization.msgpack.xsm_headers.serializeArrayHeader(dest, 5, offset);

            offset += xde_types.xde_int.serialize(dest, version, offset);
            offset += xde_types.xde_double.serialize(dest, comp.closeAngle, offset);
            offset += xde_types.xde_double.serialize(dest, comp.currentAngle, offset);
            offset += xde_types.xde_double.serialize(dest, comp.openAngle, offset);
            offset += xde_types.xde_double.serialize(dest, comp.step, offset);

            return offset - beginOffset;
        }

        public override int Deserialize(byte[] src, XdeManualGripperController comp, int offset)
        {
            int beginOffset = offset;

            int arraySize = 0;
            offset += almedor.serialization.msgpack.xsm_headers.deserializeArrayHeader(src, offset, ref arraySize);

            int serVersion = -1;
            offset += xde_types.xde_int.deserialize(src, ref serVersion, offset);

            // For any version other than 0, only the header and version bytes are counted as
            // consumed, and the four doubles that follow are left unread.
            if (serVersion == 0) {
                offset += DeserializeV0(src, comp, offset);
            }
            else {
                UnityEngine.Debug.LogError("Cannot deserialize " + comp.GetType() + " : version " + serVersion + " not supported");
            }

            return offset - beginOffset;
        }

        static int DeserializeV0(byte[] src, XdeManualGripperController comp, int offset) 
        {
            int beginOffset = offset;

            offset += xde_types.xde_double.deserialize(src, ref comp.closeAngle, offset);
            offset += xde_types.xde_double.deserialize(src, ref comp.currentAngle, offset);
            offset += xde_types.xde_double.deserialize(src, ref comp.openAngle, offset);
            offset += xde_types.xde_double.deserialize(src, ref comp.step, offset);

            return offset - beginOffset;
        }
    }
}
