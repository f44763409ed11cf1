using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;
using Calnelix.SDK.Projects.Tools;
using Calnelix.Serialization.Core;
using Calnelix.Serialization.Tools;

namespace Calnelix.SDK.Projects.External.EdgeletsGenerator
{
    /// <summary>
    /// Writes the edgelets file of a tracking model: the sharp edges (dihedral angle above the
    /// threshold) and optionally the boundary edges of the mesh in an STL file, computed by
    /// Calnelix.SDK.Mesh.
    /// </summary>
    public static class EdgeletsGenerator
    {
        /// <param name="stlFile">ASCII or binary STL of the tracking model</param>
        /// <param name="edgeletsFile">Edgelets file written (see Mesh.WriteEdgeletsFile)</param>
        /// <param name="collapseVertices">Merge the coincident vertices of the STL triangles first</param>
        /// <param name="smallComponentsThreshold">Connected components whose box diagonal is below this ratio of the model's are ignored</param>
        /// <param name="keepOnlyBiggestComponent">Keep the edgelets of the biggest connected component only</param>
        /// <param name="dihedralAngleThreshold">In degrees</param>
        /// <param name="extractBoundaryEdges">Also write the boundary edges</param>
        public static bool GenerateGeometricalEdgelets(string stlFile, string edgeletsFile, bool collapseVertices, float smallComponentsThreshold,
            bool keepOnlyBiggestComponent, int dihedralAngleThreshold, bool extractBoundaryEdges, CancelationOperation cancel = null)
        {
            cancel?.CheckCancelation();
            using (var mesh = new SDK.Mesh.Mesh())
            {
                if (!mesh.Load(new List<MeshIndexedTriangles> { ReadStl(stlFile) }, false, collapseVertices) || mesh.NumberOfTriangles == 0)
                    return false;
                cancel?.CheckCancelation();
                if (!mesh.ComputeEdgelets(dihedralAngleThreshold, extractBoundaryEdges, smallComponentsThreshold))
                    return false;
                if (keepOnlyBiggestComponent && !(mesh.KeepOnlyBiggestConnexComponent() && mesh.ComputeEdgeletsForEachConnexComponent(dihedralAngleThreshold, extractBoundaryEdges)))
                    return false;
                cancel?.CheckCancelation();
                return mesh.WriteEdgeletsFile(edgeletsFile);
            }
        }

        /// <summary>
        /// Three vertices per facet, unshared.
        /// </summary>
        private static MeshIndexedTriangles ReadStl(string file)
        {
            var mesh = new MeshIndexedTriangles { Vertices = new List<Vertex>(), TriangleIdexes = new List<int>() };
            var bytes = File.ReadAllBytes(file);
            bool binary = bytes.Length >= 84 && 84 + 50L * BitConverter.ToUInt32(bytes, 80) == bytes.Length;
            if (binary)
            {
                var count = BitConverter.ToUInt32(bytes, 80);
                for (int t = 0; t < count; t++)
                {
                    for (int k = 0; k < 3; k++)
                    {
                        int o = 84 + t * 50 + 12 + k * 12;
                        mesh.TriangleIdexes.Add(mesh.Vertices.Count);
                        mesh.Vertices.Add(new Vertex(BitConverter.ToSingle(bytes, o), BitConverter.ToSingle(bytes, o + 4), BitConverter.ToSingle(bytes, o + 8)));
                    }
                }
                return mesh;
            }
            foreach (var line in Encoding.ASCII.GetString(bytes).Split('\n'))
            {
                var parts = line.Trim().Split(new[] { ' ', '\t' }, StringSplitOptions.RemoveEmptyEntries);
                if (parts.Length == 4 && parts[0] == "vertex")
                {
                    mesh.TriangleIdexes.Add(mesh.Vertices.Count);
                    mesh.Vertices.Add(new Vertex(float.Parse(parts[1], CultureInfo.InvariantCulture), float.Parse(parts[2], CultureInfo.InvariantCulture), float.Parse(parts[3], CultureInfo.InvariantCulture)));
                }
            }
            return mesh;
        }
    }
}
