// Stand-in for the Unity engine: Mesh, a holder of vertex data and of submeshes of indices; bounds and
// normals are computed as Unity does, nothing is drawn.
using System.Collections.Generic;
using System.Linq;
using UnityEngine.Rendering;

namespace UnityEngine
{
    public sealed class Mesh : Object
    {
        Vector3[] m_Vertices = new Vector3[0];
        Vector3[] m_Normals = new Vector3[0];
        Color[] m_Colors = new Color[0];
        Vector2[] m_UV = new Vector2[0];
        readonly List<KeyValuePair<MeshTopology, int[]>> m_SubMeshes = new List<KeyValuePair<MeshTopology, int[]>>();

        public Mesh() { m_Name = ""; }

        public IndexFormat indexFormat { get; set; }
        public Bounds bounds { get; set; }
        public int vertexCount { get { return m_Vertices.Length; } }
        public Vector3[] vertices { get { return (Vector3[])m_Vertices.Clone(); } set { m_Vertices = (Vector3[])(value ?? new Vector3[0]).Clone(); } }
        public Vector3[] normals { get { return (Vector3[])m_Normals.Clone(); } set { m_Normals = (Vector3[])(value ?? new Vector3[0]).Clone(); } }
        public Color[] colors { get { return (Color[])m_Colors.Clone(); } set { m_Colors = (Color[])(value ?? new Color[0]).Clone(); } }
        public Color32[] colors32 { get { return m_Colors.Select(c => (Color32)c).ToArray(); } set { m_Colors = (value ?? new Color32[0]).Select(c => (Color)c).ToArray(); } }
        public Vector2[] uv { get { return (Vector2[])m_UV.Clone(); } set { m_UV = (Vector2[])(value ?? new Vector2[0]).Clone(); } }
        public Vector2[] uv2 { get; set; } = new Vector2[0];
        public Vector2[] uv3 { get; set; } = new Vector2[0];
        public Vector4[] tangents { get; set; } = new Vector4[0];
        public void SetVertices(List<Vector3> inVertices) { vertices = inVertices.ToArray(); }
        public void SetNormals(List<Vector3> inNormals) { normals = inNormals.ToArray(); }

        public int subMeshCount
        {
            get { return m_SubMeshes.Count; }
            set
            {
                while (m_SubMeshes.Count > value) m_SubMeshes.RemoveAt(m_SubMeshes.Count - 1);
                while (m_SubMeshes.Count < value) m_SubMeshes.Add(new KeyValuePair<MeshTopology, int[]>(MeshTopology.Triangles, new int[0]));
            }
        }

        /// <summary>The indices of every triangle submesh, one after the other.</summary>
        public int[] triangles
        {
            get { return m_SubMeshes.Where(s => s.Key == MeshTopology.Triangles).SelectMany(s => s.Value).ToArray(); }
            set { m_SubMeshes.Clear(); SetIndices(value, MeshTopology.Triangles, 0); }
        }

        public void SetTriangles(int[] triangles, int submesh) { SetIndices(triangles, MeshTopology.Triangles, submesh); }
        public int[] GetTriangles(int submesh) { return GetTopology(submesh) == MeshTopology.Triangles ? GetIndices(submesh) : new int[0]; }

        public void SetIndices(int[] indices, MeshTopology topology, int submesh) { SetIndices(indices, topology, submesh, true); }
        public void SetIndices(int[] indices, MeshTopology topology, int submesh, bool calculateBounds)
        {
            if (subMeshCount <= submesh) subMeshCount = submesh + 1;
            m_SubMeshes[submesh] = new KeyValuePair<MeshTopology, int[]>(topology, (int[])indices.Clone());
            if (calculateBounds) RecalculateBounds();
        }
        public int[] GetIndices(int submesh) { return (int[])m_SubMeshes[submesh].Value.Clone(); }
        public MeshTopology GetTopology(int submesh) { return m_SubMeshes[submesh].Key; }

        public void Clear() { Clear(true); }
        public void Clear(bool keepVertexLayout)
        {
            m_Vertices = new Vector3[0]; m_Normals = new Vector3[0]; m_Colors = new Color[0]; m_UV = new Vector2[0];
            m_SubMeshes.Clear();
            bounds = new Bounds();
        }

        public void RecalculateBounds()
        {
            if (m_Vertices.Length == 0) { bounds = new Bounds(); return; }
            Vector3 min = m_Vertices[0], max = m_Vertices[0];
            foreach (var v in m_Vertices) { min = Vector3.Min(min, v); max = Vector3.Max(max, v); }
            var b = new Bounds();
            b.SetMinMax(min, max);
            bounds = b;
        }

        /// <summary>Each vertex gets the normalised sum of the (area-weighted) normals of its triangles.</summary>
        /// <summary>Tangents only serve the renderer: left as they are.</summary>
        public void RecalculateTangents() { }
        public void RecalculateNormals()
        {
            var n = new Vector3[m_Vertices.Length];
            int[] t = triangles;
            for (int i = 0; i + 2 < t.Length; i += 3)
            {
                Vector3 f = Vector3.Cross(m_Vertices[t[i + 1]] - m_Vertices[t[i]], m_Vertices[t[i + 2]] - m_Vertices[t[i]]);
                n[t[i]] += f; n[t[i + 1]] += f; n[t[i + 2]] += f;
            }
            m_Normals = n.Select(v => v.normalized).ToArray();
        }

        public void MarkDynamic() { }
        public void UploadMeshData(bool markNoLongerReadable) { }
    }
}
