/*
 * Writes a GameObject hierarchy into a flat byte array and rebuilds it from one, using the
 * xde_types helpers for primitives. GameObjectSerializer handles one object's name and local
 * transform, then passes control to MeshSerializer and MaterialSerializer behind one-byte presence
 * flags, then recurses into the children after a child count. Every Serialize and Deserialize
 * takes a starting offset and returns how many bytes it wrote or read, and callers add that to
 * their own offset, so reads must follow the exact field order of the writes. Size totals
 * per-field byte counts in the same order so a caller can allocate the destination array before
 * serializing.
 */
using UnityEngine;

namespace XdeNetwork {

    /// <summary>
    /// For internal use, outdated code
    /// </summary>
    public class GameObjectSerializer {
        

        /// <summary>
        /// Returns the byte count for this object plus, through recursion, every descendant, so
        /// calling it on the root sizes the whole tree.
        /// </summary>
        public static int Size (GameObject go) {

            int size = 0;

            string s = go.name;

            size += xde_types.xde_string.size (ref s);

            // Budgets 12 bytes for localPosition, 16 for localRotation and 12 for localScale,
            // which is three, four and three 4-byte floats.
            size += 12 + 16 + 12; // transform 
            // One byte each for the mesh and material presence flags that Serialize writes.
            size += 2; // haveMesh, hasMaterial

            MeshFilter mfilter = go.GetComponent<MeshFilter> ();

            if (mfilter != null && mfilter.mesh != null) {

                size += MeshSerializer.Size (mfilter.mesh);
            }

            MeshRenderer mrenderer = go.GetComponent<MeshRenderer> ();

            if (mrenderer != null && mrenderer.sharedMaterial != null) {

                size += MaterialSerializer.Size (mrenderer.sharedMaterial);
            }

            // Four bytes for the child count int that is written before the children.
            size += 4; 

            for (int i = 0; i < go.transform.childCount; i++) {
                size += Size (go.transform.GetChild (i).gameObject);
            }

            return size;
        }

        /// <summary>
        /// Writes the object at offset and returns the bytes written; dest must already be large
        /// enough, because plain array indexing throws IndexOutOfRangeException past its end.
        /// </summary>
        public static int Serialize (byte[] dest, GameObject go, int offset) {

            int offset0 = offset;

            offset += xde_types.xde_string.serialize (dest, go.name, offset);
            offset += xde_types.xde_vector3f.serialize (dest, go.transform.localPosition, offset);
            offset += xde_types.xde_quaternionf.serialize (dest, go.transform.localRotation, offset);
            offset += xde_types.xde_vector3f.serialize (dest, go.transform.localScale, offset);

            MeshFilter mfilter = go.GetComponent<MeshFilter> ();

            // Presence flag: 1 means a mesh record follows, 0 means Deserialize goes straight on
            // to the material flag.
            dest [offset] = (byte)((mfilter == null) ? 0 : 1);
            offset++;

            if (mfilter != null) {
                offset += MeshSerializer.Serialize (dest, mfilter.mesh, offset);
            }

            MeshRenderer mrenderer = go.GetComponent<MeshRenderer> ();

            // The material flag is 1 only when a renderer exists and has a shared material, so a
            // renderer without one is written as absent.
            dest [offset] = (byte)((mrenderer == null || mrenderer.sharedMaterial == null) ? 0 : 1);
            offset++;

            if (mrenderer != null && mrenderer.sharedMaterial != null) {
                offset += MaterialSerializer.Serialize (dest, mrenderer.sharedMaterial, offset);
            }

            int childcount = go.transform.childCount;

            // The child count is written before the children so Deserialize knows how many
            // recursive records to read.
            offset += xde_types.xde_int.serialize (dest, childcount, offset);

            for (int i = 0; i < childcount; i++) {

                GameObject childgo = go.transform.GetChild (i).gameObject;
                // Children are written depth first in transform order; each call returns the
                // length of its subtree so offset lands just past it.
                offset += Serialize (dest, childgo, offset);
            }

            return offset - offset0;
        }

        /// <summary>
        /// Reads one object record from src at offset into an existing GameObject, adding
        /// components and child objects as needed, and returns the bytes consumed.
        /// </summary>
        public static int Deserialize (byte[] src, GameObject go, int offset) {

            int offset0 = offset;

            string s = "";

            offset += xde_types.xde_string.deserialize (src, ref s, offset);

            go.name = s;

            Transform transf = go.transform;

            Vector3 t = Vector3.zero;
            Vector3 sc = Vector3.zero;
            Quaternion q = Quaternion.identity;

            // Read order must match Serialize: position, then rotation, then scale.
            offset += xde_types.xde_vector3f.deserialize (src, ref t, offset);
            offset += xde_types.xde_quaternionf.deserialize (src, ref q, offset);
            offset += xde_types.xde_vector3f.deserialize (src, ref sc, offset);

            transf.localPosition = t;
            transf.localRotation = q;
            transf.localScale = sc;

            byte hasMesh = src [offset];
            offset++;

            // Any nonzero flag counts as present; an existing MeshFilter is reused, but it always
            // receives a newly created Mesh.
            if (hasMesh > 0) {

                MeshFilter mfilter = null;
                mfilter = go.GetComponent<MeshFilter> ();

                if (mfilter == null) {
                    mfilter = go.AddComponent<MeshFilter> ();
                }

                Mesh m = new Mesh ();
                offset += MeshSerializer.Deserialize (src, m, offset);

                mfilter.mesh = m;
            }

            byte hasMaterial = src [offset];
            offset++;

            if (hasMaterial > 0) {

                MeshRenderer mrenderer = null;
                mrenderer = go.GetComponent<MeshRenderer> ();

                if (mrenderer == null) {
                    mrenderer = go.AddComponent<MeshRenderer> ();
                }

                // MaterialSerializer.Deserialize reports its length through size even when it
                // returns null, so offset still advances past the material record.
                int size = 0;
                Material mat = MaterialSerializer.Deserialize (src, ref size, offset);

                offset += size;

                // If the shader could not be found, the renderer keeps whatever material it
                // already had.
                if (mat != null) {
                    mrenderer.sharedMaterial = mat;
                }
            }

            int childcount = 0;

            offset += xde_types.xde_int.deserialize (src, ref childcount, offset);

            for (int i = 0; i < childcount; i++) {

                GameObject childgo = new GameObject ();

                // Parenting before Deserialize does not affect the final pose, because the
                // recursive call then overwrites the local position, rotation and scale.
                childgo.transform.parent = go.transform;

                offset += Deserialize (src, childgo, offset);
            }

            return offset - offset0;
        }
    }

    /// <summary>
    /// For internal use, outdated code
    /// </summary>
    public class MeshSerializer {
        
        /// <summary>
        /// Counts the name plus, for each array, a 4-byte length prefix and then 12 bytes per
        /// Vector3, 8 per Vector2, and 4 per Color32 or index; a quad with 4 vertices, 4 normals, 4
        /// uvs, no colors, uv2 or uv3, and 6 indices gives 52+52+4+36+4+4+28 = 180 bytes plus the
        /// name.
        /// </summary>
        public static int Size (Mesh m) {

            int size = 0, temp;

            string s = m.name;

            size += xde_types.xde_string.size (ref s);

            temp = m.vertices.Length;

            size += sizeof(int) + 12 * temp;
            size += sizeof(int) + 12 * m.normals.Length;
            size += sizeof(int) + 4 * m.colors32.Length;
            size += sizeof(int) + 8 * m.uv.Length;
            size += sizeof(int) + 8 * m.uv2.Length;
            size += sizeof(int) + 8 * m.uv3.Length;
            size += sizeof (int) + 4 * m.triangles.Length;

            return size;
        }

        /// <summary>
        /// Writes a Color32 as four bytes in a, r, g, b order and returns 4; the matching
        /// Deserialize reads them back in the same order.
        /// </summary>
        public static int Serialize (byte[] dest, Color32 c, int offset) {

            dest [offset] = c.a;
            dest [offset + 1] = c.r;
            dest [offset + 2] = c.g;
            dest [offset + 3] = c.b;

            return 4;
        }

        public static int Deserialize (byte[] dest, ref Color32 c, int offset) {

            c.a = dest [offset];
            c.r = dest [offset + 1];
            c.g = dest [offset + 2];
            c.b = dest [offset + 3];

            return 4;
        }

        /// <summary>
        /// Writes the name, then vertices, normals, colors32, uv, uv2, uv3 and triangles, each as a
        /// count followed by its elements; Deserialize must read them in this order.
        /// </summary>
        public static int Serialize (byte[] dest, Mesh m, int offset) {

            int offset0 = offset;
            string name = m.name;

            offset += xde_types.xde_string.serialize (dest, m.name, offset);

            Vector3[] v = m.vertices;

            offset += xde_types.xde_int.serialize (dest, v.Length, offset);

            for (int i = 0; i < v.Length; i++) {
                offset += xde_types.xde_vector3f.serialize (dest, v [i], offset);
            }

            Vector3[] n = m.normals;

            offset += xde_types.xde_int.serialize (dest, n.Length, offset);

            for (int i = 0; i < n.Length; i++) {
                offset += xde_types.xde_vector3f.serialize (dest, n [i], offset);

            }

            Color32[] col = m.colors32;
            offset += xde_types.xde_int.serialize (dest, col.Length, offset);

            for (int i = 0; i < col.Length; i++) {
                offset += Serialize (dest, col [i], offset);
            }

            Vector2[] u = m.uv;

            offset += xde_types.xde_int.serialize (dest, u.Length, offset);

            for (int i = 0; i < u.Length; i++) {
                offset += xde_types.xde_vector2f.serialize (dest, u [i], offset);
            }

            Vector2[] u2 = m.uv2;

            offset += xde_types.xde_int.serialize (dest, u2.Length, offset);

            for (int i = 0; i < u2.Length; i++) {
                offset += xde_types.xde_vector2f.serialize (dest, u2 [i], offset);
            }

            Vector2[] u3 = m.uv3;

            offset += xde_types.xde_int.serialize (dest, u3.Length, offset);

            for (int i = 0; i < u3.Length; i++) {
                offset += xde_types.xde_vector2f.serialize (dest, u3 [i], offset);
            }

            int[] t = m.triangles;

            offset += xde_types.xde_int.serialize (dest, t.Length, offset);

            for (int i = 0; i < t.Length; i++) {
                offset += xde_types.xde_int.serialize (dest, t [i], offset);
            }

            return offset - offset0;
        }

        /// <summary>
        /// Reads every array first and assigns them to the mesh only at the end.
        /// </summary>
        public static int Deserialize (byte[] src, Mesh m, int offset) {

            int offset0 = offset;

            string s = "";

            offset += xde_types.xde_string.deserialize (src, ref s, offset);

            m.name = s;

            // size is reused for each array's count; each read overwrites it before the matching
            // array is allocated.
            int size = 0;

            offset += xde_types.xde_int.deserialize (src, ref size, offset);

            Vector3[] v = new Vector3[size];

            for (int i = 0; i < size; i++) {
                offset += xde_types.xde_vector3f.deserialize (src, ref v [i], offset);
            }

            offset += xde_types.xde_int.deserialize (src, ref size, offset);

            Vector3[] n = new Vector3[size];

            for (int i = 0; i < size; i++) {
                offset += xde_types.xde_vector3f.deserialize (src, ref n [i], offset);
            }

            offset += xde_types.xde_int.deserialize (src, ref size, offset);

            Color32[] col = new Color32[size];

            for (int i = 0; i < size; i++) {
                offset += Deserialize (src, ref col [i], offset);
            }

            offset += xde_types.xde_int.deserialize (src, ref size, offset);

            Vector2[] u = new Vector2[size];

            for (int i = 0; i < size; i++) {
                offset += xde_types.xde_vector2f.deserialize (src, ref u [i], offset);
            }

            offset += xde_types.xde_int.deserialize (src, ref size, offset);

            Vector2[] u2 = new Vector2[size];

            for (int i = 0; i < size; i++) {
                offset += xde_types.xde_vector2f.deserialize (src, ref u2 [i], offset);
            }

            offset += xde_types.xde_int.deserialize (src, ref size, offset);

            Vector2[] u3 = new Vector2[size];

            for (int i = 0; i < size; i++) {
                offset += xde_types.xde_vector2f.deserialize (src, ref u3 [i], offset);
            }

            offset += xde_types.xde_int.deserialize (src, ref size, offset);

            int[] t = new int[size];

            for (int i = 0; i < size; i++) {
                offset += xde_types.xde_int.deserialize (src, ref t [i], offset);
            }

            // Vertices are set before triangles because Unity checks triangle indices against the
            // current vertex count when triangles are assigned.
            m.vertices = v;
            m.normals = n;
            m.colors32 = col;
            m.uv = u;
            m.uv2 = u2;
            m.uv3 = u3;
            m.triangles = t;

            return offset - offset0;
        }
    }

    /// <summary>
    /// For internal use, outdated code
    /// </summary>
    public class MaterialSerializer {

        /// <summary>
        /// Counts both name strings plus 16 bytes for the four color floats.
        /// </summary>
        public static int Size (Material mat) {

            int size = 0, temp;

            string s = mat.name;

            size += xde_types.xde_string.size (ref s);

            s = mat.shader.name;
            size += xde_types.xde_string.size (ref s);

            temp = sizeof(float);

            size += 4 * temp;

            return size;
        }

        /// <summary>
        /// Writes the material name, then its shader name, then the main color as four floats in a,
        /// r, g, b order, and returns the bytes written.
        /// </summary>
        public static int Serialize (byte[] dest, Material mat, int offset) {

            int offset0 = offset;

            string name = mat.name;

            offset += xde_types.xde_string.serialize (dest, name, offset);

            Shader sh = mat.shader;
            name = sh.name;

            offset += xde_types.xde_string.serialize (dest, name, offset);

            Color col = mat.color;

            offset += xde_types.xde_float.serialize (dest, col.a, offset);
            offset += xde_types.xde_float.serialize (dest, col.r, offset);
            offset += xde_types.xde_float.serialize (dest, col.g, offset);
            offset += xde_types.xde_float.serialize (dest, col.b, offset);

            return offset - offset0;
        }

        /// <summary>
        /// Unlike the other Deserialize methods, this one returns the new Material and reports the
        /// bytes consumed through dsize; it returns null when no shader with the stored name is
        /// found.
        /// </summary>
        public static Material Deserialize (byte[] src, ref int dsize, int offset) {

            int offset0 = offset;
            string name1 = "", name2 = "";
            Color col = Color.white;

            offset += xde_types.xde_string.deserialize (src, ref name1, offset);
            offset += xde_types.xde_string.deserialize (src, ref name2, offset);

            offset += xde_types.xde_float.deserialize (src, ref col.a, offset);
            offset += xde_types.xde_float.deserialize (src, ref col.r, offset);
            offset += xde_types.xde_float.deserialize (src, ref col.g, offset);
            offset += xde_types.xde_float.deserialize (src, ref col.b, offset);

            // dsize is set before the shader lookup so callers can skip the record whether or not
            // a material gets built.
            dsize = offset - offset0;

            // Shader.Find only locates shaders available in the running build, so a shader name
            // from the sender may not resolve here.
            Shader sh = Shader.Find (name2);

            if (sh != null) {

                Material m = new Material (sh);

                m.color = col;
                m.name = name1;

                return m;
            }

            return null;
        }
    }
}
