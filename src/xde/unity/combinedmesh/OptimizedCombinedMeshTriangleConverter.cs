using System.Collections.Generic;

namespace xde.unity.combinedmesh
{
    /// <summary>
    /// Maps a triangle of an optimized combined mesh back to its index in the part's own mesh, the
    /// numbering the part's shapes (triangleFaceIds) use. A hit is given as a node of a material
    /// branch, the position w of the hit submesh in that node's subMeshIds, and the triangle in
    /// that submesh. The part's drawn submeshes are counted in their own order, which the empty
    /// branch keeps as the material of each; the w-th submesh of material m in the material branch
    /// is the w-th occurrence of m there.
    /// </summary>
    public class OptimizedCombinedMeshTriangleConverter
    {
        private readonly OptimizedCombinedMesh m_mesh;
        /// <summary>First triangle in the part's mesh of each combined submesh, by submesh id.</summary>
        private readonly Dictionary<int, int> m_triangleOffsets = new Dictionary<int, int>();

        public OptimizedCombinedMeshTriangleConverter(OptimizedCombinedMesh p_mesh)
        {
            m_mesh = p_mesh;
            List<CombinedMesh.Node> l_nodes = p_mesh.Nodes;
            CombinedMesh.Node l_top = l_nodes[p_mesh.RootId];
            if (l_top.childrenIds.Count == 0) return;

            var l_emptyNodes = new Dictionary<int, CombinedMesh.Node>();
            OptimizedCombinedMesh.PreOrderTraversal(l_nodes, l_top.childrenIds[0], p_node => l_emptyNodes[p_node.uid] = p_node);

            // The combined submesh of each drawn submesh of each part, in the part's order.
            var l_partSubmeshes = new Dictionary<int, int[]>();
            for (int l_branch = 1; l_branch < l_top.childrenIds.Count; l_branch++)
            {
                int l_material = l_branch - 1;
                OptimizedCombinedMesh.PreOrderTraversal(l_nodes, l_top.childrenIds[l_branch], p_node =>
                {
                    if (p_node.subMeshIds.Count == 0 || !l_emptyNodes.TryGetValue(p_node.uid, out CombinedMesh.Node l_empty)) return;
                    if (!l_partSubmeshes.TryGetValue(p_node.uid, out int[] l_submeshes))
                    {
                        l_partSubmeshes[p_node.uid] = l_submeshes = new int[l_empty.subMeshIds.Count];
                    }
                    int l_w = 0;
                    for (int p = 0; p < l_empty.subMeshIds.Count && l_w < p_node.subMeshIds.Count; p++)
                    {
                        if (l_empty.subMeshIds[p] == l_material) l_submeshes[p] = p_node.subMeshIds[l_w++];
                    }
                });
            }

            foreach (int[] l_submeshes in l_partSubmeshes.Values)
            {
                int l_offset = 0;
                foreach (int l_submeshId in l_submeshes)
                {
                    m_triangleOffsets[l_submeshId] = l_offset;
                    l_offset += p_mesh.SubMeshes[l_submeshId].indexCount / 3;
                }
            }
        }

        public int ConvertTriangleToOriginal(int p_nodeId, int p_w, int p_triangleId)
        {
            int l_submeshId = m_mesh.Nodes[p_nodeId].subMeshIds[p_w];
            return m_triangleOffsets[l_submeshId] + p_triangleId;
        }
    }
}
