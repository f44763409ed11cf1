/*
 * Reads and writes an XdeVirtuoseButtonListener in the V7 layout: a version int, the ids of the
 * virtuose, manipulator and robot, then three button index ints. Serialize always writes version
 * 1, and Size sums the same fields in the same order so both agree on the byte count. Deserialize
 * reads the version header first and dispatches to DeserializeV1 or DeserializeV0. Both readers
 * consume the same number and kind of fields but differ in what happens to the last int.
 */
using UnityEngine;
using RalmeTor.Studio.SerializerV8;

using RalmeTor.Studio;

namespace RalmeTor.Studio.SerializerV7 {
    using SerializerV8 = RalmeTor.Studio.SerializerV8;

    public class XdeVirtuoseButtonListenerSerializer : SerializerV8.ComponentSerializer<RalmeTor.Studio.XdeVirtuoseButtonListener> {
        /// <summary>
        /// Version stamped by Serialize; it selects DeserializeV1 when the data is read back.
        /// </summary>
        static int version = 1;

        override public int Size(RalmeTor.Studio.XdeVirtuoseButtonListener comp) {
            return 0
            + xde_types.xde_int.size(ref version)
            + ComponentIdSerializer.Size(comp.virtuose)
            + ComponentIdSerializer.Size(comp.manipulator)
            + ComponentIdSerializer.Size(comp.robot)
            + xde_types.xde_int.size(ref comp.attachButtonIndex)
            + xde_types.xde_int.size(ref comp.detachButtonIndex)
            + xde_types.xde_int.size(ref comp.lockButtonIndex)
            ;
        }

        // Write src into dest[offset] and return the offset increase.
        override public int Serialize(byte[] dest, RalmeTor.Studio.XdeVirtuoseButtonListener comp, int offset) {

            var offsetIncrease = offset;

            // Field order here must match Size and DeserializeV1; changing one without the others
            // shifts every later offset.
            offset += xde_types.xde_int.serialize(dest, version, offset);
            offset += ComponentIdSerializer.Serialize(dest, comp.virtuose, offset);
            offset += ComponentIdSerializer.Serialize(dest, comp.manipulator, offset);
            offset += ComponentIdSerializer.Serialize(dest, comp.robot, offset);
            offset += xde_types.xde_int.serialize(dest, comp.attachButtonIndex, offset);
            offset += xde_types.xde_int.serialize(dest, comp.detachButtonIndex, offset);
            offset += xde_types.xde_int.serialize(dest, comp.lockButtonIndex, offset);

            return offset - offsetIncrease;
        }

        // Write into dest from src at [offset] and return the offset increase.
        override public int Deserialize(byte[] src, RalmeTor.Studio.XdeVirtuoseButtonListener comp, int offset) {
            var offsetIncrease = offset;

            int fileVersion = 0;
            offset += xde_types.xde_int.deserialize(src, ref fileVersion, offset);

            // Versions other than 0 and 1 only log an error, and the returned count then covers
            // just the version header, so the listener's fields are left as they were.
            if (fileVersion == 1) {
                offset += DeserializeV1(src, comp, offset);
            } else if (fileVersion == 0) {
                offset += DeserializeV0(src, comp, offset);
            } else {
                Debug.LogError("Cannot deserialize "+comp.GetType()+" : version " + fileVersion + " not supported");
            }

            return offset - offsetIncrease;
        }

        /// <summary>
        /// Version 0 data carries a sixth int in the lock button's place, but it is read into a
        /// local and discarded, so lockButtonIndex keeps whatever value the component already had
        /// (its field initializer is -1).
        /// </summary>
        static int DeserializeV0(byte[] src, RalmeTor.Studio.XdeVirtuoseButtonListener comp, int offset) {
            var offsetIncrease = offset;
            offset += ComponentIdSerializer.Deserialize(src, ref comp.virtuose, offset);
            offset += ComponentIdSerializer.Deserialize(src, ref comp.manipulator, offset);
            offset += ComponentIdSerializer.Deserialize(src, ref comp.robot, offset);
            offset += xde_types.xde_int.deserialize(src, ref comp.attachButtonIndex, offset);
            offset += xde_types.xde_int.deserialize(src, ref comp.detachButtonIndex, offset);
            int unused = 0;
            offset += xde_types.xde_int.deserialize(src, ref unused, offset);
            return offset - offsetIncrease;
        }

        /// <summary>
        /// Version 1 reads the same layout that Serialize writes, including lockButtonIndex as the
        /// last int.
        /// </summary>
        static int DeserializeV1(byte[] src, RalmeTor.Studio.XdeVirtuoseButtonListener comp, int offset) {
            var offsetIncrease = offset;
            offset += ComponentIdSerializer.Deserialize(src, ref comp.virtuose, offset);
            offset += ComponentIdSerializer.Deserialize(src, ref comp.manipulator, offset);
            offset += ComponentIdSerializer.Deserialize(src, ref comp.robot, offset);
            offset += xde_types.xde_int.deserialize(src, ref comp.attachButtonIndex, offset);
            offset += xde_types.xde_int.deserialize(src, ref comp.detachButtonIndex, offset);
            offset += xde_types.xde_int.deserialize(src, ref comp.lockButtonIndex, offset);
            return offset - offsetIncrease;
        }
    }

}
