/*
 * Writes every triangle of a Mesh to an STL file, either binary or ASCII. Each triangle goes
 * through Facet, which computes the facet normal from the three corners and returns the normal
 * followed by the corners. In both formats Write returns true once the file has been written. When
 * Mesh.Name is null, the ASCII output uses "mesh" as the solid name.
 */
using System;
using System.Globalization;
using System.IO;
using System.Text;

namespace Calnelix.SDK.Mesh.OBJFORMAT
{
    /// <summary>
    /// Writes the triangles of a Mesh as an STL file, ASCII or binary, with the facet normals
    /// computed from the vertices.
    /// </summary>
    public class StlWriter : IDisposable
    {
        public bool Write(Mesh mesh, string fileName, bool binary)
        {
            // Facet refills this scratch array for each triangle and returns a new array, so
            // earlier facets are not overwritten.
            var vertices = new Float3[3];
            if (binary)
            {
                using (var writer = new BinaryWriter(File.Create(fileName)))
                {
                    // The binary layout is an 80-byte header and a 32-bit triangle count, then one
                    // 50-byte record per triangle. For example, 2 triangles give 84 + 2 * 50 = 184
                    // bytes, which is the size check EdgeletsGenerator.ReadStl uses to detect
                    // binary files.
                    writer.Write(new byte[80]);
                    writer.Write((uint)mesh.triangles.Length);
                    foreach (var triangle in mesh.triangles)
                    {
                        // The normal comes first and then the three corners, which makes 12 floats
                        // (48 bytes) before the 2-byte attribute field.
                        foreach (var p in Facet(mesh, triangle, vertices))
                        {
                            writer.Write(p.X);
                            writer.Write(p.Y);
                            writer.Write(p.Z);
                        }
                        writer.Write((ushort)0);
                    }
                }
                return true;
            }

            var text = new StringBuilder("solid " + (mesh.Name ?? "mesh") + "\n");
            foreach (var triangle in mesh.triangles)
            {
                var facet = Facet(mesh, triangle, vertices);
                // The invariant culture writes '.' as the decimal separator whatever the machine's
                // locale.
                text.Append(string.Format(CultureInfo.InvariantCulture, "  facet normal {0} {1} {2}\n    outer loop\n", facet[0].X, facet[0].Y, facet[0].Z));
                // The loop starts at 1 because facet[0] is the normal, not a corner.
                for (int i = 1; i < 4; i++)
                    text.Append(string.Format(CultureInfo.InvariantCulture, "      vertex {0} {1} {2}\n", facet[i].X, facet[i].Y, facet[i].Z));
                text.Append("    endloop\n  endfacet\n");
            }
            text.Append("endsolid " + (mesh.Name ?? "mesh") + "\n");
            File.WriteAllText(fileName, text.ToString());
            return true;
        }

        /// <summary>
        /// The facet normal, then its three corners.
        /// </summary>
        private static Float3[] Facet(Mesh mesh, Int3 triangle, Float3[] vertices)
        {
            for (int i = 0; i < 3; i++)
                vertices[i] = mesh.vertices[triangle.Idx[i]];
            Float3 normal;
            // The normal is recomputed from the corners, so any normals stored on the mesh are not
            // written.
            Mesh.ComputeNormal(vertices, out normal);
            return new[] { normal, vertices[0], vertices[1], vertices[2] };
        }

        public void Dispose()
        {
        }
    }
}
