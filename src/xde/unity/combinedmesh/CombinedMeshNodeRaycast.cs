using Unity.Collections;
using UnityEngine;
using UnityEngine.Rendering;

namespace xde.unity.combinedmesh
{
    /// <summary>
    /// Casts a ray on a combined mesh and tells what it hits first: the node (its index in Nodes), the
    /// position w of the hit submesh in that node's subMeshIds, and the triangle within that submesh.
    /// Init reads the mesh's vertices and indices once the mesh is set; the ray is given in world space.
    /// </summary>
    public class CombinedMeshNodeRaycast
    {
        public CombinedMesh mesh;

        private Vector3[] m_vertices = new Vector3[0];
        private int[] m_indices = new int[0];

        public void Init()
        {
            using (Mesh.MeshDataArray l_dataArray = Mesh.AcquireReadOnlyMeshData(mesh.mesh))
            {
                Mesh.MeshData l_data = l_dataArray[0];
                using (var l_vertices = new NativeArray<Vector3>(l_data.vertexCount, Allocator.TempJob))
                {
                    l_data.GetVertices(l_vertices);
                    m_vertices = l_vertices.ToArray();
                }
                if (l_data.indexFormat == IndexFormat.UInt32)
                {
                    NativeArray<uint> l_indices = l_data.GetIndexData<uint>();
                    m_indices = new int[l_indices.Length];
                    for (int i = 0; i < m_indices.Length; i++) m_indices[i] = (int)l_indices[i];
                }
                else
                {
                    NativeArray<ushort> l_indices = l_data.GetIndexData<ushort>();
                    m_indices = new int[l_indices.Length];
                    for (int i = 0; i < m_indices.Length; i++) m_indices[i] = l_indices[i];
                }
            }
        }

        /// <summary>
        /// The nearest hit of the ray on the nodes' submeshes, or on the node p_onlyNode alone when it
        /// isn't -1. False when nothing is hit.
        /// </summary>
        public bool Raycast(Vector3 p_origin, Vector3 p_direction, out uint p_nodeId, out uint p_w, out uint p_triangleId, int p_onlyNode)
        {
            p_nodeId = p_w = p_triangleId = 0;
            Matrix4x4 l_toLocal = mesh.transform.worldToLocalMatrix;
            Vector3 l_origin = l_toLocal.MultiplyPoint(p_origin);
            Vector3 l_direction = l_toLocal.MultiplyVector(p_direction);
            float l_nearest = float.PositiveInfinity;

            for (int n = 0; n < mesh.Nodes.Count; n++)
            {
                if (p_onlyNode != -1 && n != p_onlyNode) continue;
                CombinedMesh.Node l_node = mesh.Nodes[n];
                for (int w = 0; w < l_node.subMeshIds.Count; w++)
                {
                    CombinedMesh.SubMesh l_subMesh = mesh.SubMeshes[l_node.subMeshIds[w]];
                    for (int t = 0; t < l_subMesh.indexCount / 3; t++)
                    {
                        int i = l_subMesh.indexStart + 3 * t;
                        if (Intersect(l_origin, l_direction, m_vertices[m_indices[i]], m_vertices[m_indices[i + 1]], m_vertices[m_indices[i + 2]], out float l_distance)
                            && l_distance < l_nearest)
                        {
                            l_nearest = l_distance;
                            p_nodeId = (uint)n;
                            p_w = (uint)w;
                            p_triangleId = (uint)t;
                        }
                    }
                }
            }
            return !float.IsPositiveInfinity(l_nearest);
        }

        /// <summary>Ray and triangle, both faces (Möller–Trumbore): the distance along the ray.</summary>
        private static bool Intersect(Vector3 p_origin, Vector3 p_direction, Vector3 p_a, Vector3 p_b, Vector3 p_c, out float p_distance)
        {
            p_distance = 0f;
            Vector3 l_ab = p_b - p_a, l_ac = p_c - p_a;
            Vector3 l_p = Vector3.Cross(p_direction, l_ac);
            float l_det = Vector3.Dot(l_ab, l_p);
            if (Mathf.Abs(l_det) < 1e-12f) return false;
            float l_inv = 1f / l_det;
            Vector3 l_s = p_origin - p_a;
            float l_u = Vector3.Dot(l_s, l_p) * l_inv;
            if (l_u < 0f || l_u > 1f) return false;
            Vector3 l_q = Vector3.Cross(l_s, l_ab);
            float l_v = Vector3.Dot(p_direction, l_q) * l_inv;
            if (l_v < 0f || l_u + l_v > 1f) return false;
            p_distance = Vector3.Dot(l_ac, l_q) * l_inv;
            return p_distance >= 0f;
        }
    }
}
