/*
 * Reads and writes a CameraOpenGLGenerator as a version-tagged binary record of mono flag, label,
 * width, height, left, top, parent instance id (-1 without a parent), local position and local
 * rotation. Size and Serialize walk the same fields in the same order, so the size computed for a
 * buffer matches the bytes written. Deserialize reads the tag and, for version 0, DeserializeV0
 * restores the fields in that order.
 */
using UnityEngine;
using xde_types;

namespace RalmeTor.Studio.SerializerV7
{
    public class CameraPopupGenerationSerializer : SerializerV8.ComponentSerializer<CameraOpenGLGenerator>
    {
        /// <summary>
        /// Only 0 is written and only 0 is read back.
        /// </summary>
        static int version = 0;
        public override int Size(CameraOpenGLGenerator cam)
        {
            // Copied into locals because the size helpers take ref arguments, and properties
            // cannot be passed by ref.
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
            // Writes -1 when there is no parent.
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
                offset+= DeserializeV0(src, cam, offset);
            }
            else
            {
                // Only the version int is consumed here, so the returned length covers just those
                // bytes and the camera keeps its prior values.
                Debug.LogError("Cannot deserialize CameraOpenGLGenerator : version " + loadedVersion + " not supported");
            }
            return offset - initialOffset;
        }
        private static int DeserializeV0(byte[] src, CameraOpenGLGenerator cam, int offset)
        {
            int initialOffset = offset;
            bool mono = true;
            // The field order must match Serialize exactly, or every later read starts at the
            // wrong offset.
            offset += xde_bool.deserialize(src, ref mono, offset);
            cam.Mono = mono;
            offset += xde_string.deserialize(src, ref cam.label, offset);
            offset += xde_int.deserialize(src, ref cam.width, offset);
            offset += xde_int.deserialize(src, ref cam.height, offset);
            offset += xde_int.deserialize(src, ref cam.left, offset);
            offset += xde_int.deserialize(src, ref cam.top, offset);
            int parentInstanceId = -1;
            offset += xde_int.deserialize(src, ref parentInstanceId, offset);
            // Instance ids change between sessions, so the saved id is looked up among the newly
            // created objects. A -1 or an unknown id leaves cam.parent as it was.
            if (SceneSerializer.oldUidToNewGO.ContainsKey(parentInstanceId))
            {
                cam.parent = SceneSerializer.oldUidToNewGO[parentInstanceId].transform;
            }
            Vector3 pos = default;
            offset += xde_vector3f.deserialize(src, ref pos, offset);
            cam.LocalPosition = pos;
            Quaternion rot = Quaternion.identity;
            offset += xde_quaternionf.deserialize(src, ref rot, offset);
            // The rotation is applied exactly as read, with no component reordering.
            cam.LocalRotation = rot;
            return offset - initialOffset;
        }
    }
}
