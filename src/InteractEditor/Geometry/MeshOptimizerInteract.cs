using System;
using UnityEngine;
using System.Linq;

namespace InteractEditor.Geometry
{
    /// <summary>
    /// Static class to fix 3D meshes geometry.
    /// </summary>
    static class MeshOptimizerInteract
    {
        private static void RemoveRedundantVerticesInternal(Mesh p_mesh, bool p_checkNormals = true, bool p_checkUV = false, bool p_verbose = false)
        {
            // The mesh needs to have a UV attribute. If not, turn p_checkUV to false
            p_checkUV &= p_mesh.HasVertexAttribute(UnityEngine.Rendering.VertexAttribute.TexCoord0);

            // Getting the streams from the mesh
            var v_streams = MeshOptimizerWrapper.GetStreamsFromMesh(p_mesh, p_checkNormals, p_checkUV);
            var v_originalIndices = p_mesh.triangles;

            // Generating a remap table so as to not have any duplicate vertex
            uint[] v_remap;
            // Returns the count of unique vertices; v_remap maps each original index slot to its
            // new vertex.
            var v_vertexCount = MeshOptimizerWrapper.GenerateVertexRemapMulti(out v_remap, v_originalIndices.Length, v_streams);

            if (p_verbose)
                Debug.Log($"{p_mesh.name} will have {v_vertexCount} vertices instead of {p_mesh.vertexCount}.");

            // Indices are rewritten before vertex buffers so the new triangles point into the
            // compacted range 0..v_vertexCount-1.
            p_mesh.triangles = MeshOptimizerWrapper.RemapIndexBuffer(v_originalIndices.Length, v_remap);

            if (v_streams.Length != 0)
            {
                p_mesh.vertices = MeshOptimizerWrapper.RemapVector3Buffer(v_streams[0], v_originalIndices.Length, v_vertexCount, v_remap);

                // For some reason, every mesh that is imported has normals. It will remain until removed from the original file.
                // Since the vertices have been smoothed, the normals and UV coordinates look weird. We use p_checkNormals and p_checkUV to recalculate both if we want to
                if (p_checkNormals)
                    p_mesh.normals = MeshOptimizerWrapper.RemapVector3Buffer(v_streams[1], v_originalIndices.Length, v_vertexCount, v_remap);

                if (p_checkUV)
                    p_mesh.uv = MeshOptimizerWrapper.RemapVector2Buffer(v_streams.Last(), v_originalIndices.Length, v_vertexCount, v_remap);

                // When normals took no part in merging, the old per-vertex normals no longer match
                // and are rebuilt from the new triangles.
                if (!p_checkNormals)
                    p_mesh.RecalculateNormals();
            }

            p_mesh.RecalculateBounds();
        }

        public static Mesh RemoveRedundantVertices(Mesh p_mesh, bool p_checkNormals = true, bool p_checkUV = false, bool p_verbose = false)
        {
            // UInt32 must be set before assigning vertices and triangles, otherwise meshes over
            // 65,535 vertices fail to load.
            Mesh v_mesh = new Mesh()
            {
                // Support for meshes with more than 65.535 vertices
                indexFormat = UnityEngine.Rendering.IndexFormat.UInt32
            };
            v_mesh.name = p_mesh.name;
            v_mesh.vertices = p_mesh.vertices;
            v_mesh.triangles = p_mesh.triangles;
            // Copies go into a new mesh so the caller's mesh stays unchanged.
            v_mesh.normals = p_mesh.normals;
            v_mesh.uv = p_mesh.uv;

            RemoveRedundantVerticesInternal(v_mesh, p_checkNormals, p_checkUV, p_verbose);

            return v_mesh;
        }

        private static void ReduceTrianglesCountInternal(Mesh p_mesh, bool p_verbose = false)
        {
            var v_originalIndices = Array.ConvertAll(p_mesh.triangles, p_i => (uint)p_i);
            var v_originalVertices = p_mesh.vertices.SelectMany(p_v=>new[] { p_v.x, p_v.y, p_v.z }).ToArray();

            // Simplifies the mesh so as to reduce the number of vertices and triangles
            var v_newTriangleIndexCount = MeshOptimizerWrapper.Simplify(out var v_newTriangleIndices, v_originalIndices, v_originalVertices, 0.01f, 0.2f, 0u);
            // Trimming drops the unused tail so only real triangles are kept; the count stays a
            // multiple of three.
            Array.Resize(ref v_newTriangleIndices, v_newTriangleIndexCount);

            // Reorders and drops unreferenced vertices; indices are rewritten to match, e.g. 100
            // vertices with 40 still used gives 40.
            var v_newVertexCount = MeshOptimizerWrapper.OptimizeVertexFetch(out var v_newVertices, v_newTriangleIndices, v_originalVertices);
            var v_newVectorPositions = new Vector3[v_newVertexCount];
            for (var v_i = 0; v_i < v_newVertexCount; v_i++)
            {
                // Positions are packed as x,y,z triples, so vertex 2 reads floats 6, 7 and 8.
                v_newVectorPositions[v_i] = new Vector3(v_newVertices[v_i * 3], v_newVertices[v_i * 3 + 1], v_newVertices[v_i * 3 + 2]);
            }

            // Triangles are set before vertices so no index ever points past a shorter vertex
            // array.
            p_mesh.triangles = Array.ConvertAll(v_newTriangleIndices, p_i => (int)p_i);
            p_mesh.vertices = v_newVectorPositions;

            // Old normals and UVs no longer line up with the new vertices; only normals are
            // rebuilt here.
            p_mesh.RecalculateNormals();
            p_mesh.RecalculateBounds();

            if (p_verbose)
                Debug.Log($"{p_mesh.name} will have {v_newTriangleIndexCount / 3} triangles instead of {v_originalIndices.Length / 3}.");
        }

        public static Mesh ReduceTrianglesCount(Mesh p_mesh, bool p_verbose = false)
        {
            Mesh v_mesh = new Mesh()
            {
                // Support for meshes with more than 65.535 vertices
                indexFormat = UnityEngine.Rendering.IndexFormat.UInt32
            };
            v_mesh.name = p_mesh.name;
            v_mesh.vertices = p_mesh.vertices;
            v_mesh.triangles = p_mesh.triangles;
            v_mesh.normals = p_mesh.normals;
            v_mesh.uv = p_mesh.uv;

            ReduceTrianglesCountInternal(v_mesh, p_verbose);

            return v_mesh;
        }
    }
}
