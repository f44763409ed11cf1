/*
 * Reads and writes an XdeVirtuoseGripperController in the V7 layout: a version int, the virtuose
 * id, the close and open angles as doubles, then the trigger index and the trigger source as ints.
 * Serialize writes version 0, the only version Deserialize accepts, and Size counts the same
 * fields in the same order.
 */
using UnityEngine;
using RalmeTor.Studio.SerializerV8;

using RalmeTor.Haptic;

using haptic_gripper_controller = RalmeTor.Haptic.XdeVirtuoseGripperController;

namespace RalmeTor.Studio.SerializerV7 {
    using SerializerV8 = RalmeTor.Studio.SerializerV8;

    public class XdeVirtuoseGripperControllerSerializer : SerializerV8.ComponentSerializer<haptic_gripper_controller> {
        static int version = 0;

        override public int Size(haptic_gripper_controller comp) {
            // The trigger source is an enum, so it is copied into an int local to be measured as
            // an int, matching how Serialize writes it.
            int triggerSource = (int)comp.triggerSource;
            return 0
            + xde_types.xde_int.size(ref version)
            + ComponentIdSerializer.Size(comp.virtuose)
            + xde_types.xde_double.size(ref comp.closeAngle)
            + xde_types.xde_double.size(ref comp.openAngle)
            + xde_types.xde_int.size(ref comp.triggerIndex)
            + xde_types.xde_int.size(ref triggerSource)
            ;
        }

        // Write src into dest[offset] and return the offset increase.
        override public int Serialize(byte[] dest, haptic_gripper_controller comp, int offset) {

            var offsetIncrease = offset;

            // Each call returns the bytes it wrote, so offset advances field by field and the
            // method returns the total written since the starting offset.
            offset += xde_types.xde_int.serialize(dest, version, offset);
            offset += ComponentIdSerializer.Serialize(dest, comp.virtuose, offset);
            offset += xde_types.xde_double.serialize(dest, comp.closeAngle, offset);
            offset += xde_types.xde_double.serialize(dest, comp.openAngle, offset);
            offset += xde_types.xde_int.serialize(dest, comp.triggerIndex, offset);
            offset += xde_types.xde_int.serialize(dest, (int)comp.triggerSource, offset);

            return offset - offsetIncrease;
        }

        // Write into dest from src at [offset] and return the offset increase.
        override public int Deserialize(byte[] src, haptic_gripper_controller comp, int offset) {
            var offsetIncrease = offset;

            int fileVersion = 0;
            offset += xde_types.xde_int.deserialize(src, ref fileVersion, offset);

            // Any other version logs an error, and the returned count covers only the version
            // header.
            if (fileVersion == 0) {
                offset += DeserializeV0(src, comp, offset);
            } else {
                Debug.LogError("Cannot deserialize " + comp.GetType() + " : version " + fileVersion + " not supported");
            }

            return offset - offsetIncrease;
        }

        static int DeserializeV0(byte[] src, haptic_gripper_controller comp, int offset) {
            var offsetIncrease = offset;
            offset += ComponentIdSerializer.Deserialize(src, ref comp.virtuose, offset);
            offset += xde_types.xde_double.deserialize(src, ref comp.closeAngle, offset);
            offset += xde_types.xde_double.deserialize(src, ref comp.openAngle, offset);
            offset += xde_types.xde_int.deserialize(src, ref comp.triggerIndex, offset);

            // The stored int is cast straight back to the trigger_input enum; C# keeps an int with
            // no matching member as that raw value.
            int triggerSource = 0;
            offset += xde_types.xde_int.deserialize(src, ref triggerSource, offset);
            comp.triggerSource = (xde_types.haptic.trigger_input)triggerSource;

            return offset - offsetIncrease;
        }
    }

}
