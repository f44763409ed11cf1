/*
 * Converts four haptic components to and from a byte stream: Virtuose device settings, a haptic
 * manipulator, a Virtuose button listener and a Virtuose gripper controller. Each serializer
 * writes an array header whose count equals the number of values that follow, then a format
 * version, then the component's fields in a fixed order. Size sums the encoded sizes of those same
 * values, so its field list must match Serialize exactly. Deserialize reads the header and
 * version, then passes the rest to a version-specific reader that fills the existing component in
 * place. Every method takes a start offset and returns a byte count, so calls chain by adding each
 * result to a running offset.
 */
using RalmeTor.Studio;
using RalmeTor.Haptic;
using RalmeTor.Core;
using RalmeTor.Robots;

using UnityEngine;

namespace RalmeTor.Studio.SerializerV8 {
 /// <summary>
 /// Stores the Virtuose settings as a 17-element array. Size, Serialize and DeserializeV0 must list
 /// the fields in the same order, because the stream holds only values and no field names.
 /// </summary>
 public class XdeVirtuoseSerializer : ComponentSerializer<XdeVirtuose>
 {
        /// <summary>
        /// Format version that Serialize writes. Deserialize reads the stored version into a local
        /// of its own, so raising this value needs a matching DeserializeVn branch, or data written
        /// afterwards will only log an error when read back.
        /// </summary>
        static int version = 0;

        /// <summary>
        /// Returns the exact number of bytes Serialize will write for comp, adding each value's
        /// encoded size in the same order Serialize writes them.
        /// </summary>
        public override int Size(XdeVirtuose comp)
        {
            int size = 0;
            // The 17 counts every value written after the header: the version, the master id, the
            // button mode and 14 settings fields. Adding or removing a field means changing this
            // count and the one in Serialize together.
            size = size + almedor.serialization.msgpack.xsm_headers.headerSize3(17); //handled internally
            size = size + xde_types.xde_int.size(ref version);
            size = size + ComponentIdSerializer.Size(comp.master);
            // The enum is sized as its int value, which is how Serialize writes it and
            // DeserializeV0 reads it back.
            int buttonMode = (int)comp.buttonMode;
            size = size + xde_types.xde_int.size(ref buttonMode);
            size = size + xde_types.xde_double.size(ref comp.speedControlFactor);
            size = size + xde_types.xde_double.size(ref comp.speedControlAngle);
            size = size + xde_types.xde_double.size(ref comp.speedControlRadius);
            size = size + xde_types.xde_bool.size(ref comp.speedControlRotationActive);
            size = size + xde_types.xde_bool.size(ref comp.speedControlTranslationActive);
            size = size + xde_types.xde_double.size(ref comp.speedFactor);
            size = size + xde_types.xde_double.size(ref comp.forceFactor);
            size = size + xde_types.xde_bool.size(ref comp.waitForFeedback);
            size = size + xde_types.xde_double.size(ref comp.kr);
            size = size + xde_types.xde_double.size(ref comp.kt);
            size = size + xde_types.xde_double.size(ref comp.br);
            size = size + xde_types.xde_double.size(ref comp.bt);            
            size = size + xde_types.xde_vector3f.size(ref comp.baseFrame);
            // The address is a string, so its encoded size depends on its length and the total
            // differs from one component to the next.
            size = size + xde_types.xde_string.size(ref comp.address);
            return size;
        }

        /// <summary>
        /// Writes the record into dest starting at offset and returns the number of bytes written.
        /// That number equals Size(comp) as long as both methods list the same fields, and dest
        /// needs that much room from offset.
        /// </summary>
        public override int Serialize(byte[] dest, XdeVirtuose comp, int offset)
        {
            
            // The start is kept so the method returns the length written and not the end position.
            // For example, starting at 100 and ending at 160 returns 60.
            int oldOffset = offset;
            offset = offset + almedor.serialization.msgpack.xsm_headers.serializeArrayHeader(dest, 17, offset); //handled internally
            offset = offset + xde_types.xde_int.serialize(dest, version, offset);
            offset = offset + ComponentIdSerializer.Serialize(dest, comp.master, offset);
            int buttonMode = (int)comp.buttonMode;
            offset = offset + xde_types.xde_int.serialize(dest, buttonMode,  offset);
            offset = offset + xde_types.xde_double.serialize(dest, comp.speedControlFactor,  offset);
            offset = offset + xde_types.xde_double.serialize(dest, comp.speedControlAngle,  offset);
            offset = offset + xde_types.xde_double.serialize(dest, comp.speedControlRadius,  offset);
            offset = offset + xde_types.xde_bool.serialize(dest, comp.speedControlRotationActive,  offset);
            offset = offset + xde_types.xde_bool.serialize(dest, comp.speedControlTranslationActive,  offset);
            offset = offset + xde_types.xde_double.serialize(dest, comp.speedFactor,  offset);
            offset = offset + xde_types.xde_double.serialize(dest, comp.forceFactor,  offset);
            offset = offset + xde_types.xde_bool.serialize(dest, comp.waitForFeedback,  offset);
            offset = offset + xde_types.xde_double.serialize(dest, comp.kr,  offset);
            offset = offset + xde_types.xde_double.serialize(dest, comp.kt,  offset);
            offset = offset + xde_types.xde_double.serialize(dest, comp.br,  offset);
            offset = offset + xde_types.xde_double.serialize(dest, comp.bt,  offset);            
            offset = offset + xde_types.xde_vector3f.serialize(dest, comp.baseFrame,  offset);
            offset = offset + xde_types.xde_string.serialize(dest, comp.address,  offset);
            return offset - oldOffset;
        }

         /// <summary>
         /// Reads one Virtuose record at offset into the existing comp and returns the number of
         /// bytes consumed.
         /// </summary>
         public override int Deserialize(byte[] src, XdeVirtuose comp, int offset)
         {
            int oldOffset = offset;
            int len = 0;
            // Consumes the array header so that offset lands on the version value; the element
            // count is placed in len.
            offset = offset + almedor.serialization.msgpack.xsm_headers.deserializeArrayHeader(src, offset, ref len); //handled internally
            // This local shadows the static version. It holds the version found in the data, which
            // selects the reader, while the static field is only what Serialize writes.
            int version = 0;
            offset = offset + xde_types.xde_int.deserialize(src, ref version, offset);

            if (version == 0)
            {
                offset = offset + DeserializeV0(src,comp,offset);
            }
            else
            {
                // For any other version, comp keeps its current field values and the returned
                // count covers only the header and the version value.
                UnityEngine.Debug.LogError("Cannot deserialize " + comp.GetType() + " : version " + version + " not supported");
            }
            return offset - oldOffset;

        }

        /// <summary>
        /// Reads the fields in exactly the order Serialize writes them after the version, filling
        /// comp through ref, and returns the bytes read.
        /// </summary>
        static int DeserializeV0(byte[] src,XdeVirtuose comp, int offset)
        {
            int oldOffset = offset;

            offset = offset + ComponentIdSerializer.Deserialize(src, ref comp.master,offset);

            int butMode = 0;
            offset = offset + xde_types.xde_int.deserialize(src, ref butMode, offset);
            // The int is cast back to the enum without a range check, so a number with no named
            // member still becomes a button_mode value.
            comp.buttonMode = (xde_types.haptic.button_mode) butMode;

            offset = offset + xde_types.xde_double.deserialize(src, ref comp.speedControlFactor, offset);
            offset = offset + xde_types.xde_double.deserialize(src, ref comp.speedControlAngle, offset);
            offset = offset + xde_types.xde_double.deserialize(src, ref comp.speedControlRadius, offset);
            offset = offset + xde_types.xde_bool.deserialize(src, ref comp.speedControlRotationActive, offset);
            offset = offset + xde_types.xde_bool.deserialize(src, ref comp.speedControlTranslationActive, offset);
            offset = offset + xde_types.xde_double.deserialize(src, ref comp.speedFactor, offset);
            offset = offset + xde_types.xde_double.deserialize(src, ref comp.forceFactor, offset);
            offset = offset + xde_types.xde_bool.deserialize(src, ref comp.waitForFeedback, offset);
            offset = offset + xde_types.xde_double.deserialize(src, ref comp.kr, offset);
            offset = offset + xde_types.xde_double.deserialize(src, ref comp.kt, offset);
            offset = offset + xde_types.xde_double.deserialize(src, ref comp.br, offset);
            offset = offset + xde_types.xde_double.deserialize(src, ref comp.bt, offset);            
            offset = offset + xde_types.xde_vector3f.deserialize(src, ref comp.baseFrame, offset);
            offset = offset + xde_types.xde_string.deserialize(src, ref comp.address, offset);
            return offset - oldOffset;
        }
 }



 /// <summary>
 /// Writes format version 2, whose body holds only the target rigid body id and the device id. Data
 /// in versions 0 and 1 remains readable through their own readers.
 /// </summary>
 public class XdeHapticManipulatorSerializer : ComponentSerializer<XdeHapticManipulator>
 {

        /// <summary>
        /// Data written now is always version 2; versions 0 and 1 are only ever met when reading.
        /// </summary>
        static int version = 2;

        public override int Size(XdeHapticManipulator comp)
        {
            int size = 0;
            // Three elements: the version plus the two component ids.
            size = size + almedor.serialization.msgpack.xsm_headers.headerSize3(3); //handled internally
            size = size + xde_types.xde_int.size(ref version);
            
            size = size + ComponentIdSerializer.Size(comp.targetRigidBody);
            size = size + ComponentIdSerializer.Size(comp.device);
            return size;
        }

        /// <summary>
        /// The header count, the version and the two ids written here must match Size, or a buffer
        /// sized from Size will not fit what is written.
        /// </summary>
        public override int Serialize(byte[] dest, XdeHapticManipulator comp, int offset)
        {
            
            int oldOffset = offset;
            offset = offset + almedor.serialization.msgpack.xsm_headers.serializeArrayHeader(dest, 3, offset); //handled internally
            offset = offset + xde_types.xde_int.serialize(dest, version, offset);
            
            offset = offset + ComponentIdSerializer.Serialize(dest, comp.targetRigidBody, offset);
            offset = offset + ComponentIdSerializer.Serialize(dest, comp.device, offset);
            return offset - oldOffset;
        }

         /// <summary>
         /// Dispatches on the stored version, so each older layout is read with its own field list
         /// and the offset advances past exactly that layout.
         /// </summary>
         public override int Deserialize(byte[] src, XdeHapticManipulator comp, int offset)
         {
            int oldOffset = offset;
            int len = 0;
            offset = offset + almedor.serialization.msgpack.xsm_headers.deserializeArrayHeader(src, offset, ref len); //handled internally
            int version = 0;
            offset = offset + xde_types.xde_int.deserialize(src, ref version, offset);

            if (version == 0)
            {
                offset = offset + DeserializeV0(src,comp,offset);
            }
            else if (version == 1)
            {
                offset = offset + DeserializeV1(src, comp, offset);
            }
            else if (version == 2)
            {
                offset = offset + DeserializeV2(src, comp, offset);
            }
            else
            {
                UnityEngine.Debug.LogError("Cannot deserialize " + comp.GetType() + " : version " + version + " not supported");
            }
            return offset - oldOffset;

        }
        /// <summary>
        /// Version 0 layout: the two ids, then a double, then a client id string.
        /// </summary>
        static int DeserializeV0(byte[] src,XdeHapticManipulator comp, int offset)
        {
            
            int oldOffset = offset;
            offset = offset + ComponentIdSerializer.Deserialize(src, ref comp.targetRigidBody,offset);
            offset = offset + ComponentIdSerializer.Deserialize(src, ref comp.device,offset);
            
            // The double is read only to move the offset past it; its value is not stored
            // anywhere.
            double timeout = 0;
            offset = offset + xde_types.xde_double.deserialize(src, ref timeout, offset);
            string clientUID = "";
            offset = offset + xde_types.xde_string.deserialize(src, ref clientUID, offset);

            // The client id is kept on an XdeIdentity of the same game object. The identity is
            // added when it is absent, so the assignment below always has a target.
            XdeNetwork.XdeIdentity oid = comp.gameObject.GetComponent<XdeNetwork.XdeIdentity>();
            if (oid == null)
            {
                oid = comp.gameObject.AddComponent<XdeNetwork.XdeIdentity> ();
            }
            oid.clientId = clientUID;

            return offset - oldOffset;
        }

        /// <summary>
        /// Version 1 layout matches version 0 without the double, so the string follows the device
        /// id directly.
        /// </summary>
        static int DeserializeV1(byte[] src, XdeHapticManipulator comp, int offset)
        {

            int oldOffset = offset;
            offset = offset + ComponentIdSerializer.Deserialize(src, ref comp.targetRigidBody, offset);
            offset = offset + ComponentIdSerializer.Deserialize(src, ref comp.device, offset);

            string clientUID = "";
            offset = offset + xde_types.xde_string.deserialize(src, ref clientUID, offset);

            XdeNetwork.XdeIdentity oid = comp.gameObject.GetComponent<XdeNetwork.XdeIdentity>();
            if (oid == null)
            {
                oid = comp.gameObject.AddComponent<XdeNetwork.XdeIdentity>();
            }
            oid.clientId = clientUID;

            return offset - oldOffset;
        }

        /// <summary>
        /// Version 2 layout matches what Serialize writes now. No XdeIdentity is read or changed,
        /// so any client id set earlier stays as it is.
        /// </summary>
        static int DeserializeV2(byte[] src, XdeHapticManipulator comp, int offset)
        {

            int oldOffset = offset;
            offset = offset + ComponentIdSerializer.Deserialize(src, ref comp.targetRigidBody, offset);
            offset = offset + ComponentIdSerializer.Deserialize(src, ref comp.device, offset);

            return offset - oldOffset;
        }
    }


    /// <summary>
    /// Stores a button listener as a 7-element array: the version; the virtuose, manipulator and
    /// robot ids; then the attach, detach and lock button indices.
    /// </summary>
    public class XdeVirtuoseButtonListenerSerializer : ComponentSerializer<XdeVirtuoseButtonListener>
    {
        static int version = 0;

        public override int Size(XdeVirtuoseButtonListener comp)
        {
            int size = 0;
            size = size + almedor.serialization.msgpack.xsm_headers.headerSize3(7); //handled internally
            size = size + xde_types.xde_int.size(ref version);
            size = size + ComponentIdSerializer.Size(comp.virtuose);
            size = size + ComponentIdSerializer.Size(comp.manipulator);
            size = size + ComponentIdSerializer.Size(comp.robot);
            size = size + xde_types.xde_int.size(ref comp.attachButtonIndex);
            size = size + xde_types.xde_int.size(ref comp.detachButtonIndex);
            size = size + xde_types.xde_int.size(ref comp.lockButtonIndex);
            return size;
        }

        /// <summary>
        /// Returns the number of bytes written; dest needs room for Size(comp) bytes from offset.
        /// </summary>
        public override int Serialize(byte[] dest, XdeVirtuoseButtonListener comp, int offset)
        {

            int oldOffset = offset;
            offset = offset + almedor.serialization.msgpack.xsm_headers.serializeArrayHeader(dest, 7, offset); //handled internally
            offset = offset + xde_types.xde_int.serialize(dest, version, offset);
            offset = offset + ComponentIdSerializer.Serialize(dest, comp.virtuose, offset);
            offset = offset + ComponentIdSerializer.Serialize(dest, comp.manipulator, offset);
            offset = offset + ComponentIdSerializer.Serialize(dest, comp.robot, offset);
            offset = offset + xde_types.xde_int.serialize(dest, comp.attachButtonIndex, offset);
            offset = offset + xde_types.xde_int.serialize(dest, comp.detachButtonIndex, offset);
            offset = offset + xde_types.xde_int.serialize(dest, comp.lockButtonIndex, offset);
            return offset - oldOffset;
        }

        /// <summary>
        /// Follows the same dispatch as the other serializers; only version 0 is understood, and
        /// any other version leaves comp unchanged.
        /// </summary>
        public override int Deserialize(byte[] src, XdeVirtuoseButtonListener comp, int offset)
        {
            int oldOffset = offset;
            int len = 0;
            offset = offset + almedor.serialization.msgpack.xsm_headers.deserializeArrayHeader(src, offset, ref len); //handled internally
            int version = 0;
            offset = offset + xde_types.xde_int.deserialize(src, ref version, offset);

            if (version == 0)
            {
                offset = offset + DeserializeV0(src, comp, offset);
            }
            else
            {
                UnityEngine.Debug.LogError("Cannot deserialize " + comp.GetType() + " : version " + version + " not supported");
            }
            return offset - oldOffset;

        }
        /// <summary>
        /// The three ids come before the three indices, matching Serialize. The indices are all
        /// ints, so swapping any two of them here would load a value into the wrong field without
        /// any error.
        /// </summary>
        static int DeserializeV0(byte[] src, XdeVirtuoseButtonListener comp, int offset)
        {
            int oldOffset = offset;
            offset = offset + ComponentIdSerializer.Deserialize(src, ref comp.virtuose, offset);
            offset = offset + ComponentIdSerializer.Deserialize(src, ref comp.manipulator, offset);
            offset = offset + ComponentIdSerializer.Deserialize(src, ref comp.robot, offset);

            offset = offset + xde_types.xde_int.deserialize(src, ref comp.attachButtonIndex, offset);
            offset = offset + xde_types.xde_int.deserialize(src, ref comp.detachButtonIndex, offset);
            offset = offset + xde_types.xde_int.deserialize(src, ref comp.lockButtonIndex, offset);
            return offset - oldOffset;
        }
  }


    /// <summary>
    /// Stores a gripper controller as a 6-element array: the version, the virtuose id, the close
    /// and open angles, the trigger index and the trigger source.
    /// </summary>
    public class XdeVirtuoseGripperControllerSerializer : ComponentSerializer<XdeVirtuoseGripperController>
    {

        static int version = 0;

        /// <summary>
        /// Adds the encoded sizes in the same order Serialize writes them.
        /// </summary>
        public override int Size(XdeVirtuoseGripperController comp)
        {
            int size = 0;
            size = size + almedor.serialization.msgpack.xsm_headers.headerSize3(6); //handled internally
            size = size + xde_types.xde_int.size(ref version);

            size = size + ComponentIdSerializer.Size(comp.virtuose);
            size = size + xde_types.xde_double.size(ref comp.closeAngle);
            size = size + xde_types.xde_double.size(ref comp.openAngle);
            size = size + xde_types.xde_int.size(ref comp.triggerIndex);
            // The size helper is given the actual enum value as an int, because msgpack integer
            // encodings can vary in length with the value.
            int triggerSrc = (int) comp.triggerSource;
            size = size + xde_types.xde_int.size(ref triggerSrc);
            return size;
        }

        public override int Serialize(byte[] dest, XdeVirtuoseGripperController comp, int offset)
        {

            int oldOffset = offset;
            offset = offset + almedor.serialization.msgpack.xsm_headers.serializeArrayHeader(dest, 6, offset); //handled internally
            offset = offset + xde_types.xde_int.serialize(dest, version, offset);

            offset = offset + ComponentIdSerializer.Serialize(dest, comp.virtuose, offset);
            offset = offset + xde_types.xde_double.serialize(dest, comp.closeAngle, offset);
            offset = offset + xde_types.xde_double.serialize(dest, comp.openAngle, offset);
            offset = offset + xde_types.xde_int.serialize(dest, comp.triggerIndex, offset);
            // Written as its int value; DeserializeV0 casts it back to the enum.
            int triggerSrc = (int)comp.triggerSource;
            offset = offset + xde_types.xde_int.serialize(dest, triggerSrc, offset);            
            return offset - oldOffset;
        }

        /// <summary>
        /// Reads into the existing controller. An unknown version logs an error and leaves the
        /// controller's fields unchanged.
        /// </summary>
        public override int Deserialize(byte[] src, XdeVirtuoseGripperController comp, int offset)
        {
            int oldOffset = offset;
            int len = 0;
            offset = offset + almedor.serialization.msgpack.xsm_headers.deserializeArrayHeader(src, offset, ref len); //handled internally
            int version = 0;
            offset = offset + xde_types.xde_int.deserialize(src, ref version, offset);

            if (version == 0)
            {
                offset = offset + DeserializeV0(src,comp,offset);
            }
            else
            {
                UnityEngine.Debug.LogError("Cannot deserialize " + comp.GetType() + " : version " + version + " not supported");
            }
            return offset - oldOffset;

        }

        /// <summary>
        /// Reads the five values that follow the version, in Serialize's order, and returns the
        /// bytes consumed.
        /// </summary>
        static int DeserializeV0(byte[] src,XdeVirtuoseGripperController comp, int offset)
        {

            int oldOffset = offset;

            offset = offset + ComponentIdSerializer.Deserialize(src, ref comp.virtuose, offset);
            offset = offset + xde_types.xde_double.deserialize(src, ref comp.closeAngle, offset);
            offset = offset + xde_types.xde_double.deserialize(src, ref comp.openAngle, offset);
            offset = offset + xde_types.xde_int.deserialize(src, ref comp.triggerIndex, offset);
            int triggerSrc = 0;
            offset = offset + xde_types.xde_int.deserialize(src, ref triggerSrc, offset);
            // As with the button mode, the cast keeps any int, even one that has no named
            // trigger_input member.
            comp.triggerSource = (xde_types.haptic.trigger_input) triggerSrc;
            return offset - oldOffset;
        }
    }
}
