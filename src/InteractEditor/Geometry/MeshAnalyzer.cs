using System.Collections.Generic;
using System.Diagnostics;
using UnityEngine;

using Debug = UnityEngine.Debug;

namespace InteractEditor.Geometry
{
    /// <summary>
    /// Static class to analyse 3D meshes
    /// </summary>
    static class MeshAnalyzer
    {
        /// <summary>
        /// Returns the number of manifold meshes belonging to a game object
        /// </summary>
        /// <param name="p_gameObject">The game object</param>
        /// <param name="p_mergeIdenticalVertices">(Optional) whether vertices that are in the same position are merged or not</param>
        /// <returns>The number of manifold meshes</returns>
        public static int GetNbMeshesManifold(GameObject p_gameObject, bool p_mergeIdenticalVertices = true, bool p_verbose = false)
        {
            var v_chrono = new Stopwatch();
            v_chrono.Start();

            // Includes inactive-free children only as Unity returns them; each filter's sharedMesh
            // is read, never modified, because merging works on a copy.
            var v_meshFilters = p_gameObject.GetComponentsInChildren<MeshFilter>();
            var v_nbMeshes = 0;

            foreach (var v_meshFilter in v_meshFilters)
            {
                // A filter whose sharedMesh is null is skipped.
                if (v_meshFilter.sharedMesh == null)
                    continue;
                if (IsMeshManifold(v_meshFilter.sharedMesh, p_mergeIdenticalVertices))
                    v_nbMeshes++;
            }

            v_chrono.Stop();
            if (p_verbose)
            {
                Debug.Log($"Time passed: {v_chrono.ElapsedMilliseconds} milliseconds");
                Debug.Log($"{p_gameObject.name} has {v_nbMeshes} manifold meshes.");
            }

            return v_nbMeshes;
        }

        /// <summary>
        /// Tells whether a mesh is manifold
        /// </summary>
        /// <param name="p_mesh">The mesh</param>
        /// <param name="p_mergeIdenticalVertices">(Optional) whether vertices that are in the same position are merged or not</param>
        /// <returns>A boolean specifying whether the mesh is manifold or not</returns>
        public static bool IsMeshManifold(Mesh p_mesh, bool p_mergeIdenticalVertices = true)
        {
            // Without merging, split vertices at seams or hard edges give each side its own
            // indices, so a closed surface can read as open.
            var v_mesh = p_mergeIdenticalVertices ? MeshOptimizerInteract.RemoveRedundantVertices(p_mesh, false, false, false) : p_mesh;

            //         1
            //      /     \
            //     0───────2
            //      \     /
            //         3
            // (For each set of 3 points, make connections between {0, 1}, {1, 2} and {2, 0})

            var v_triangles = new List<int>(v_mesh.triangles);
            // Keys are undirected, so an edge walked as 0→2 in one triangle and 2→0 in the next
            // counts twice under one key.
            var v_edgeCounts = new Dictionary<EdgeKey, int>(v_triangles.Count * 3); // 3 edges for each triangle

            for (var v_i = 0; v_i < v_triangles.Count; v_i += 3)
            {
                for (var v_j = 0; v_j < 3; v_j++)
                {
                    var v_v1 = v_triangles[v_i + v_j];
                    var v_v2 = v_triangles[v_i + (v_j + 1) % 3];

                    var v_edgeKey = new EdgeKey(v_v1, v_v2);
                    if (v_edgeCounts.ContainsKey(v_edgeKey))
                        v_edgeCounts[v_edgeKey]++;
                    else
                        v_edgeCounts[v_edgeKey] = 1;
                }
            }

            // If the mesh is manifold, every edge should belong
            // to exactly 2 triangles
            // In our case, this is enough to determine whether the mesh is watertight

            var v_isWatertight = true;
            foreach (var v_edgeAndCount in v_edgeCounts)
            {
                // An edge seen once lies on an open border; three or more means faces fanning from
                // one edge. Both make the mesh not closed.
                if (v_edgeAndCount.Value != 2)
                    v_isWatertight = false;
            }

            // A mesh with no triangles leaves the dictionary empty and so counts as closed.
            return v_isWatertight;
        }


        private readonly struct EdgeKey : System.IEquatable<EdgeKey>
        {
            private readonly int m_v1;
            private readonly int m_v2;

            public EdgeKey(int vertex1, int vertex2)
            {
                // Make sure the vertices are in a consistent order
                // so the hash remains the same
                // regardless of vertices order

                if (vertex1 < vertex2)
                {
                    m_v1 = vertex1;
                    m_v2 = vertex2;
                }
                else
                {
                    m_v1 = vertex2;
                    m_v2 = vertex1;
                }
            }

            public override int GetHashCode()
            {
                // Folding high bits down before multiplying spreads large indices across buckets;
                // equal keys still hash equally since the pair is ordered.
                var v_hashV1 = m_v1 ^ (m_v1 >> 17);
                var v_hashV2 = m_v2 ^ (m_v2 >> 17);
                return (v_hashV1 * 11173) ^ (v_hashV2 * 17);
            }

            public override bool Equals(object obj)
            {
                if (obj is EdgeKey v_edgeKey)
                    return Equals(v_edgeKey);

                return false;
            }

            public bool Equals(EdgeKey other)
            {
                return m_v1 == other.m_v1 && m_v2 == other.m_v2;
            }
        }
    }
}
