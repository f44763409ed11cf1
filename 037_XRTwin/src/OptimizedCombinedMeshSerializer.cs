using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.Rendering;

using xde_types;
using xde.unity.combinedmesh;

using RalmeTor.Studio.SerializerV8;

namespace XRTwin
{
    /// <summary>
    /// Writes a combined mesh's node tree and submesh ranges, then the colour of each of its
    /// materials. The mesh itself is written with the object (GameObjectSerializer) and read before
    /// this record; its indices keep the submeshes' order, so the ranges apply to it again.
    /// </summary>
    public class OptimizedCombinedMeshSerializer : ComponentSerializer<OptimizedCombinedMesh>
    {
        private static int s_version = 0;

        private static IEnumerable<int> Ints(OptimizedCombinedMesh p_value)
        {
            foreach (var node in p_value.Nodes)
            {
                yield return node.id; yield return node.parentId; yield return node.uid;
                yield return node.childrenIds.Count;
                foreach (int id in node.childrenIds) yield return id;
                yield return node.subMeshIds.Count;
                foreach (int id in node.subMeshIds) yield return id;
            }
        }

        private static Color[] Colors(OptimizedCombinedMesh p_value)
        {
            MeshRenderer renderer = p_value.GetComponent<MeshRenderer>();
            return renderer == null ? new Color[0] : renderer.sharedMaterials.Select(m => m != null ? m.color : Color.white).ToArray();
        }

        public override int Size(OptimizedCombinedMesh p_value)
        {
            int count = p_value.Nodes.Count;
            int length = xde_int.size(ref s_version) + xde_int.size(ref count);
            foreach (int i in Ints(p_value)) { int v = i; length += xde_int.size(ref v); }
            foreach (var node in p_value.Nodes)
            {
                string name = node.name ?? "";
                Vector3 t = node.transform.translation, s = node.transform.scale;
                Quaternion q = node.transform.rotation;
                length += xde_string.size(ref name) + xde_vector3f.size(ref t) + xde_quaternionf.size(ref q) + xde_vector3f.size(ref s);
            }
            var subMeshes = p_value.SubMeshes;
            count = subMeshes.Count;
            length += xde_int.size(ref count);
            foreach (var sub in subMeshes)
            {
                int a = sub.id, b = sub.vertexStart, c = sub.indexStart, d = sub.vertexCount, e = sub.indexCount;
                length += xde_int.size(ref a) + xde_int.size(ref b) + xde_int.size(ref c) + xde_int.size(ref d) + xde_int.size(ref e);
            }
            Color[] colors = Colors(p_value);
            count = colors.Length;
            length += xde_int.size(ref count);
            foreach (Color color in colors) length += ColorSerializer.Size(color);
            return length;
        }

        public override int Serialize(byte[] p_dest, OptimizedCombinedMesh p_value, int p_offset)
        {
            int offset = p_offset;
            p_offset += xde_int.serialize(p_dest, s_version, p_offset); // Version
            p_offset += xde_int.serialize(p_dest, p_value.Nodes.Count, p_offset); // Nodes
            foreach (var node in p_value.Nodes)
            {
                p_offset += xde_string.serialize(p_dest, node.name ?? "", p_offset);
                p_offset += xde_vector3f.serialize(p_dest, node.transform.translation, p_offset);
                p_offset += xde_quaternionf.serialize(p_dest, node.transform.rotation, p_offset);
                p_offset += xde_vector3f.serialize(p_dest, node.transform.scale, p_offset);
            }
            foreach (int i in Ints(p_value)) p_offset += xde_int.serialize(p_dest, i, p_offset); // Ids
            p_offset += xde_int.serialize(p_dest, p_value.SubMeshes.Count, p_offset); // Submeshes
            foreach (var sub in p_value.SubMeshes)
            {
                p_offset += xde_int.serialize(p_dest, sub.id, p_offset);
                p_offset += xde_int.serialize(p_dest, sub.vertexStart, p_offset);
                p_offset += xde_int.serialize(p_dest, sub.indexStart, p_offset);
                p_offset += xde_int.serialize(p_dest, sub.vertexCount, p_offset);
                p_offset += xde_int.serialize(p_dest, sub.indexCount, p_offset);
            }
            Color[] colors = Colors(p_value);
            p_offset += xde_int.serialize(p_dest, colors.Length, p_offset); // Materials
            foreach (Color color in colors) p_offset += ColorSerializer.Serialize(p_dest, color, p_offset);
            return p_offset - offset;
        }

        public override int Deserialize(byte[] p_src, OptimizedCombinedMesh p_value, int p_offset)
        {
            int offset = p_offset;
            int version = 0, count = 0;
            p_offset += xde_int.deserialize(p_src, ref version, p_offset); // Version
            if (0 != version)
            {
                Debug.LogError($"Cannot deserialize OptimizedCombinedMesh : version {version} not supported");
                return p_offset - offset;
            }
            int Int() { int v = 0; p_offset += xde_int.deserialize(p_src, ref v, p_offset); return v; }
            List<int> Ids() { int n = Int(); var ids = new List<int>(n); for (int i = 0; i < n; i++) ids.Add(Int()); return ids; }

            count = Int();
            var nodes = new List<CombinedMesh.Node>(count);
            for (int i = 0; i < count; i++)
            {
                string name = "";
                Vector3 t = Vector3.zero, s = Vector3.one;
                Quaternion q = Quaternion.identity;
                p_offset += xde_string.deserialize(p_src, ref name, p_offset);
                p_offset += xde_vector3f.deserialize(p_src, ref t, p_offset);
                p_offset += xde_quaternionf.deserialize(p_src, ref q, p_offset);
                p_offset += xde_vector3f.deserialize(p_src, ref s, p_offset);
                nodes.Add(new CombinedMesh.Node { name = name, transform = new CombinedMesh.Node.Transform { translation = t, rotation = q, scale = s } });
            }
            foreach (var node in nodes)
            {
                node.id = Int(); node.parentId = Int(); node.uid = Int();
                node.childrenIds = Ids();
                node.subMeshIds = Ids();
            }
            count = Int();
            var subMeshes = new List<CombinedMesh.SubMesh>(count);
            for (int i = 0; i < count; i++)
            {
                subMeshes.Add(new CombinedMesh.SubMesh { id = Int(), vertexStart = Int(), indexStart = Int(), vertexCount = Int(), indexCount = Int() });
            }
            count = Int();
            var materials = new Material[count];
            for (int i = 0; i < count; i++)
            {
                Color color = Color.white;
                p_offset += ColorSerializer.Deserialize(p_src, ref color, p_offset);
                materials[i] = new Material(Shader.Find("Standard")) { color = color };
            }

            MeshFilter filter = p_value.GetComponent<MeshFilter>();
            Mesh mesh = filter != null ? filter.sharedMesh : null;
            if (mesh != null)
            {
                mesh.SetSubMeshes(subMeshes.Select(sub => (SubMeshDescriptor)sub).ToList());
            }
            MeshRenderer renderer = p_value.GetComponent<MeshRenderer>();
            if (renderer != null && count > 0)
            {
                renderer.sharedMaterials = materials;
            }
            p_value.Fill(nodes, subMeshes, mesh);
            return p_offset - offset;
        }
    }
}
