/*
 * Encodes an OptimizedCombinedMesh component as nested arrays of ints, strings, vectors and
 * colours, and decodes that record back onto a component. Size and Serialize share one writer that
 * either counts bytes or writes them, and Deserialize reads the same fields in the same order. A
 * version other than 0 stops reading right after the version. Otherwise reading rebuilds the
 * submesh list and node tree; if the object has a mesh, it also resets the mesh's submeshes to the
 * stored material ranges and gives the renderer new Standard-shader materials in the stored
 * colours, and only then fills the component.
 */
using System.Collections.Generic;
using UnityEngine;

using almedor.serialization.msgpack;
using xde_types;

using RalmeTor.Studio.SerializerV8;
using xde.unity.combinedmesh;

namespace XRTwin
{
    /// <summary>
    /// The combined mesh's record: version, root id, its submesh ranges, its node tree, then the
    /// index range and colour of each material of the mesh. The mesh itself is in the object's
    /// record (GameObjectSerializer, one index buffer), so reading puts back its per-material
    /// submeshes and materials.
    /// </summary>
    public class OptimizedCombinedMeshSerializer : ComponentSerializer<OptimizedCombinedMesh>
    {
        /// <summary>
        /// Written as the record's second field; Deserialize accepts only 0.
        /// </summary>
        private static int s_version = 0;

        public override int Size(OptimizedCombinedMesh p_value)
        {
            // With a null destination, Write only counts, so this size always equals the number of
            // bytes Serialize writes.
            return Write(null, p_value, 0);
        }

        public override int Serialize(byte[] p_dest, OptimizedCombinedMesh p_value, int p_offset)
        {
            return Write(p_dest, p_value, p_offset);
        }

        /// <summary>
        /// Writes the record, or only counts its bytes when p_dest is null, so Size and Serialize
        /// cannot disagree.
        /// </summary>
        private static int Write(byte[] p_dest, OptimizedCombinedMesh p_value, int p_offset)
        {
            // The start offset is kept so that the method returns the bytes used rather than the
            // end position.
            int offset = p_offset;
            // Null lists are written as empty arrays, so Deserialize always finds a header at this
            // point.
            List<CombinedMesh.SubMesh> subMeshes = p_value.SubMeshes ?? new List<CombinedMesh.SubMesh>();
            List<CombinedMesh.Node> nodes = p_value.Nodes ?? new List<CombinedMesh.Node>();
            MeshFilter filter = p_value.GetComponent<MeshFilter>();
            Mesh mesh = filter != null ? filter.sharedMesh : null;
            MeshRenderer renderer = p_value.GetComponent<MeshRenderer>();
            Material[] materials = renderer != null ? renderer.sharedMaterials : new Material[0];
            // Materials are paired with submeshes by index; with 3 submeshes and 2 materials only
            // 2 entries are written, and none at all when there is no mesh.
            int materialCount = mesh != null ? Mathf.Min(mesh.subMeshCount, materials.Length) : 0;

            // The top-level array holds 5 items: version, root id, submeshes, nodes and materials.
            Header(p_dest, 5, ref p_offset);
            Int(p_dest, s_version, ref p_offset);
            Int(p_dest, p_value.RootId, ref p_offset);
            Header(p_dest, subMeshes.Count, ref p_offset);
            foreach (CombinedMesh.SubMesh sub in subMeshes)
            {
                // Each submesh is a 5-int array in the same order Deserialize reads it back.
                Header(p_dest, 5, ref p_offset);
                Int(p_dest, sub.id, ref p_offset);
                Int(p_dest, sub.vertexStart, ref p_offset);
                Int(p_dest, sub.indexStart, ref p_offset);
                Int(p_dest, sub.vertexCount, ref p_offset);
                Int(p_dest, sub.indexCount, ref p_offset);
            }
            Header(p_dest, nodes.Count, ref p_offset);
            foreach (CombinedMesh.Node node in nodes)
            {
                // Each node is a 9-item array: id, parent id, child ids, name, submesh ids,
                // translation, rotation, scale and uid.
                Header(p_dest, 9, ref p_offset);
                Int(p_dest, node.id, ref p_offset);
                Int(p_dest, node.parentId, ref p_offset);
                Ints(p_dest, node.childrenIds, ref p_offset);
                // A null name is written as an empty string.
                string name = node.name ?? "";
                p_offset += p_dest == null ? xde_string.size(ref name) : xde_string.serialize(p_dest, name, p_offset);
                Ints(p_dest, node.subMeshIds, ref p_offset);
                Vector3 translation = node.transform.translation, scale = node.transform.scale;
                Quaternion rotation = node.transform.rotation;
                p_offset += p_dest == null ? xde_vector3f.size(ref translation) : xde_vector3f.serialize(p_dest, translation, p_offset);
                p_offset += p_dest == null ? xde_quaternionf.size(ref rotation) : xde_quaternionf.serialize(p_dest, rotation, p_offset);
                p_offset += p_dest == null ? xde_vector3f.size(ref scale) : xde_vector3f.serialize(p_dest, scale, p_offset);
                Int(p_dest, node.uid, ref p_offset);
            }
            Header(p_dest, materialCount, ref p_offset);
            for (int i = 0; i < materialCount; ++i)
            {
                // A missing material is stored as white, the same colour Deserialize starts from.
                Color color = materials[i] != null ? materials[i].color : Color.white;
                // The index range is taken from the mesh's own submesh i, not from the SubMesh
                // list written above.
                Int(p_dest, mesh.GetSubMesh(i).indexStart, ref p_offset);
                Int(p_dest, (int)mesh.GetIndexCount(i), ref p_offset);
                p_offset += p_dest == null ? ColorSerializer.Size(color) : ColorSerializer.Serialize(p_dest, color, p_offset);
            }
            return p_offset - offset;
        }

        private static void Header(byte[] p_dest, int p_count, ref int p_offset)
        {
            // Like every helper here, this advances p_offset by the bytes written, or by the bytes
            // that would be written when p_dest is null.
            p_offset += p_dest == null ? xsm_headers.headerSize3(p_count) : xsm_headers.serializeArrayHeader(p_dest, p_count, p_offset);
        }

        private static void Int(byte[] p_dest, int p_value, ref int p_offset)
        {
            p_offset += p_dest == null ? xde_int.size(ref p_value) : xde_int.serialize(p_dest, p_value, p_offset);
        }

        private static void Ints(byte[] p_dest, List<int> p_values, ref int p_offset)
        {
            // A null list is written as an empty array.
            p_values = p_values ?? new List<int>();
            Header(p_dest, p_values.Count, ref p_offset);
            foreach (int value in p_values)
            {
                Int(p_dest, value, ref p_offset);
            }
        }

        public override int Deserialize(byte[] p_src, OptimizedCombinedMesh p_value, int p_offset)
        {
            int offset = p_offset;
            int count = 0;
            int version = 0;
            // The outer header's count is read past; the fields follow in the fixed order that
            // Write produced.
            p_offset += xsm_headers.deserializeArrayHeader(p_src, p_offset, ref count);
            p_offset += xde_int.deserialize(p_src, ref version, p_offset);
            // For an unknown version, only the header and the version are consumed, and the
            // component is left unchanged.
            if (version != 0)
            {
                UnityEngine.Debug.LogError($"Cannot deserialize OptimizedCombinedMesh : version {version} not supported");
                return p_offset - offset;
            }

            int rootId = 0;
            p_offset += xde_int.deserialize(p_src, ref rootId, p_offset);

            p_offset += xsm_headers.deserializeArrayHeader(p_src, p_offset, ref count);
            // count is reused for each array header and presets each list's capacity.
            List<CombinedMesh.SubMesh> subMeshes = new List<CombinedMesh.SubMesh>(count);
            for (int i = 0; i < count; ++i)
            {
                CombinedMesh.SubMesh sub = new CombinedMesh.SubMesh();
                int fields = 0;
                // The per-submesh field count is read but not compared with 5.
                p_offset += xsm_headers.deserializeArrayHeader(p_src, p_offset, ref fields);
                p_offset += xde_int.deserialize(p_src, ref sub.id, p_offset);
                p_offset += xde_int.deserialize(p_src, ref sub.vertexStart, p_offset);
                p_offset += xde_int.deserialize(p_src, ref sub.indexStart, p_offset);
                p_offset += xde_int.deserialize(p_src, ref sub.vertexCount, p_offset);
                p_offset += xde_int.deserialize(p_src, ref sub.indexCount, p_offset);
                subMeshes.Add(sub);
            }

            p_offset += xsm_headers.deserializeArrayHeader(p_src, p_offset, ref count);
            List<CombinedMesh.Node> nodes = new List<CombinedMesh.Node>(count);
            for (int i = 0; i < count; ++i)
            {
                CombinedMesh.Node node = new CombinedMesh.Node();
                int fields = 0;
                p_offset += xsm_headers.deserializeArrayHeader(p_src, p_offset, ref fields);
                p_offset += xde_int.deserialize(p_src, ref node.id, p_offset);
                p_offset += xde_int.deserialize(p_src, ref node.parentId, p_offset);
                // Child and submesh id lists are rebuilt as new lists, and are empty when the
                // stored count is 0.
                p_offset += ReadInts(p_src, out node.childrenIds, p_offset);
                p_offset += xde_string.deserialize(p_src, ref node.name, p_offset);
                p_offset += ReadInts(p_src, out node.subMeshIds, p_offset);
                p_offset += xde_vector3f.deserialize(p_src, ref node.transform.translation, p_offset);
                p_offset += xde_quaternionf.deserialize(p_src, ref node.transform.rotation, p_offset);
                p_offset += xde_vector3f.deserialize(p_src, ref node.transform.scale, p_offset);
                p_offset += xde_int.deserialize(p_src, ref node.uid, p_offset);
                nodes.Add(node);
            }

            // This count is the number of materials; the ranges and materials arrays are sized
            // from it.
            p_offset += xsm_headers.deserializeArrayHeader(p_src, p_offset, ref count);
            MeshFilter filter = p_value.GetComponent<MeshFilter>();
            Mesh mesh = filter != null ? filter.sharedMesh : null;
            List<UnityEngine.Rendering.SubMeshDescriptor> ranges = new List<UnityEngine.Rendering.SubMeshDescriptor>(count);
            Material[] materials = new Material[count];
            for (int i = 0; i < count; ++i)
            {
                int indexStart = 0, indexCount = 0;
                Color color = Color.white;
                p_offset += xde_int.deserialize(p_src, ref indexStart, p_offset);
                p_offset += xde_int.deserialize(p_src, ref indexCount, p_offset);
                p_offset += ColorSerializer.Deserialize(p_src, ref color, p_offset);
                // Each stored pair becomes a SubMeshDescriptor; for example, start 0 with count 36
                // followed by start 36 with count 12 splits a 48-index buffer into two submeshes.
                ranges.Add(new UnityEngine.Rendering.SubMeshDescriptor(indexStart, indexCount));
                // Every material is new, on the Standard shader and tinted with the stored colour;
                // Write stores no other material property.
                materials[i] = new Material(Shader.Find("Standard")) { color = color };
            }

            // The object's record wrote the mesh as one index buffer in submesh order, so the
            // material ranges still point at the same indices.
            if (mesh != null && count > 0)
            {
                mesh.SetSubMeshes(ranges);
                MeshRenderer renderer = p_value.GetComponent<MeshRenderer>();
                // A renderer is added when none exists, so the materials have somewhere to go.
                if (renderer == null) renderer = p_value.gameObject.AddComponent<MeshRenderer>();
                renderer.sharedMaterials = materials;
            }
            // Fill runs even when no ranges were applied, and then the mesh it receives may be
            // null.
            p_value.Fill(nodes, subMeshes, mesh);
            p_value.RootId = rootId;
            return p_offset - offset;
        }

        /// <summary>
        /// Reads an array header and then that many ints, and returns the bytes consumed, as the
        /// xde deserializers do, so callers can add it to p_offset.
        /// </summary>
        private static int ReadInts(byte[] p_src, out List<int> p_values, int p_offset)
        {
            int offset = p_offset;
            int count = 0;
            p_offset += xsm_headers.deserializeArrayHeader(p_src, p_offset, ref count);
            p_values = new List<int>(count);
            for (int i = 0; i < count; ++i)
            {
                int value = 0;
                p_offset += xde_int.deserialize(p_src, ref value, p_offset);
                p_values.Add(value);
            }
            return p_offset - offset;
        }
    }
}
