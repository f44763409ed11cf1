using System.Linq;
using InteractEditor.Geometry;
using UnityEngine;
using Xunit;
using Object = UnityEngine.Object;

namespace Tests.Interact
{
    /// <summary>
    /// The editor mesh tools over the meshoptimizer library: welding duplicate vertices, simplifying to a fifth of the
    /// triangles, and the manifold report built on the weld.
    /// </summary>
    public class MeshToolTests
    {
        /// <summary>A unit cube as Unity imports it: 4 vertices per face with the face's normal and UVs, 24 in all.</summary>
        static Mesh Cube()
        {
            var vertices = new System.Collections.Generic.List<Vector3>();
            var normals = new System.Collections.Generic.List<Vector3>();
            var triangles = new System.Collections.Generic.List<int>();
            foreach (var n in new[] { Vector3.right, Vector3.left, Vector3.up, Vector3.down, Vector3.forward, Vector3.back })
            {
                Vector3 u = n.x != 0 ? Vector3.up : Vector3.right, v = Vector3.Cross(n, u);
                int first = vertices.Count;
                foreach (var c in new[] { -u - v, u - v, u + v, -u + v }) { vertices.Add((n + c) * 0.5f); normals.Add(n); }
                triangles.AddRange(new[] { first, first + 1, first + 2, first, first + 2, first + 3 });
            }
            var mesh = new Mesh { name = "Cube" };
            mesh.vertices = vertices.ToArray();
            mesh.normals = normals.ToArray();
            mesh.uv = Enumerable.Range(0, 24).Select(i => new Vector2(i % 4 / 2, (i + 1) % 4 / 2)).ToArray();
            mesh.triangles = triangles.ToArray();
            return mesh;
        }

        /// <summary>A flat n x n grid of quads over the unit square, shared vertices.</summary>
        static Mesh Grid(int n)
        {
            var mesh = new Mesh { name = "Grid" };
            mesh.vertices = Enumerable.Range(0, (n + 1) * (n + 1)).Select(i => new Vector3(i % (n + 1) / (float)n, 0f, i / (n + 1) / (float)n)).ToArray();
            mesh.triangles = Enumerable.Range(0, n * n).SelectMany(q =>
            {
                int a = q / n * (n + 1) + q % n;
                return new[] { a, a + n + 1, a + 1, a + 1, a + n + 1, a + n + 2 };
            }).ToArray();
            mesh.RecalculateNormals();
            return mesh;
        }

        static Vector3[] Corners(Mesh mesh) { var v = mesh.vertices; return mesh.triangles.Select(i => v[i]).ToArray(); }

        static float Area(Mesh mesh)
        {
            var c = Corners(mesh);
            float area = 0f;
            for (int i = 0; i < c.Length; i += 3) area += Vector3.Cross(c[i + 1] - c[i], c[i + 2] - c[i]).magnitude / 2f;
            return area;
        }

        [Fact]
        public void RemoveRedundantVertices_WeldsThePositionsAndKeepsTheSeamsOfNormals()
        {
            var cube = Cube();

            var welded = MeshOptimizerInteract.RemoveRedundantVertices(cube, false);
            Assert.Equal(8, welded.vertexCount);
            Assert.Equal(Corners(cube), Corners(welded));
            Assert.Equal(24, cube.vertexCount);

            // Normals that differ keep the vertices apart; each keeps its face's normal, and the UVs follow.
            var seams = MeshOptimizerInteract.RemoveRedundantVertices(cube, true, true);
            Assert.Equal(24, seams.vertexCount);
            Assert.Equal(Corners(cube), Corners(seams));
            Assert.Equal(cube.triangles.Select(i => cube.normals[i]), seams.triangles.Select(i => seams.normals[i]));
            Assert.Equal(cube.triangles.Select(i => cube.uv[i]), seams.triangles.Select(i => seams.uv[i]));
        }

        [Fact]
        public void ReduceTrianglesCount_SimplifiesAFlatGridToAFifthAndDropsTheUnusedVertices()
        {
            var grid = Grid(10);

            var reduced = MeshOptimizerInteract.ReduceTrianglesCount(grid);

            int[] triangles = reduced.triangles;
            Assert.InRange(triangles.Length, 3, 200 * 3 / 5);
            Assert.Equal(0, triangles.Length % 3);
            Assert.Equal(Enumerable.Range(0, reduced.vertexCount), triangles.Distinct().OrderBy(i => i));
            Assert.True(reduced.vertexCount < grid.vertexCount);
            Assert.Equal(1f, Area(reduced), 3);
            Assert.Equal(grid.bounds.min, reduced.bounds.min);
            Assert.Equal(grid.bounds.max, reduced.bounds.max);
            Assert.All(reduced.normals, n => Assert.Equal(Vector3.up, n));
        }

        [Fact]
        public void MeshAnalyzer_CountsTheClosedMeshesOnceTheirVerticesAreWelded()
        {
            var root = new GameObject("Part");
            try
            {
                root.AddComponent<MeshFilter>().sharedMesh = Cube();
                var child = new GameObject("Sheet");
                child.transform.SetParent(root.transform);
                child.AddComponent<MeshFilter>().sharedMesh = Grid(2);
                // a filter without a mesh counts for nothing
                new GameObject("Empty", typeof(MeshFilter)).transform.SetParent(root.transform);

                Assert.Equal(1, MeshAnalyzer.GetNbMeshesManifold(root, true, true));
                // Unwelded, the cube's faces share no vertex: every edge is a border.
                Assert.False(MeshAnalyzer.IsMeshManifold(Cube(), false));
                Assert.Equal(0, MeshAnalyzer.GetNbMeshesManifold(root, false));
            }
            finally { Object.DestroyImmediate(root); }
        }
    }
}
