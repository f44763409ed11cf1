/*
 * Writes one scene object into a byte buffer and reads it back, field by field through the
 * xde_types codecs, each call advancing an offset and returning the bytes it used. Size must count
 * exactly what Serialize writes, so a caller can size the buffer first and then serialize at an
 * offset. Deserialize reads the same fields in the same order and applies them to an object the
 * caller has already created. The static deserializedVersion is overwritten by every Deserialize
 * call, so component readers see the version of the object read most recently.
 */
using UnityEngine;
using RalmeTor.Studio.SerializerV8;
using xde_types;

namespace RalmeTor.Studio
{
    /// <summary>
    /// The record of one object of the scene file: record version, instance id, parent id (-1 at the
    /// top of the scene), name, active flag, local pose and scale, then its mesh and its renderer's
    /// colour when it has them. The component records follow it (see SceneSerializer).
    /// </summary>
    public static class GameObjectSerializer
    {
        /// <summary>
        /// Written at the head of every record, and passed by reference to xde_int.size, which
        /// needs a variable.
        /// </summary>
        public static int version = 1;

        /// <summary>The record version of the object whose components are being read.</summary>
        public static int deserializedVersion = version;

        /// <summary>
        /// Null when the object has no MeshFilter or the filter holds no mesh; either way the
        /// record's mesh flag is false.
        /// </summary>
        static Mesh MeshOf(GameObject go)
        {
            MeshFilter filter = go.GetComponent<MeshFilter>();
            return filter != null ? filter.sharedMesh : null;
        }

        /// <summary>
        /// A renderer without a shared material counts as absent, so only objects whose material
        /// colour can be read get a colour entry.
        /// </summary>
        static MeshRenderer RendererOf(GameObject go)
        {
            MeshRenderer renderer = go.GetComponent<MeshRenderer>();
            return renderer != null && renderer.sharedMaterial != null ? renderer : null;
        }

        /// <summary>
        /// Mirrors Serialize term by term; present is only a variable for sizing the two presence
        /// flags, which are counted together as twice the bool size.
        /// </summary>
        public static int Size(GameObject go, int parentUid)
        {
            int uid = go.GetInstanceID();
            string name = go.name;
            bool active = go.activeSelf, present = false;
            Vector3 p = go.transform.localPosition, s = go.transform.localScale;
            Quaternion q = go.transform.localRotation;
            Mesh mesh = MeshOf(go);
            MeshRenderer renderer = RendererOf(go);
            return xde_int.size(ref version) + xde_int.size(ref uid) + xde_int.size(ref parentUid) + xde_string.size(ref name)
                + xde_bool.size(ref active) + xde_vector3f.size(ref p) + xde_quaternionf.size(ref q) + xde_vector3f.size(ref s)
                + 2 * xde_bool.size(ref present) + (mesh != null ? MeshSerializer.Size(mesh) : 0)
                + (renderer != null ? ColorSerializer.Size(renderer.sharedMaterial.color) : 0);
        }

        /// <summary>
        /// dest needs Size(go, parentUid) free bytes from offset; the object's instance id is
        /// stored as its uid, and child records refer to it through their parentUid.
        /// </summary>
        public static int Serialize(byte[] dest, GameObject go, int parentUid, int offset)
        {
            int start = offset;
            Mesh mesh = MeshOf(go);
            MeshRenderer renderer = RendererOf(go);
            offset += xde_int.serialize(dest, version, offset);
            offset += xde_int.serialize(dest, go.GetInstanceID(), offset);
            offset += xde_int.serialize(dest, parentUid, offset);
            offset += xde_string.serialize(dest, go.name, offset);
            offset += xde_bool.serialize(dest, go.activeSelf, offset);
            offset += xde_vector3f.serialize(dest, go.transform.localPosition, offset);
            offset += xde_quaternionf.serialize(dest, go.transform.localRotation, offset);
            offset += xde_vector3f.serialize(dest, go.transform.localScale, offset);
            // Each optional block is a bool flag, followed by its payload only when the flag is
            // true, which is how Deserialize knows whether to read it.
            offset += xde_bool.serialize(dest, mesh != null, offset);
            if (mesh != null)
                offset += MeshSerializer.Serialize(dest, mesh, offset);
            offset += xde_bool.serialize(dest, renderer != null, offset);
            if (renderer != null)
                offset += ColorSerializer.Serialize(dest, renderer.sharedMaterial.color, offset);
            return offset - start;
        }

        /// <summary>
        /// Reads a record into a new object (its parent is set by the caller from parentUid) and
        /// makes its version the deserializedVersion.
        /// </summary>
        public static int Deserialize(byte[] src, GameObject go, ref int uid, ref int parentUid, int offset)
        {
            int start = offset;
            string name = "";
            // present is read twice, once for each optional block; these initial values only
            // satisfy the ref arguments and are replaced by the reads.
            bool active = true, present = false;
            Vector3 p = Vector3.zero, s = Vector3.one;
            Quaternion q = Quaternion.identity;
            offset += xde_int.deserialize(src, ref deserializedVersion, offset);
            offset += xde_int.deserialize(src, ref uid, offset);
            offset += xde_int.deserialize(src, ref parentUid, offset);
            offset += xde_string.deserialize(src, ref name, offset);
            offset += xde_bool.deserialize(src, ref active, offset);
            offset += xde_vector3f.deserialize(src, ref p, offset);
            offset += xde_quaternionf.deserialize(src, ref q, offset);
            offset += xde_vector3f.deserialize(src, ref s, offset);
            go.name = name;
            go.transform.localPosition = p;
            go.transform.localRotation = q;
            go.transform.localScale = s;
            go.SetActive(active);
            offset += xde_bool.deserialize(src, ref present, offset);
            if (present)
            {
                // A new Mesh is filled from the buffer and assigned to a MeshFilter added here.
                Mesh mesh = new Mesh();
                offset += MeshSerializer.Deserialize(src, mesh, offset);
                go.AddComponent<MeshFilter>().sharedMesh = mesh;
            }
            offset += xde_bool.deserialize(src, ref present, offset);
            if (present)
            {
                Color color = Color.white;
                offset += ColorSerializer.Deserialize(src, ref color, offset);
                // Only the colour is restored: each object gets its own new material, built on the
                // Standard shader and carrying that colour.
                Material material = new Material(Shader.Find("Standard"));
                material.color = color;
                go.AddComponent<MeshRenderer>().sharedMaterial = material;
            }
            // The bytes consumed, so the caller can move its offset on to the component records
            // that follow.
            return offset - start;
        }
    }
}
