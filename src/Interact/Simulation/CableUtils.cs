/*
 * Reports whether a mesh is drawn purely as line segments: it returns true only when every submesh
 * uses MeshTopology.Lines, and also returns true for a mesh with no submeshes.
 */
using UnityEngine;
using Interact.XdeExtension;

namespace Interact.Simulation
{
    public static class CableUtils
    {
        public static bool IsLinesTopology(Mesh p_mesh)
        {
            var isLineTopology = true;

            for (var index = 0; index < p_mesh.subMeshCount; index++)
            {
                if (p_mesh.GetTopology(index) != MeshTopology.Lines)
                {
                    isLineTopology = false;
                    break;
                }
            }
            return isLineTopology;
        }
    }
}
