// Stand-in for the Unity engine: Mesh, a holder of vertex data and of one index buffer cut into submeshes; bounds and
// normals are computed as Unity does, nothing is drawn. Mesh.MeshData is the writable mesh data API: vertex streams and
// an index buffer in unmanaged memory, laid out by VertexAttributeDescriptors, that ApplyAndDisposeWritableMeshData
// turns into the mesh's vertices, normals, tangents, colours, UVs, indices and submeshes. The read-only mesh data
// (AcquireReadOnlyMeshData) is the same view filled from a mesh, in the layout its mesh data gave it, else in Unity's
// default one (every attribute it holds, as floats in stream 0); GetVertexBuffer copies one of its streams.
using System;
using System.Collections.Generic;
using System.Linq;
using Unity.Collections;
using UnityEngine.Rendering;

namespace UnityEngine
{
    /// <summary>
    /// Keeps each vertex attribute as its own managed array and every index in one flat buffer,
    /// which the submesh descriptors slice by start and count. Each index edit rebuilds that buffer
    /// from the parts of every submesh. Mesh data crosses into a Data object of NativeArray
    /// streams, written by Fill and read back by Apply using the Stride and Offset that its layout
    /// gives. That native memory stays allocated until MeshDataArray.Dispose frees it.
    /// </summary>
    public sealed class Mesh : Object
    {
        Vector3[] m_Vertices = new Vector3[0];
        Vector3[] m_Normals = new Vector3[0];
        Color[] m_Colors = new Color[0];
        Vector2[] m_UV = new Vector2[0];
        int[] m_Indices = new int[0];
        readonly List<SubMeshDescriptor> m_SubMeshes = new List<SubMeshDescriptor>();
        VertexAttributeDescriptor[] m_Layout;

        public Mesh() { m_Name = ""; }

        public IndexFormat indexFormat { get; set; }
        public Bounds bounds { get; set; }
        public int vertexCount { get { return m_Vertices.Length; } }
        /// <summary>
        /// Always true in this stub, even after UploadMeshData(true); in Unity that call frees the
        /// CPU copy and isReadable becomes false.
        /// </summary>
        public bool isReadable { get { return true; } }
        public Vector3[] vertices { get { return (Vector3[])m_Vertices.Clone(); } set { m_Vertices = (Vector3[])(value ?? new Vector3[0]).Clone(); } }
        public Vector3[] normals { get { return (Vector3[])m_Normals.Clone(); } set { m_Normals = (Vector3[])(value ?? new Vector3[0]).Clone(); } }
        public Color[] colors { get { return (Color[])m_Colors.Clone(); } set { m_Colors = (Color[])(value ?? new Color[0]).Clone(); } }
        public Color32[] colors32 { get { return m_Colors.Select(c => (Color32)c).ToArray(); } set { m_Colors = (value ?? new Color32[0]).Select(c => (Color)c).ToArray(); } }
        public Vector2[] uv { get { return (Vector2[])m_UV.Clone(); } set { m_UV = (Vector2[])(value ?? new Vector2[0]).Clone(); } }
        /// <summary>
        /// uv2, uv3 and tangents hand out and store the array itself, so editing the returned array
        /// edits the mesh; Unity's getters return copies, as the vertices, normals, colors and uv
        /// properties here do.
        /// </summary>
        public Vector2[] uv2 { get; set; } = new Vector2[0];
        public Vector2[] uv3 { get; set; } = new Vector2[0];
        public Vector4[] tangents { get; set; } = new Vector4[0];
        public void SetVertices(List<Vector3> inVertices) { vertices = inVertices.ToArray(); }
        public void SetNormals(List<Vector3> inNormals) { normals = inNormals.ToArray(); }

        /// <summary>More submeshes are added empty; fewer drop the last ones. The index buffer stays as it is.</summary>
        public int subMeshCount
        {
            get { return m_SubMeshes.Count; }
            set
            {
                while (m_SubMeshes.Count > value) m_SubMeshes.RemoveAt(m_SubMeshes.Count - 1);
                while (m_SubMeshes.Count < value) m_SubMeshes.Add(new SubMeshDescriptor(m_Indices.Length, 0));
            }
        }

        /// <summary>The indices of every triangle submesh, one after the other.</summary>
        public int[] triangles
        {
            get { return Enumerable.Range(0, subMeshCount).Where(s => GetTopology(s) == MeshTopology.Triangles).SelectMany(GetIndices).ToArray(); }
            set { m_SubMeshes.Clear(); m_Indices = new int[0]; SetIndices(value, MeshTopology.Triangles, 0); }
        }

        public void SetTriangles(int[] triangles, int submesh) { SetIndices(triangles, MeshTopology.Triangles, submesh); }
        public void SetTriangles(List<int> triangles, int submesh) { SetIndices(triangles.ToArray(), MeshTopology.Triangles, submesh); }
        public int[] GetTriangles(int submesh) { return GetTopology(submesh) == MeshTopology.Triangles ? GetIndices(submesh) : new int[0]; }

        public void SetIndices(List<int> indices, MeshTopology topology, int submesh) { SetIndices(indices.ToArray(), topology, submesh, true); }
        public void SetIndices(int[] indices, MeshTopology topology, int submesh) { SetIndices(indices, topology, submesh, true); }
        /// <summary>The index buffer is rebuilt: the submesh's range takes the new indices, the other submeshes keep theirs.</summary>
        public void SetIndices(int[] indices, MeshTopology topology, int submesh, bool calculateBounds)
        {
            if (subMeshCount <= submesh) subMeshCount = submesh + 1;
            var parts = Enumerable.Range(0, subMeshCount).Select(s => s == submesh ? (int[])indices.Clone() : GetIndices(s)).ToList();
            var topologies = m_SubMeshes.Select(s => s.topology).ToList();
            topologies[submesh] = topology;
            m_Indices = parts.SelectMany(p => p).ToArray();
            int start = 0;
            for (int s = 0; s < parts.Count; s++) { m_SubMeshes[s] = Described(new SubMeshDescriptor(start, parts[s].Length, topologies[s])); start += parts[s].Length; }
            if (calculateBounds) RecalculateBounds();
        }
        public uint GetIndexCount(int submesh) { return (uint)m_SubMeshes[submesh].indexCount; }
        public bool HasVertexAttribute(VertexAttribute attr) { return Layout().Any(a => a.attribute == attr); }
        public int[] GetIndices(int submesh) { var d = m_SubMeshes[submesh]; return m_Indices.Skip(d.indexStart).Take(d.indexCount).Select(i => i + d.baseVertex).ToArray(); }
        /// <summary>The vertex range the submesh's indices use, and its bounds, as Unity computes them.</summary>
        SubMeshDescriptor Described(SubMeshDescriptor d)
        {
            var used = m_Indices.Skip(d.indexStart).Take(d.indexCount).Select(i => i + d.baseVertex).Where(i => i >= 0 && i < m_Vertices.Length).ToList();
            if (used.Count == 0) { d.firstVertex = 0; d.vertexCount = 0; d.bounds = new Bounds(); return d; }
            d.firstVertex = used.Min();
            d.vertexCount = used.Max() - d.firstVertex + 1;
            var b = new Bounds(m_Vertices[used[0]], Vector3.zero);
            foreach (int i in used) b.Encapsulate(m_Vertices[i]);
            d.bounds = b;
            return d;
        }
        public MeshTopology GetTopology(int submesh) { return m_SubMeshes[submesh].topology; }

        public SubMeshDescriptor GetSubMesh(int index) { return m_SubMeshes[index]; }
        /// <summary>Points a submesh at a range of the index buffer, as set before.</summary>
        public void SetSubMesh(int index, SubMeshDescriptor desc, MeshUpdateFlags flags = MeshUpdateFlags.Default)
        {
            if (desc.indexStart < 0 || desc.indexCount < 0 || desc.indexStart + desc.indexCount > m_Indices.Length)
                throw new ArgumentException("SubMesh index range [" + desc.indexStart + ", " + (desc.indexStart + desc.indexCount) + ") is out of the index buffer (" + m_Indices.Length + ")");
            if ((flags & MeshUpdateFlags.DontRecalculateBounds) != 0) { m_SubMeshes[index] = desc; return; }
            m_SubMeshes[index] = Described(desc);
            RecalculateBounds();
        }

        public void SetSubMeshes(List<SubMeshDescriptor> desc, MeshUpdateFlags flags = MeshUpdateFlags.Default)
        {
            subMeshCount = desc.Count;
            for (int i = 0; i < desc.Count; i++) SetSubMesh(i, desc[i], flags);
        }

        public void Clear() { Clear(true); }
        /// <summary>
        /// keepVertexLayout is ignored, and tangents, uv2, uv3 and any layout kept from applied
        /// mesh data survive the clear. Unity's Clear removes all vertex data, and a false argument
        /// also resets the vertex layout.
        /// </summary>
        public void Clear(bool keepVertexLayout)
        {
            m_Vertices = new Vector3[0]; m_Normals = new Vector3[0]; m_Colors = new Color[0]; m_UV = new Vector2[0];
            m_Indices = new int[0];
            m_SubMeshes.Clear();
            bounds = new Bounds();
        }

        /// <summary>
        /// Only the mesh's own bounds change here, and submesh bounds keep their old values.
        /// Unity's RecalculateBounds also recomputes the bounds of every submesh.
        /// </summary>
        public void RecalculateBounds()
        {
            if (m_Vertices.Length == 0) { bounds = new Bounds(); return; }
            Vector3 min = m_Vertices[0], max = m_Vertices[0];
            foreach (var v in m_Vertices) { min = Vector3.Min(min, v); max = Vector3.Max(max, v); }
            var b = new Bounds();
            b.SetMinMax(min, max);
            bounds = b;
        }

        /// <summary>Tangents only serve the renderer: left as they are.</summary>
        public void RecalculateTangents() { }
        /// <summary>Each vertex gets the normalised sum of the (area-weighted) normals of its triangles.</summary>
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

        /// <summary>
        /// The mesh becomes the given submeshes, their vertices placed by their matrices (normals turned and normalised), one
        /// after the other: one submesh in all, or one per instance. An attribute some meshes lack is filled with zeros.
        /// </summary>
        public void CombineMeshes(CombineInstance[] combine, bool mergeSubMeshes = true, bool useMatrices = true)
        {
            var parts = combine.Where(c => c.mesh != null).ToArray();
            var v = new List<Vector3>(); var n = new List<Vector3>(); var c32 = new List<Color>(); var uvs = new List<Vector2>();
            bool hasN = parts.Any(c => c.mesh.m_Normals.Length > 0), hasC = parts.Any(c => c.mesh.m_Colors.Length > 0), hasUV = parts.Any(c => c.mesh.m_UV.Length > 0);
            var indices = new List<int[]>(); var topologies = new List<MeshTopology>();
            foreach (var c in parts)
            {
                Mesh m = c.mesh;
                Matrix4x4 t = useMatrices ? c.transform : Matrix4x4.identity;
                int start = v.Count;
                v.AddRange(m.m_Vertices.Select(p => t.MultiplyPoint3x4(p)));
                if (hasN) n.AddRange(m.m_Normals.Length == m.m_Vertices.Length ? m.m_Normals.Select(d => t.MultiplyVector(d).normalized) : new Vector3[m.m_Vertices.Length]);
                if (hasC) c32.AddRange(m.m_Colors.Length == m.m_Vertices.Length ? m.m_Colors : new Color[m.m_Vertices.Length]);
                if (hasUV) uvs.AddRange(m.m_UV.Length == m.m_Vertices.Length ? m.m_UV : new Vector2[m.m_Vertices.Length]);
                bool has = c.subMeshIndex >= 0 && c.subMeshIndex < m.subMeshCount;
                indices.Add(has ? m.GetIndices(c.subMeshIndex).Select(i => i + start).ToArray() : new int[0]);
                topologies.Add(has ? m.GetTopology(c.subMeshIndex) : MeshTopology.Triangles);
            }
            Clear();
            m_Vertices = v.ToArray(); m_Normals = n.ToArray(); m_Colors = c32.ToArray(); m_UV = uvs.ToArray();
            if (mergeSubMeshes) SetIndices(indices.SelectMany(i => i).ToArray(), topologies.FirstOrDefault(), 0);
            else for (int s = 0; s < indices.Count; s++) SetIndices(indices[s], topologies[s], s);
            RecalculateBounds();
        }

        public void MarkDynamic() { }
        /// <summary>
        /// Does nothing in this stub; in Unity this uploads to the GPU, and a true argument also
        /// drops the CPU copy, so later reads fail.
        /// </summary>
        public void UploadMeshData(bool markNoLongerReadable) { }

        // --- the writable mesh data API

        public static MeshDataArray AllocateWritableMeshData(int meshCount) { return new MeshDataArray(meshCount); }

        public static void ApplyAndDisposeWritableMeshData(MeshDataArray data, Mesh mesh, MeshUpdateFlags flags = MeshUpdateFlags.Default)
        {
            ApplyAndDisposeWritableMeshData(data, new[] { mesh }, flags);
        }
        public static void ApplyAndDisposeWritableMeshData(MeshDataArray data, List<Mesh> meshes, MeshUpdateFlags flags = MeshUpdateFlags.Default)
        {
            ApplyAndDisposeWritableMeshData(data, meshes.ToArray(), flags);
        }
        /// <summary>Each mesh data goes into the mesh of the same index.</summary>
        public static void ApplyAndDisposeWritableMeshData(MeshDataArray data, Mesh[] meshes, MeshUpdateFlags flags = MeshUpdateFlags.Default)
        {
            if (meshes.Length != data.Length) throw new ArgumentException("The mesh data array and the mesh array differ in length.");
            for (int i = 0; i < meshes.Length; i++) Apply(data[i].m_Data, meshes[i], flags);
            data.Dispose();
        }

        static unsafe void Apply(Data d, Mesh mesh, MeshUpdateFlags flags)
        {
            int n = d.m_VertexCount;
            var values = new Dictionary<VertexAttribute, float[][]>();
            foreach (var a in d.m_Layout)
            {
                byte* stream = (byte*)d.m_Streams[a.stream].m_Buffer;
                int offset = d.Offset(a.attribute), stride = d.Stride(a.stream);
                values[a.attribute] = Enumerable.Range(0, n).Select(v => Enumerable.Range(0, a.dimension).Select(c => a.Read(stream + v * stride + offset + c * a.FormatSize)).ToArray()).ToArray();
            }
            Func<VertexAttribute, float[][]> get = a => values.TryGetValue(a, out var v) ? v : new float[0][];
            float At(float[] v, int i) { return i < v.Length ? v[i] : 0f; }
            mesh.Clear();
            // Only Position, Normal, Tangent, Color and TexCoord0 to TexCoord2 reach the mesh;
            // TexCoord3 and up in the layout are dropped, while a Unity mesh keeps those UV
            // channels.
            mesh.m_Vertices = get(VertexAttribute.Position).Select(v => new Vector3(At(v, 0), At(v, 1), At(v, 2))).ToArray();
            mesh.m_Normals = get(VertexAttribute.Normal).Select(v => new Vector3(At(v, 0), At(v, 1), At(v, 2))).ToArray();
            mesh.tangents = get(VertexAttribute.Tangent).Select(v => new Vector4(At(v, 0), At(v, 1), At(v, 2), At(v, 3))).ToArray();
            mesh.m_Colors = get(VertexAttribute.Color).Select(v => new Color(At(v, 0), At(v, 1), At(v, 2), v.Length > 3 ? v[3] : 1f)).ToArray();
            mesh.m_UV = get(VertexAttribute.TexCoord0).Select(v => new Vector2(At(v, 0), At(v, 1))).ToArray();
            mesh.uv2 = get(VertexAttribute.TexCoord1).Select(v => new Vector2(At(v, 0), At(v, 1))).ToArray();
            mesh.uv3 = get(VertexAttribute.TexCoord2).Select(v => new Vector2(At(v, 0), At(v, 1))).ToArray();
            mesh.indexFormat = d.m_IndexFormat;
            mesh.m_Indices = new int[d.m_IndexCount];
            for (int i = 0; i < d.m_IndexCount; i++)
                mesh.m_Indices[i] = d.m_IndexFormat == IndexFormat.UInt32 ? (int)((uint*)d.m_Indices.m_Buffer)[i] : ((ushort*)d.m_Indices.m_Buffer)[i];
            foreach (var s in d.m_SubMeshes) { mesh.m_SubMeshes.Add(new SubMeshDescriptor(0, 0)); mesh.SetSubMesh(mesh.m_SubMeshes.Count - 1, s, flags | MeshUpdateFlags.DontRecalculateBounds); }
            if ((flags & MeshUpdateFlags.DontRecalculateBounds) == 0) mesh.RecalculateBounds();
            mesh.m_Layout = (VertexAttributeDescriptor[])d.m_Layout.Clone();
        }

        // --- the read-only mesh data API

        public static MeshDataArray AcquireReadOnlyMeshData(Mesh mesh) { return AcquireReadOnlyMeshData(new[] { mesh }); }
        public static MeshDataArray AcquireReadOnlyMeshData(List<Mesh> meshes) { return AcquireReadOnlyMeshData(meshes.ToArray()); }
        public static MeshDataArray AcquireReadOnlyMeshData(Mesh[] meshes)
        {
            var array = new MeshDataArray(meshes.Length);
            for (int i = 0; i < meshes.Length; i++) meshes[i].Fill(array[i]);
            return array;
        }

        /// <summary>The vertex streams of the layout: one more than the last stream an attribute uses.</summary>
        public int vertexBufferCount { get { var l = Layout(); return l.Length == 0 ? 0 : l.Max(a => a.stream) + 1; } }
        /// <summary>A copy of vertex stream index: every vertex's attributes of that stream, laid out as the read-only mesh data.</summary>
        public GraphicsBuffer GetVertexBuffer(int index)
        {
            var data = AcquireReadOnlyMeshData(this);
            try
            {
                var buffer = new GraphicsBuffer(GraphicsBuffer.Target.Vertex, vertexCount, data[0].GetVertexBufferStride(index));
                buffer.SetData(data[0].GetVertexData<byte>(index).ToArray());
                return buffer;
            }
            finally { data.Dispose(); }
        }

        VertexAttributeDescriptor[] Layout()
        {
            if (m_Layout != null) return m_Layout;
            var l = new List<VertexAttributeDescriptor>();
            if (m_Vertices.Length > 0) l.Add(new VertexAttributeDescriptor(VertexAttribute.Position));
            if (m_Normals.Length > 0) l.Add(new VertexAttributeDescriptor(VertexAttribute.Normal));
            if (tangents.Length > 0) l.Add(new VertexAttributeDescriptor(VertexAttribute.Tangent, dimension: 4));
            if (m_Colors.Length > 0) l.Add(new VertexAttributeDescriptor(VertexAttribute.Color, dimension: 4));
            if (m_UV.Length > 0) l.Add(new VertexAttributeDescriptor(VertexAttribute.TexCoord0, dimension: 2));
            if (uv2.Length > 0) l.Add(new VertexAttributeDescriptor(VertexAttribute.TexCoord1, dimension: 2));
            if (uv3.Length > 0) l.Add(new VertexAttributeDescriptor(VertexAttribute.TexCoord2, dimension: 2));
            return l.ToArray();
        }

        /// <summary>Component c of attribute a of vertex v; 0 where the mesh has no such value.</summary>
        float Component(VertexAttribute a, int v, int c)
        {
            switch (a)
            {
                case VertexAttribute.Position: return v < m_Vertices.Length ? m_Vertices[v][c] : 0f;
                case VertexAttribute.Normal: return v < m_Normals.Length ? m_Normals[v][c] : 0f;
                case VertexAttribute.Tangent: return v < tangents.Length ? tangents[v][c] : 0f;
                case VertexAttribute.Color: return v < m_Colors.Length ? m_Colors[v][c] : 0f;
                case VertexAttribute.TexCoord0: return v < m_UV.Length ? m_UV[v][c] : 0f;
                case VertexAttribute.TexCoord1: return v < uv2.Length ? uv2[v][c] : 0f;
                case VertexAttribute.TexCoord2: return v < uv3.Length ? uv3[v][c] : 0f;
                default: return 0f;
            }
        }

        unsafe void Fill(MeshData data)
        {
            var layout = Layout();
            data.SetVertexBufferParams(m_Vertices.Length, layout);
            foreach (var a in layout)
            {
                byte* stream = (byte*)data.m_Data.m_Streams[a.stream].m_Buffer;
                int offset = data.m_Data.Offset(a.attribute), stride = data.m_Data.Stride(a.stream);
                for (int v = 0; v < m_Vertices.Length; v++)
                    for (int c = 0; c < a.dimension; c++) a.Write(stream + v * stride + offset + c * a.FormatSize, Component(a.attribute, v, c));
            }
            data.SetIndexBufferParams(m_Indices.Length, indexFormat);
            for (int i = 0; i < m_Indices.Length; i++)
            {
                if (indexFormat == IndexFormat.UInt32) ((uint*)data.m_Data.m_Indices.m_Buffer)[i] = (uint)m_Indices[i];
                else ((ushort*)data.m_Data.m_Indices.m_Buffer)[i] = (ushort)m_Indices[i];
            }
            data.m_Data.m_SubMeshes.AddRange(m_SubMeshes);
        }

        public struct MeshDataArray : IDisposable
        {
            readonly MeshData[] m_Meshes;
            internal MeshDataArray(int count) { m_Meshes = Enumerable.Range(0, count).Select(i => new MeshData { m_Data = new Data() }).ToArray(); }
            public int Length { get { return m_Meshes.Length; } }
            public MeshData this[int index] { get { return m_Meshes[index]; } }
            public void Dispose() { foreach (var m in m_Meshes) m.m_Data.Free(); }
        }

        public struct MeshData
        {
            internal Data m_Data;

            public int vertexCount { get { return m_Data.m_VertexCount; } }
            public int subMeshCount
            {
                get { return m_Data.m_SubMeshes.Count; }
                set { while (m_Data.m_SubMeshes.Count > value) m_Data.m_SubMeshes.RemoveAt(value); while (m_Data.m_SubMeshes.Count < value) m_Data.m_SubMeshes.Add(new SubMeshDescriptor(0, 0)); }
            }

            /// <summary>Allocates the vertex streams: per stream, the attributes one after the other in the order given.</summary>
            public void SetVertexBufferParams(int vertexCount, params VertexAttributeDescriptor[] attributes)
            {
                foreach (var s in m_Data.m_Streams.Values) s.Dispose();
                m_Data.m_Streams.Clear();
                m_Data.m_VertexCount = vertexCount;
                m_Data.m_Layout = (VertexAttributeDescriptor[])attributes.Clone();
                foreach (var stream in attributes.Select(a => a.stream).Distinct())
                    m_Data.m_Streams[stream] = new NativeArray<byte>(vertexCount * m_Data.Stride(stream), Allocator.Persistent);
            }
            public int GetVertexBufferStride(int stream) { return m_Data.Stride(stream); }
            public int GetVertexAttributeOffset(VertexAttribute attr) { return m_Data.Offset(attr); }
            public unsafe NativeArray<T> GetVertexData<T>(int stream = 0) where T : unmanaged
            {
                var s = m_Data.m_Streams[stream];
                return new NativeArray<T>(s.m_Buffer, s.Length / sizeof(T));
            }

            public void SetIndexBufferParams(int indexCount, IndexFormat format)
            {
                m_Data.m_Indices.Dispose();
                m_Data.m_IndexCount = indexCount;
                m_Data.m_IndexFormat = format;
                m_Data.m_Indices = new NativeArray<byte>(indexCount * (format == IndexFormat.UInt32 ? 4 : 2), Allocator.Persistent);
            }
            public unsafe NativeArray<T> GetIndexData<T>() where T : unmanaged { return new NativeArray<T>(m_Data.m_Indices.m_Buffer, m_Data.m_Indices.Length / sizeof(T)); }

            public IndexFormat indexFormat { get { return m_Data.m_IndexFormat; } }
            public bool HasVertexAttribute(VertexAttribute attr) { return m_Data.m_Layout.Any(a => a.attribute == attr); }
            public unsafe void GetVertices(NativeArray<Vector3> outVertices) { Read(VertexAttribute.Position, (float*)outVertices.m_Buffer, 3, outVertices.Length); }
            public unsafe void GetNormals(NativeArray<Vector3> outNormals) { Read(VertexAttribute.Normal, (float*)outNormals.m_Buffer, 3, outNormals.Length); }
            public unsafe void GetUVs(int channel, NativeArray<Vector2> outUVs) { Read(VertexAttribute.TexCoord0 + channel, (float*)outUVs.m_Buffer, 2, outUVs.Length); }
            /// <summary>dim floats per vertex, for the first count vertices; 0 for the components the layout lacks.</summary>
            unsafe void Read(VertexAttribute attr, float* values, int dim, int count)
            {
                count = Math.Min(count, m_Data.m_VertexCount);
                for (int k = 0; k < count * dim; k++) values[k] = 0f;
                int i = Array.FindIndex(m_Data.m_Layout, l => l.attribute == attr);
                if (i < 0) return;
                var a = m_Data.m_Layout[i];
                byte* stream = (byte*)m_Data.m_Streams[a.stream].m_Buffer;
                int offset = m_Data.Offset(attr), stride = m_Data.Stride(a.stream);
                for (int v = 0; v < count; v++)
                    for (int c = 0; c < Math.Min(dim, a.dimension); c++) values[v * dim + c] = a.Read(stream + v * stride + offset + c * a.FormatSize);
            }

            public SubMeshDescriptor GetSubMesh(int index) { return m_Data.m_SubMeshes[index]; }
            /// <summary>
            /// flags is ignored and the descriptor is stored as given, so firstVertex, vertexCount
            /// and bounds stay as the caller set them. Unity computes them here unless
            /// DontRecalculateBounds is set. Apply then passes DontRecalculateBounds, so those
            /// values reach the mesh unchanged.
            /// </summary>
            public void SetSubMesh(int index, SubMeshDescriptor desc, MeshUpdateFlags flags = MeshUpdateFlags.Default) { m_Data.m_SubMeshes[index] = desc; }
        }

        internal sealed class Data
        {
            internal int m_VertexCount, m_IndexCount;
            internal VertexAttributeDescriptor[] m_Layout = new VertexAttributeDescriptor[0];
            internal readonly Dictionary<int, NativeArray<byte>> m_Streams = new Dictionary<int, NativeArray<byte>>();
            internal NativeArray<byte> m_Indices;
            internal IndexFormat m_IndexFormat;
            internal readonly List<SubMeshDescriptor> m_SubMeshes = new List<SubMeshDescriptor>();

            internal int Stride(int stream) { return m_Layout.Where(a => a.stream == stream).Sum(a => a.dimension * a.FormatSize); }
            internal int Offset(VertexAttribute attr)
            {
                int i = Array.FindIndex(m_Layout, a => a.attribute == attr);
                return i < 0 ? -1 : m_Layout.Take(i).Where(a => a.stream == m_Layout[i].stream).Sum(a => a.dimension * a.FormatSize);
            }
            internal void Free() { foreach (var s in m_Streams.Values) s.Dispose(); m_Streams.Clear(); m_Indices.Dispose(); }
        }
    }
}
