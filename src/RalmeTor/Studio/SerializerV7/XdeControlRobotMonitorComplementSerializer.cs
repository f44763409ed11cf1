/*
 * Writes and reads a record for XdeControlRobotMonitorComplement that holds only a version number,
 * so the component itself carries no saved fields. Size counts the version int and Serialize
 * writes version 0. Deserialize reads the version back and dispatches to DeserializeV0, which
 * consumes no further bytes.
 */
using RalmeTor.Control;
using RalmeTor.Core;
using RalmeTor.Studio.SerializerV8;
using UnityEngine;

namespace RalmeTor.Studio.SerializerV7
{
    public class XdeControlRobotMonitorComplementSerializer : ComponentSerializer<XdeControlRobotMonitorComplement>
    {
        public override int Size(XdeControlRobotMonitorComplement comp)
        {
            int size = 0;
            size += xde_types.xde_int.size(ref version);
            return size;
        }

        static int version = 0;
        public override int Serialize(byte[] dest, XdeControlRobotMonitorComplement comp, int offset)
        {
            int offset_init = offset;

            offset += xde_types.xde_int.serialize(dest, version, offset);

            return offset - offset_init;
        }


        public override int Deserialize(byte[] src, XdeControlRobotMonitorComplement comp, int offset)
        {
            int offset_init = offset;

            int version = 0;
            offset += xde_types.xde_int.deserialize(src, ref version, offset);
            if (version == 0)
            {
                offset += DeserializeV0(src, comp, offset);
            }
            else
            {
                // Any other version is only logged. The returned count then covers just the
                // version int, and comp is left untouched.
                Debug.LogError($"Cannot deserialize XdeControlRobotMonitorComplement : version {version} not supported");
            }

            return offset - offset_init;
        }

        private static int DeserializeV0(byte[] src, XdeControlRobotMonitorComplement comp, int offset)
        {
            int offset_init = offset;

            return offset - offset_init;
        }
    }
}
