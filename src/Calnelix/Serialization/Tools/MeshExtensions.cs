/*
 * Converts between the SDK Mesh and MeshIndexedTriangles. Load joins several indexed meshes into
 * one SDK mesh. It shifts each part's triangle indices by the number of vertices before that part,
 * can swap Y and Z, and can then merge vertices closer than 1e-6. ToMeshIndexedTriangles flattens
 * the SDK mesh's vertices, per-vertex normals and Int3 triangles into lists.
 */
using Calnelix.SDK.Mesh;
using Calnelix.Serialization.Core;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Calnelix.Serialization.Tools
{
    public static class MeshExtensions
    {
        public static bool Load(this SDK.Mesh.Mesh newMesh, List<MeshIndexedTriangles> listOfMeshes, bool exchangeYandZ = false, bool collapse = true)
        {
            newMesh.Reset(); 
            int nbVertices = 0;
            int nbTriangles = 0;
            foreach (MeshIndexedTriangles m in listOfMeshes)
            {
                nbVertices += m.Vertices.Count;
                nbTriangles += (m.TriangleIdexes.Count) / 3;
            }

            // The first pass counts the totals so both arrays can be sized once. The second pass
            // then writes into them by position.
            Array.Resize(ref newMesh.vertices, nbVertices);
            Array.Resize(ref newMesh.triangles, nbTriangles);
            int lastIdx = 0;
            Int3 t;
            // The counters are reset and reused as write positions for the second pass.
            nbVertices = 0;
            nbTriangles = 0;
            foreach (MeshIndexedTriangles m in listOfMeshes)
            {
                foreach (Vertex v in m.Vertices)
                {
                    // With exchangeYandZ, a vertex (1,2,3) is stored as (1,3,2). Triangle index
                    // order is left unchanged.
                    if (!exchangeYandZ)
                        newMesh.vertices[nbVertices] = new Float3(v.X, v.Y, v.Z);
                    else
                        newMesh.vertices[nbVertices] = new Float3(v.X, v.Z, v.Y);

                    nbVertices++;
                }

                for (int idxTrian = 0; idxTrian < m.TriangleIdexes.Count / 3; idxTrian++)
                {
                    // Example: if the first part has 4 vertices, a triangle (0,1,2) in the second
                    // part becomes (4,5,6).
                    t = new Int3(m.TriangleIdexes[3 * idxTrian] + lastIdx, m.TriangleIdexes[3 * idxTrian + 1] + lastIdx, m.TriangleIdexes[3 * idxTrian + 2] + lastIdx);
                    newMesh.triangles[nbTriangles] = t;
                    nbTriangles++;
                }

                // The offset advances only after this part's triangles are written, so they use
                // the vertex count of the earlier parts.
                lastIdx += m.Vertices.Count;
            }

            // Load returns false only when collapse is requested and CollapseTooCloseVertices
            // reports failure.
            if (collapse && !newMesh.CollapseTooCloseVertices(1e-6))
            {
                return false;
            }

            return true;
        }

        public static MeshIndexedTriangles ToMeshIndexedTriangles(this SDK.Mesh.Mesh mesh)
        {
            MeshIndexedTriangles MIT = new MeshIndexedTriangles();
            MIT.Vertices = new List<Vertex>();

            foreach (Float3 v3 in mesh.vertices)
                MIT.Vertices.Add(new Vertex(v3.X, v3.Y, v3.Z));

            MIT.Normals = new List<Normal>();

            // The normals come from normalsAtVertices. MIT.Normals lines up with Vertices only if
            // the SDK mesh holds one normal per vertex.
            foreach (Float3 n in mesh.normalsAtVertices)
                MIT.Normals.Add(new Normal(n.X, n.Y, n.Z));

            MIT.TriangleIdexes = new List<int>();
            foreach (Int3 t in mesh.triangles)
            {
                for (int i = 0; i < 3; i++)
                {
                    // Each Int3 expands into three consecutive entries, so triangle k occupies
                    // positions 3k to 3k+2.
                    MIT.TriangleIdexes.Add(t.Idx[i]);
                }
            }

            return MIT;
        }
    }

}
