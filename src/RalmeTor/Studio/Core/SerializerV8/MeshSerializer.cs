/*
 * Packs a Color32 into one unsigned integer, and writes a Mesh as an array of five fields. Size
 * walks the same fields and elements as Serialize, so a caller can allocate the exact buffer
 * before writing. Deserialize reads every array before assigning any of them to the mesh, then
 * recomputes its bounds. Each method returns the number of bytes it went through, and callers add
 * it to their offset to reach the next value.
 */
using UnityEngine;
using almedor.serialization.msgpack;
using xde_types;

namespace RalmeTor.Studio.SerializerV8
{
    /// <summary>
    /// A mesh as an array of its name, vertices, normals, uvs and triangles (each an array), and a
    /// vertex colour as one packed rgba integer.
    /// </summary>
    public static class MeshSerializer
    {
        public static int Size(Color32 value)
        {
            // The size is taken from the packed value itself, because that is the value Serialize
            // writes.
            uint rgba = Pack(value);
            return xde_uint32.size(ref rgba);
        }

        public static int Serialize(byte[] dest, Color32 value, int offset)
        {
            return xde_uint32.serialize(dest, Pack(value), offset);
        }

        public static int Deserialize(byte[] src, ref Color32 value, int offset)
        {
            uint rgba = 0;
            int read = xde_uint32.deserialize(src, ref rgba, offset);
            // Each shift moves one channel into the low byte, and the byte cast drops the rest;
            // for example, packed 0xFF804000 gives r 255, g 128, b 64, a 0.
            value = new Color32((byte)(rgba >> 24), (byte)(rgba >> 16), (byte)(rgba >> 8), (byte)rgba);
            return read;
        }

        static uint Pack(Color32 c)
        {
            // Casting each channel to uint before shifting keeps r << 24 out of signed int
            // arithmetic; r ends in the top byte and a in the bottom, the inverse of Deserialize.
            return ((uint)c.r << 24) | ((uint)c.g << 16) | ((uint)c.b << 8) | c.a;
        }

        public static int Size(Mesh mesh)
        {
            string name = mesh.name;
            Vector3[] vertices = mesh.vertices, normals = mesh.normals;
            Vector2[] uv = mesh.uv;
            int[] triangles = mesh.triangles;
            // The 5 matches the field count that Serialize writes: the name and four arrays. Each
            // array adds its own header for its length, and its elements are summed one by one, as
            // Serialize writes them. For example, a quad with 4 vertices, 4 normals, 4 uvs and 6
            // indices adds headers for 4, 4, 4 and 6, plus 18 element sizes.
            int size = xsm_headers.headerSize3(5) + xde_string.size(ref name);
            size += xsm_headers.headerSize3(vertices.Length);
            for (int i = 0; i < vertices.Length; i++) size += xde_vector3f.size(ref vertices[i]);
            size += xsm_headers.headerSize3(normals.Length);
            for (int i = 0; i < normals.Length; i++) size += xde_vector3f.size(ref normals[i]);
            size += xsm_headers.headerSize3(uv.Length);
            for (int i = 0; i < uv.Length; i++) size += xde_vector2f.size(ref uv[i]);
            size += xsm_headers.headerSize3(triangles.Length);
            for (int i = 0; i < triangles.Length; i++) size += xde_int.size(ref triangles[i]);
            return size;
        }

        public static int Serialize(byte[] dest, Mesh mesh, int offset)
        {
            int start = offset;
            // The field order here must match Deserialize exactly, since nothing in the bytes
            // names the fields.
            offset += xsm_headers.serializeArrayHeader(dest, 5, offset);
            offset += xde_string.serialize(dest, mesh.name, offset);
            Vector3[] vertices = mesh.vertices, normals = mesh.normals;
            Vector2[] uv = mesh.uv;
            int[] triangles = mesh.triangles;
            offset += xsm_headers.serializeArrayHeader(dest, vertices.Length, offset);
            foreach (Vector3 v in vertices) offset += xde_vector3f.serialize(dest, v, offset);
            offset += xsm_headers.serializeArrayHeader(dest, normals.Length, offset);
            foreach (Vector3 n in normals) offset += xde_vector3f.serialize(dest, n, offset);
            offset += xsm_headers.serializeArrayHeader(dest, uv.Length, offset);
            foreach (Vector2 t in uv) offset += xde_vector2f.serialize(dest, t, offset);
            offset += xsm_headers.serializeArrayHeader(dest, triangles.Length, offset);
            foreach (int i in triangles) offset += xde_int.serialize(dest, i, offset);
            return offset - start;
        }

        public static int Deserialize(byte[] src, Mesh mesh, int offset)
        {
            int start = offset;
            int count = 0;
            string name = "";
            // The outer count is read into count and then overwritten by each array header, so
            // each array is sized by its own header.
            offset += xsm_headers.deserializeArrayHeader(src, offset, ref count);
            offset += xde_string.deserialize(src, ref name, offset);
            mesh.name = name;
            offset += xsm_headers.deserializeArrayHeader(src, offset, ref count);
            Vector3[] vertices = new Vector3[count];
            for (int i = 0; i < count; i++) offset += xde_vector3f.deserialize(src, ref vertices[i], offset);
            offset += xsm_headers.deserializeArrayHeader(src, offset, ref count);
            Vector3[] normals = new Vector3[count];
            for (int i = 0; i < count; i++) offset += xde_vector3f.deserialize(src, ref normals[i], offset);
            offset += xsm_headers.deserializeArrayHeader(src, offset, ref count);
            Vector2[] uv = new Vector2[count];
            for (int i = 0; i < count; i++) offset += xde_vector2f.deserialize(src, ref uv[i], offset);
            offset += xsm_headers.deserializeArrayHeader(src, offset, ref count);
            int[] triangles = new int[count];
            for (int i = 0; i < count; i++) offset += xde_int.deserialize(src, ref triangles[i], offset);
            // Vertices are set before triangles, so the indices are checked against the new vertex
            // count rather than the mesh's old one.
            mesh.vertices = vertices;
            mesh.normals = normals;
            mesh.uv = uv;
            mesh.triangles = triangles;
            // The bounds are recomputed from the vertices just set, so culling follows the shape
            // that was read.
            mesh.RecalculateBounds();
            return offset - start;
        }
    }
}
