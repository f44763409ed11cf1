/*
 * Bakes a matrix into a mesh by transforming every vertex as a point, with translation applied and
 * no projective divide. Normals and tangents are rebuilt for triangle or quad meshes, and bounds
 * are always recomputed.
 */
using UnityEngine;

namespace GARTATRO.Tools
{
    public class ApplyTransform
    {
        public static void ChangeMeshReferential(Mesh p_mesh, Matrix4x4 p_transformation)
        {
            Vector3[] l_vertices = p_mesh.vertices;
            for (int i = 0; i < l_vertices.Length; i++)
                l_vertices[i] = p_transformation.MultiplyPoint3x4(l_vertices[i]);
            p_mesh.vertices = l_vertices;

            // Only submesh 0's topology is checked. Line or point meshes keep their existing
            // normals and tangents.
            if (p_mesh.GetTopology(0) == MeshTopology.Triangles ||
                p_mesh.GetTopology(0) == MeshTopology.Quads)
            {
                p_mesh.RecalculateNormals();
                p_mesh.RecalculateTangents();
            }
            p_mesh.RecalculateBounds();
        }
    }
}
