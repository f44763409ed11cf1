/*
 * Reads and writes a Haptic.XdeVirtuose in the V7 layout: a version int, the master id, the button
 * mode, speed-control settings, speed and force factors, the feedback flag, four gains, the base
 * frame vector and the address string. Serialize always stamps version 2, and Size sums the same
 * seventeen fields in the same order. Deserialize reads the version header and picks one of three
 * readers. Version 2 matches the current layout, version 1 stores the base frame as a
 * double-precision vector, and version 0 also has an observation frame id after the master id.
 */
using UnityEngine;
using RalmeTor.Studio.SerializerV8;


using Math = xde.unity.math;

using System;

namespace RalmeTor.Studio.SerializerV7 {
    using SerializerV8 = RalmeTor.Studio.SerializerV8;
    //Virtuose serializer for a V7 file format
    public class XdeVirtuoseSerializer : SerializerV8.ComponentSerializer<Haptic.XdeVirtuose> {
        /// <summary>
        /// Written as the header by Serialize; the value 2 routes the data to DeserializeV2 on
        /// reading.
        /// </summary>
        static int version = 2;
        
        /// <summary>
        /// Sums the encoded size of each field in the order Serialize writes them, giving the byte
        /// count Serialize will return for the same component.
        /// </summary>
        override public int Size(Haptic.XdeVirtuose comp) {
            // The button mode enum is measured through an int local because it is written as an
            // int.
            int buttonMode = (int)comp.buttonMode;
            return 0
            + xde_types.xde_int.size(ref version)
            + ComponentIdSerializer.Size(comp.master)
            + xde_types.xde_int.size(ref buttonMode)
            + xde_types.xde_double.size(ref comp.speedControlFactor)
            + xde_types.xde_double.size(ref comp.speedControlAngle)
            + xde_types.xde_double.size(ref comp.speedControlRadius)
            + xde_types.xde_bool.size(ref comp.speedControlRotationActive)
            + xde_types.xde_bool.size(ref comp.speedControlTranslationActive)
            + xde_types.xde_double.size(ref comp.speedFactor)
            + xde_types.xde_double.size(ref comp.forceFactor)
            + xde_types.xde_bool.size(ref comp.waitForFeedback)
            + xde_types.xde_double.size(ref comp.kr)
            + xde_types.xde_double.size(ref comp.kt)
            + xde_types.xde_double.size(ref comp.br)
            + xde_types.xde_double.size(ref comp.bt)
            + xde_types.xde_vector3f.size(ref comp.baseFrame)
            + xde_types.xde_string.size(ref comp.address)
            ;
        }

        // Write src into dest[offset] and return the offset increase.
        override public int Serialize(byte[] dest, Haptic.XdeVirtuose comp, int offset) {

            // offsetIncrease holds the starting offset; the final subtraction turns the advanced
            // offset into the byte count written.
            var offsetIncrease = offset;
            
            // Field order below must match Size and DeserializeV2 exactly, since readers rely on
            // position alone and no field carries a tag.
            offset += xde_types.xde_int.serialize(dest, version, offset);
            offset += ComponentIdSerializer.Serialize(dest, comp.master, offset);
            offset += xde_types.xde_int.serialize(dest, (int)comp.buttonMode, offset);
            offset += xde_types.xde_double.serialize(dest, comp.speedControlFactor, offset);
            offset += xde_types.xde_double.serialize(dest, comp.speedControlAngle, offset);
            offset += xde_types.xde_double.serialize(dest, comp.speedControlRadius, offset);
            offset += xde_types.xde_bool.serialize(dest, comp.speedControlRotationActive, offset);
            offset += xde_types.xde_bool.serialize(dest, comp.speedControlTranslationActive, offset);
            offset += xde_types.xde_double.serialize(dest, comp.speedFactor, offset);
            offset += xde_types.xde_double.serialize(dest, comp.forceFactor, offset);
            offset += xde_types.xde_bool.serialize(dest, comp.waitForFeedback, offset);
            offset += xde_types.xde_double.serialize(dest, comp.kr, offset);
            offset += xde_types.xde_double.serialize(dest, comp.kt, offset);
            offset += xde_types.xde_double.serialize(dest, comp.br, offset);
            offset += xde_types.xde_double.serialize(dest, comp.bt, offset);
            // The base frame is written single-precision with xde_vector3f, the same type
            // DeserializeV2 reads back.
            offset += xde_types.xde_vector3f.serialize(dest, comp.baseFrame, offset);
            offset += xde_types.xde_string.serialize(dest, comp.address, offset);
            return offset - offsetIncrease;
        }

        // Write into dest from src at [offset] and return the offset increase.
        override public int Deserialize(byte[] src, Haptic.XdeVirtuose comp, int offset) {
            // offsetIncrease keeps the start so the method can return how many bytes were
            // consumed, header included.
            var offsetIncrease = offset;

            int fileVersion = 0;
            offset += xde_types.xde_int.deserialize(src, ref fileVersion, offset);

            // Checks run newest first; versions above 2 or below 0 only log an error, and the
            // returned count then covers just the version header, leaving the component's fields
            // as they were.
            if (fileVersion == 2) {
                offset += DeserializeV2(src, comp, offset);
            } else if (fileVersion == 1) {
                offset += DeserializeV1(src, comp, offset);
            } else if (fileVersion == 0) {
                offset += DeserializeV0(src, comp, offset);
            } else {
                Debug.LogError("Cannot deserialize "+comp.GetType()+" : version " + fileVersion + " not supported");
            }

            // The returned count includes the version int as well as whatever the chosen reader
            // consumed.
            return offset - offsetIncrease;
        }

        /// <summary>
        /// Version 0 layout: like version 1, but with a second component id, read into
        /// observationFrame, right after master.
        /// </summary>
        static int DeserializeV0(byte[] src, Haptic.XdeVirtuose comp, int offset) {
            var offsetIncrease = offset;
            // master is the first field after the version in all three layouts.
            offset += ComponentIdSerializer.Deserialize(src, ref comp.master, offset);
            offset += ComponentIdSerializer.Deserialize(src, ref comp.observationFrame, offset);
            // The button mode is read into an int local first because the reader fills ints; it is
            // then cast to the enum.
            int buttonMode = 0;
            offset += xde_types.xde_int.deserialize(src, ref buttonMode, offset);
            // The stored int is cast back to button_mode without a check for a matching member.
            comp.buttonMode = (xde_types.haptic.button_mode)buttonMode;
            offset += xde_types.xde_double.deserialize(src, ref comp.speedControlFactor, offset);
            offset += xde_types.xde_double.deserialize(src, ref comp.speedControlAngle, offset);
            offset += xde_types.xde_double.deserialize(src, ref comp.speedControlRadius, offset);
            offset += xde_types.xde_bool.deserialize(src, ref comp.speedControlRotationActive, offset);
            offset += xde_types.xde_bool.deserialize(src, ref comp.speedControlTranslationActive, offset);
            offset += xde_types.xde_double.deserialize(src, ref comp.speedFactor, offset);
            offset += xde_types.xde_double.deserialize(src, ref comp.forceFactor, offset);
            offset += xde_types.xde_bool.deserialize(src, ref comp.waitForFeedback, offset);
            offset += xde_types.xde_double.deserialize(src, ref comp.kr, offset);
            offset += xde_types.xde_double.deserialize(src, ref comp.kt, offset);
            offset += xde_types.xde_double.deserialize(src, ref comp.br, offset);
            // The four gains kr, kt, br and bt are read in that order, the same order Serialize
            // writes them.
            offset += xde_types.xde_double.deserialize(src, ref comp.bt, offset);
            // The double vector is read into a local converted copy and then assigned back to
            // comp.baseFrame. The bytes are consumed, so the offsets of the following fields
            // stay correct.
            var frame = (Math.Vector3d)comp.baseFrame;
            offset += xde_types.xde_vector3d.deserialize(src, ref frame, offset);
            comp.baseFrame = frame;
            offset += xde_types.xde_string.deserialize(src, ref comp.address, offset);
            return offset - offsetIncrease;
        }
        /// <summary>
        /// Version 1 layout: the same fields as version 2 in the same order, except that the base
        /// frame is stored as a double-precision vector rather than a single-precision one.
        /// </summary>
        static int DeserializeV1(byte[] src, Haptic.XdeVirtuose comp, int offset) {
            var offsetIncrease = offset;
            offset += ComponentIdSerializer.Deserialize(src, ref comp.master, offset);
            int buttonMode = 0;
            offset += xde_types.xde_int.deserialize(src, ref buttonMode, offset);
            comp.buttonMode = (xde_types.haptic.button_mode)buttonMode;
            offset += xde_types.xde_double.deserialize(src, ref comp.speedControlFactor, offset);
            offset += xde_types.xde_double.deserialize(src, ref comp.speedControlAngle, offset);
            offset += xde_types.xde_double.deserialize(src, ref comp.speedControlRadius, offset);
            offset += xde_types.xde_bool.deserialize(src, ref comp.speedControlRotationActive, offset);
            offset += xde_types.xde_bool.deserialize(src, ref comp.speedControlTranslationActive, offset);
            offset += xde_types.xde_double.deserialize(src, ref comp.speedFactor, offset);
            offset += xde_types.xde_double.deserialize(src, ref comp.forceFactor, offset);
            offset += xde_types.xde_bool.deserialize(src, ref comp.waitForFeedback, offset);
            offset += xde_types.xde_double.deserialize(src, ref comp.kr, offset);
            offset += xde_types.xde_double.deserialize(src, ref comp.kt, offset);
            offset += xde_types.xde_double.deserialize(src, ref comp.br, offset);
            offset += xde_types.xde_double.deserialize(src, ref comp.bt, offset);
            // Same conversion of the base frame as in DeserializeV0.
            var frame = (Math.Vector3d)comp.baseFrame;
            offset += xde_types.xde_vector3d.deserialize(src, ref frame, offset);
            comp.baseFrame = frame;
            offset += xde_types.xde_string.deserialize(src, ref comp.address, offset);
            return offset - offsetIncrease;
        }

        /// <summary>
        /// Version 2 reads exactly what Serialize writes, in the same order, so a component written
        /// by this class is read back through this method.
        /// </summary>
        static int DeserializeV2(byte[] src, Haptic.XdeVirtuose comp, int offset) {
            var offsetIncrease = offset;
            offset += ComponentIdSerializer.Deserialize(src, ref comp.master, offset);
            int buttonMode = 0;
            offset += xde_types.xde_int.deserialize(src, ref buttonMode, offset);
            comp.buttonMode = (xde_types.haptic.button_mode)buttonMode;
            offset += xde_types.xde_double.deserialize(src, ref comp.speedControlFactor, offset);
            offset += xde_types.xde_double.deserialize(src, ref comp.speedControlAngle, offset);
            offset += xde_types.xde_double.deserialize(src, ref comp.speedControlRadius, offset);
            offset += xde_types.xde_bool.deserialize(src, ref comp.speedControlRotationActive, offset);
            offset += xde_types.xde_bool.deserialize(src, ref comp.speedControlTranslationActive, offset);
            offset += xde_types.xde_double.deserialize(src, ref comp.speedFactor, offset);
            offset += xde_types.xde_double.deserialize(src, ref comp.forceFactor, offset);
            offset += xde_types.xde_bool.deserialize(src, ref comp.waitForFeedback, offset);
            offset += xde_types.xde_double.deserialize(src, ref comp.kr, offset);
            offset += xde_types.xde_double.deserialize(src, ref comp.kt, offset);
            offset += xde_types.xde_double.deserialize(src, ref comp.br, offset);
            offset += xde_types.xde_double.deserialize(src, ref comp.bt, offset);
            // Here the base frame is read directly into comp.baseFrame, with no conversion step.
            offset += xde_types.xde_vector3f.deserialize(src, ref comp.baseFrame, offset);
            // The address string comes last in every version.
            offset += xde_types.xde_string.deserialize(src, ref comp.address, offset);
            return offset - offsetIncrease;
        }
    }
}
