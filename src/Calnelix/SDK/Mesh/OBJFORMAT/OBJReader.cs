using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;

namespace Calnelix.SDK.Mesh.OBJFORMAT
{
    /// <summary>
    /// Reads the v, vn and f lines of a Wavefront OBJ file into a Mesh. Faces with more than three
    /// corners are split into a fan of triangles. The vertex normals are the vn lines when there is
    /// one per vertex, else the average of the incident triangle normals.
    /// </summary>
    public class OBJReader : IDisposable
    {
        public Mesh Read(string fileName)
        {
            var vertices = new List<Float3>();
            var normals = new List<Float3>();
            var triangles = new List<Int3>();
            foreach (var line in File.ReadLines(fileName))
            {
                var parts = line.Trim().Split(new[] { ' ', '\t' }, StringSplitOptions.RemoveEmptyEntries);
                if (parts.Length == 0)
                    continue;
                switch (parts[0])
                {
                    case "v":
                        vertices.Add(ParseFloat3(parts));
                        break;
                    case "vn":
                        normals.Add(ParseFloat3(parts));
                        break;
                    case "f":
                        var corners = new List<int>();
                        for (int i = 1; i < parts.Length; i++)
                        {
                            // "7", "7/2" and "7//3" all name vertex 7; a negative index counts
                            // back from the last vertex read.
                            var index = int.Parse(parts[i].Split('/')[0], CultureInfo.InvariantCulture);
                            corners.Add(index > 0 ? index - 1 : vertices.Count + index);
                        }
                        for (int i = 2; i < corners.Count; i++)
                            triangles.Add(new Int3(corners[0], corners[i - 1], corners[i]));
                        break;
                }
            }

            var mesh = new Mesh();
            mesh.Set(vertices.ToArray(), triangles.ToArray());
            mesh.Name = Path.GetFileNameWithoutExtension(fileName);
            mesh.normalsAtVertices = normals.Count == vertices.Count ? normals.ToArray() : AverageNormals(mesh);
            return mesh;
        }

        private static Float3 ParseFloat3(string[] parts)
        {
            return new Float3(float.Parse(parts[1], CultureInfo.InvariantCulture), float.Parse(parts[2], CultureInfo.InvariantCulture), float.Parse(parts[3], CultureInfo.InvariantCulture));
        }

        private static Float3[] AverageNormals(Mesh mesh)
        {
            var result = new Float3[mesh.vertices.Length];
            for (int i = 0; i < result.Length; i++)
                result[i] = new Float3();
            mesh.ComputeNormalsAtTriangles(true);
            for (int t = 0; t < mesh.triangles.Length; t++)
            {
                foreach (var v in mesh.triangles[t].Idx)
                {
                    for (int k = 0; k < 3; k++)
                        result[v].Crd[k] += mesh.normalsAtTriangles[t].Crd[k];
                }
            }
            foreach (var n in result)
                n.Normalize();
            return result;
        }

        public void Dispose()
        {
        }
    }
}
