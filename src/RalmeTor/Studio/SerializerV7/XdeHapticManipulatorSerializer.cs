/*
 * Reads and writes an XdeHapticManipulator in the V7 layout: a version int, the target rigid body
 * id, the device id, a double and a string. Size adds up the same fields in the same order that
 * Serialize writes them, so both agree on the byte count. Deserialize reads the version header and
 * hands the rest to DeserializeV0, the only version it accepts. The trailing string is not kept on
 * the manipulator; it is copied into an XdeNetwork.XdeIdentity on the same GameObject.
 */
using UnityEngine;

using RalmeTor.Haptic;
using RalmeTor.Studio.SerializerV8;
using RalmeTor.Core;

namespace RalmeTor.Studio.SerializerV7 {
    public class XdeHapticManipulatorSerializer : ComponentSerializer<XdeHapticManipulator> {
        /// <summary>
        /// Never assigned, so it holds the default 0, which is the version Serialize writes and the
        /// only one Deserialize accepts.
        /// </summary>
        static int version;

        override public int Size(XdeHapticManipulator comp) {
            double dist = 0;
            string clientId = "";
            return 0
            + xde_types.xde_int.size(ref version)
            + ComponentIdSerializer.Size(comp.targetRigidBody)
            + ComponentIdSerializer.Size(comp.device)
            + xde_types.xde_double.size(ref dist)
            + xde_types.xde_string.size(ref clientId)
            ;
        }

        // Write src into dest[offset] and return the offset increase.
        override public int Serialize(byte[] dest, XdeHapticManipulator comp, int offset) {

            var offsetIncrease = offset;

            offset += xde_types.xde_int.serialize(dest, version, offset);
            offset += ComponentIdSerializer.Serialize(dest, comp.targetRigidBody, offset);
            offset += ComponentIdSerializer.Serialize(dest, comp.device, offset);
            // The double slot is always written as 0 and the string slot as empty, the same values
            // Size measures, so the two stay in step.
            offset += xde_types.xde_double.serialize(dest, 0, offset);
            var clientId = "";
            offset += xde_types.xde_string.serialize(dest, clientId, offset);

            return offset - offsetIncrease;
        }

        // Write into dest from src at [offset] and return the offset increase.
        override public int Deserialize(byte[] src, XdeHapticManipulator comp, int offset) {
            var offsetIncrease = offset;

            int fileVersion = 0;
            offset += xde_types.xde_int.deserialize(src, ref fileVersion, offset);

            // Any other version only logs an error, and the returned count then covers just the
            // version field.
            if (fileVersion == 0) {
                offset += DeserializeV0(src, comp, offset);
            } else {
                Debug.LogError("Cannot deserialize " + comp.GetType() + " : version " + fileVersion + " not supported");
            }

            return offset - offsetIncrease;
        }

        static int DeserializeV0(byte[] src, XdeHapticManipulator comp, int offset) {
            var offsetIncrease = offset;
            offset += ComponentIdSerializer.Deserialize(src, ref comp.targetRigidBody, offset);
            offset += ComponentIdSerializer.Deserialize(src, ref comp.device, offset);
            // The double is read only to move past its bytes and is then dropped.
            double dist = 0;
            offset += xde_types.xde_double.deserialize(src, ref dist, offset);
            string clientId = "";
            offset += xde_types.xde_string.deserialize(src, ref clientId, offset);

            var id = comp.gameObject.GetComponent<XdeNetwork.XdeIdentity>();
            if (id == null) {
                id = comp.gameObject.AddComponent<XdeNetwork.XdeIdentity>();
            }
            id.clientId = clientId;
            return offset - offsetIncrease;
        }


    }

}
