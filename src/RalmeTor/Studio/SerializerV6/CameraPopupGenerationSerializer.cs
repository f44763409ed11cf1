/*
 * Reads and writes a CameraOpenGLGenerator's settings as a versioned binary record: format
 * version, mono flag, label, width, height, left, top, the parent's instance id or -1, local
 * position and local rotation. Size must add up the same fields in the same order as Serialize, so
 * the destination buffer fits what is written. Deserialize checks the version and hands the
 * remaining bytes to DeserializeV60, which resolves the parent through the scene-wide id map.
 */
using System;
using UnityEngine;
using xde_types;

namespace RalmeTor.Studio.SerializerV6
{
    public class CameraPopupGenerationSerializer : SerializerV8.ComponentSerializer<CameraOpenGLGenerator>
    {
        /// <summary>
        /// Format version written first by Serialize. Deserialize accepts only 0.
        /// </summary>
        static int version = 0;
        public override int Size(CameraOpenGLGenerator cam)
        {
            bool mono = cam.Mono;
            int parentInstanceId = cam.parent == null ? -1 : cam.parent.gameObject.GetInstanceID();
            Vector3 pos = cam.LocalPosition;
            Quaternion rot = cam.LocalRotation;
            return  0 
                    + xde_int.size(ref version)
                    + xde_bool.size(ref mono) 
                    + xde_string.size(ref cam.label) 
                    + xde_int.size(ref cam.width)
                    + xde_int.size(ref cam.height)
                    + xde_int.size(ref cam.left)
                    + xde_int.size(ref cam.top)
                    + xde_int.size(ref parentInstanceId)
                    + xde_vector3f.size(ref pos)
                    + xde_quaternionf.size(ref rot)
                ;
        }

        public override int Serialize(byte[] dest, CameraOpenGLGenerator cam, int offset)
        {
            int initialOffset = offset;
            offset += xde_int.serialize(dest, version, offset);
            offset += xde_bool.serialize(dest, cam.Mono, offset);
            offset += xde_string.serialize(dest, cam.label, offset);
            offset += xde_int.serialize(dest, cam.width, offset);
            offset += xde_int.serialize(dest, cam.height, offset);
            offset += xde_int.serialize(dest, cam.left, offset);
            offset += xde_int.serialize(dest, cam.top, offset);
            // Instance ids hold only within one session, so the loader maps them back through
            // SceneSerializer.oldUidToNewGO.
            offset += xde_int.serialize(dest, cam.parent == null ? -1 : cam.parent.gameObject.GetInstanceID(), offset);
            offset += xde_vector3f.serialize(dest, cam.LocalPosition, offset);
            offset += xde_quaternionf.serialize(dest, cam.LocalRotation, offset);
            return offset - initialOffset;
        }

        public override int Deserialize(byte[] src, CameraOpenGLGenerator cam, int offset)
        {
            int initialOffset = offset;
            int loadedVersion = 0;
            offset += xde_int.deserialize(src, ref loadedVersion, offset);
            if (loadedVersion == 0)
            {
                offset+= DeserializeV60(src, cam, offset);
            }
            else
            {
                // For an unknown version only the version int is consumed. The returned length
                // covers just those bytes, and the camera keeps its prior values.
                Debug.LogError("Cannot deserialize CameraOpenGLGenerator : version " + loadedVersion + " not supported");
            }
            return offset - initialOffset;
        }

        private static int DeserializeV60(byte[] src, CameraOpenGLGenerator cam, int offset)
        {
            int initialOffset = offset;
            bool mono = true;
            // Fields are read in exactly the order Serialize writes them. Any change to one side
            // must be mirrored in the other and in Size.
            offset += xde_bool.deserialize(src, ref mono, offset);
            cam.Mono = mono;
            offset += xde_string.deserialize(src, ref cam.label, offset);
            offset += xde_int.deserialize(src, ref cam.width, offset);
            offset += xde_int.deserialize(src, ref cam.height, offset);
            offset += xde_int.deserialize(src, ref cam.left, offset);
            offset += xde_int.deserialize(src, ref cam.top, offset);
            int parentInstanceId = -1;
            offset += xde_int.deserialize(src, ref parentInstanceId, offset);
            // A saved -1, or an id with no new object, leaves cam.parent unchanged.
            if (SceneSerializer.oldUidToNewGO.ContainsKey(parentInstanceId))
            {
                cam.parent = SceneSerializer.oldUidToNewGO[parentInstanceId].transform;
            }
            Vector3 pos = new Vector3();
            offset += xde_vector3f.deserialize(src, ref pos, offset);
            cam.LocalPosition = pos;
            Quaternion rot = Quaternion.identity;
            offset += xde_quaternionf.deserialize(src, ref rot, offset);
            // For scenes at serializer version 7 or later, SwapQuaternion reorders the read
            // components before the rotation is applied.
            if (SceneSerializer.Version >= 7f)
            {
                SceneSerializer.SwapQuaternion(ref rot);
            }
            cam.LocalRotation = rot;
            return offset - initialOffset;
        }
    }
}
