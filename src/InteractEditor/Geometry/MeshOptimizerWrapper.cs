/*
 * Managed wrappers around native mesh-optimizer calls, moving data between Unity arrays and
 * unmanaged memory. GetStreamsFromMesh unrolls vertex buffer 0 along the triangle indices into
 * position, normal and UV streams, each held in unmanaged memory. GenerateVertexRemapMulti builds
 * a remap table from those streams. RemapIndexBuffer and RemapVector3Buffer or RemapVector2Buffer
 * then turn that table into an index array and deduplicated per-vertex arrays. Each Remap*Buffer
 * call frees its stream's data, so a stream must be remapped after the remap table is built and
 * only once. Simplify and OptimizeVertexFetch each copy a flat position array into and out of
 * native memory within a single call.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;

using UnityEngine;

namespace InteractEditor.Geometry
{
    internal static class MeshOptimizerWrapper
    {
        /// <summary>
        /// Bit values that can be combined with |.
        /// </summary>
        [Flags]
        private enum SimplifyOptions : int
        {
            LockBorder = 1,
            Sparse = 2,
            ErrorAbsolute = 4
        }

        /// <summary>
        /// Sequential layout makes the struct marshal as pointer, size and stride in that order,
        /// the form the native side reads an array of streams in.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        public struct Stream
        {
            public IntPtr m_dataPtr;
            public long m_dataSize;
            public long m_dataStride;

            /// <summary>
            /// Element size in bytes: 12 for an xyz stream, 8 for a UV stream. The stride equals
            /// the size because the floats are tightly packed. The caller owns m_dataPtr and must
            /// release it with FreeHGlobal, which the Remap*Buffer methods do.
            /// </summary>
            public Stream(float[] p_data, bool p_checkUV = false)
            {
                this.m_dataSize = (Marshal.SizeOf<float>() * (p_checkUV ? 2 : 3));
                this.m_dataStride = this.m_dataSize;
                this.m_dataPtr = Marshal.AllocHGlobal(p_data.Length * (int)this.m_dataSize);
                Marshal.Copy(p_data, 0, this.m_dataPtr, p_data.Length);
            }
        }

        public static Stream[] GetStreamsFromMesh(Mesh p_mesh, bool p_checkNormals = true, bool p_checkUV = false)
        {
            List<float> vertices = new List<float>();
            List<float> normals = new List<float>();
            List<float> uVs = new List<float>();
            List<Stream> streams = new List<Stream>();

            // A mesh without vertex buffers produces an empty stream array.
            if (p_mesh.vertexBufferCount > 0)
            {
                GraphicsBuffer vertexBuffer = p_mesh.GetVertexBuffer(0);
                // Stride converted from bytes to floats. Example: a 32-byte stride gives 8 floats,
                // so index 5 starts at float 40.
                int vertexStride = (vertexBuffer.stride / Marshal.SizeOf<float>());
                float[] vertexData = new float[vertexBuffer.count * vertexStride];
                vertexBuffer.GetData(vertexData, 0, 0, vertexData.Length);

                // Offsets 0–2 are read as position, 3–5 as normal and 6–7 as UV, so the buffer
                // must use that interleaved float layout. Each triangle corner becomes its own
                // element, so every stream has as many elements as the mesh has triangle indices.
                foreach (int triangleIndex in p_mesh.triangles)
                {
                    int vertexStart = triangleIndex * vertexStride;

                    vertices.Add(vertexData[vertexStart + 0]);
                    vertices.Add(vertexData[vertexStart + 1]);
                    vertices.Add(vertexData[vertexStart + 2]);
                    
                    if (p_checkNormals)
                    {
                        normals.Add(vertexData[vertexStart + 3]);
                        normals.Add(vertexData[vertexStart + 4]);
                        normals.Add(vertexData[vertexStart + 5]);
                    }

                    if (p_checkUV)
                    {
                        uVs.Add(vertexData[vertexStart + 6]);
                        uVs.Add(vertexData[vertexStart + 7]);
                    }
                }

                // Streams are ordered as positions, then normals if requested, then UVs if
                // requested, so their indices in the result depend on the flags.
                streams.Add(new Stream(vertices.ToArray(), false));
                if (p_checkNormals)
                {
                    streams.Add(new Stream(normals.ToArray(), false));
                }

                if (p_checkUV)
                {
                    streams.Add(new Stream(uVs.ToArray(), true));
                }
            }

            return streams.ToArray();
        }

        /// <summary>
        /// Copies each Stream struct into one contiguous unmanaged array for the native call. No
        /// index array is passed and the index count is also used as the vertex count, since the
        /// streams were unrolled per corner. The return value is the number of unique vertices, and
        /// p_remap holds one entry per corner.
        /// </summary>
        public static int GenerateVertexRemapMulti(out uint[] p_remap, int p_indicesCount, Stream[] p_streams)
        {
            int structSize = Marshal.SizeOf(typeof(Stream));
            IntPtr streamsPtr = Marshal.AllocHGlobal(p_streams.Length * structSize);

            try
            {
                p_remap = new uint[p_indicesCount];

                for (int i = 0; i < p_streams.Length; i++)
                {
                    Marshal.StructureToPtr(p_streams[i], IntPtr.Add(streamsPtr, i * structSize), false);
                }

                return (int)MeshOptimizerNative.GenerateVertexRemapMulti(p_remap, null, p_indicesCount, p_indicesCount, streamsPtr, p_streams.Length);
            }
            finally
            {
                // Only the struct array is freed here; the stream data stays allocated for the
                // later remap calls.
                Marshal.FreeHGlobal(streamsPtr);
            }
        }


        /// <summary>
        /// Builds the deduplicated index buffer from the remap with a null source index array,
        /// giving one entry per unrolled corner, converted to int for Unity triangle arrays.
        /// </summary>
        public static int[] RemapIndexBuffer(int p_indicesCount, uint[] p_remap)
        {
            uint[] finalIndices = new uint[p_indicesCount];

            MeshOptimizerNative.RemapIndexBuffer(finalIndices, null, p_indicesCount, p_remap);

            return Array.ConvertAll(finalIndices, p_i => (int)p_i);
        }

        /// <summary>
        /// Compacts the stream into one element per unique vertex using the remap and copies three
        /// floats per vertex back into Vector3s. The finally block also frees the input stream's
        /// data.
        /// </summary>
        public static Vector3[] RemapVector3Buffer(Stream p_stream, int p_indicesCount, int p_uniqueVertexCount, uint[] p_remap)
        {
            int structSize = (int)p_stream.m_dataSize;
            IntPtr remappedStreamPtr = Marshal.AllocHGlobal(p_uniqueVertexCount * (int)p_stream.m_dataSize);

            try
            {
                MeshOptimizerNative.RemapVertexBuffer(remappedStreamPtr, p_stream.m_dataPtr, p_indicesCount, structSize, p_remap);
                float[] tmpVertices3D = new float[p_uniqueVertexCount * 3];
                Marshal.Copy(remappedStreamPtr, tmpVertices3D, 0, tmpVertices3D.Length);

                Vector3[] vector3Path = new Vector3[p_uniqueVertexCount];
                for (int i = 0; i < p_uniqueVertexCount; i++)
                {
                    int tmpIndex = i * 3;
                    vector3Path[i] = new Vector3(tmpVertices3D[tmpIndex],
                                                                 tmpVertices3D[tmpIndex + 1],
                                                                 tmpVertices3D[tmpIndex + 2]);
                }

                return vector3Path;
            }
            finally
            {
                Marshal.FreeHGlobal(p_stream.m_dataPtr);
                p_stream.m_dataPtr = IntPtr.Zero;
                Marshal.FreeHGlobal(remappedStreamPtr);
            }
        }

        public static Vector2[] RemapVector2Buffer(Stream p_stream, int p_indicesCount, int p_uniqueVertexCount, uint[] p_remap)
        {
            int structSize = (int)p_stream.m_dataSize;
            IntPtr remappedStreamPtr = Marshal.AllocHGlobal(p_uniqueVertexCount * (int)p_stream.m_dataSize);

            try
            {
                MeshOptimizerNative.RemapVertexBuffer(remappedStreamPtr, p_stream.m_dataPtr, p_indicesCount, structSize, p_remap);
                float[] tmpVertices2D = new float[p_uniqueVertexCount * 2];
                Marshal.Copy(remappedStreamPtr, tmpVertices2D, 0, tmpVertices2D.Length);

                Vector2[] vector2Path = new Vector2[p_uniqueVertexCount];
                for (int i = 0; i < p_uniqueVertexCount; i++)
                {
                    int tmpIndex = i * 2;
                    // The Vector3 is converted to Vector2, dropping its zero z.
                    vector2Path[i] = new Vector3(tmpVertices2D[tmpIndex],
                                                                 tmpVertices2D[tmpIndex + 1]);
                }

                return vector2Path;
            }
            finally
            {
                Marshal.FreeHGlobal(p_stream.m_dataPtr);
                p_stream.m_dataPtr = IntPtr.Zero;
                Marshal.FreeHGlobal(remappedStreamPtr);
            }
        }

        /// <summary>
        /// The target index count is a fraction of the input. Example: 3000 indices with a
        /// threshold of 0.2 aim for 600. p_newIndices is sized to the full input, and the returned
        /// count says how many entries are valid. Positions are passed with a 12-byte stride and a
        /// vertex count of the float count divided by 3, and a one-float buffer holding zero is
        /// passed as the final argument.
        /// </summary>
        public static int Simplify(out uint[] p_newIndices, uint[] p_indices, float[] p_vertices, float p_targetError = 0.01F, float p_threshold = 0.2F, uint p_options = 0U)
        {
            int structSize = (Marshal.SizeOf<float>() * 3);

            // Copy array data to unmanaged memory.
            IntPtr skinnedVerticesPtr = Marshal.AllocHGlobal(p_vertices.Length * structSize);
            IntPtr lockedVerticesPtr = Marshal.AllocHGlobal(Marshal.SizeOf<float>());

            try
            {
                Marshal.Copy(p_vertices, 0, skinnedVerticesPtr, p_vertices.Length);
                Marshal.Copy(new float[] { 0.0F }, 0, lockedVerticesPtr, 1);
                long targetIndexCount = (long)(p_indices.Length * p_threshold);

                p_newIndices = new uint[p_indices.Length];

                return (int)MeshOptimizerNative.Simplify(p_newIndices,
                                                         p_indices, p_indices.Length,
                                                         skinnedVerticesPtr, p_vertices.Length / 3, structSize,
                                                         targetIndexCount,
                                                         p_targetError,
                                                         p_options, lockedVerticesPtr);
            }
            finally
            {
                Marshal.FreeHGlobal(skinnedVerticesPtr);
                Marshal.FreeHGlobal(lockedVerticesPtr);
            }
        }

        /// <summary>
        /// The native call writes reordered vertices to the second buffer and returns their count;
        /// that many xyz triples are copied back into p_newVertices. Both unmanaged buffers are
        /// freed before returning.
        /// </summary>
        public static int OptimizeVertexFetch(out float[] p_newVertices, uint[] p_indices, float[] p_vertices)
        {
            int structSize = (Marshal.SizeOf<float>() * 3);

            IntPtr vertexPtr = Marshal.AllocHGlobal(p_vertices.Length * structSize);
            IntPtr newVertexPtr = Marshal.AllocHGlobal(p_vertices.Length * structSize);

            try
            {
                Marshal.Copy(p_vertices, 0, vertexPtr, p_vertices.Length);
                int newVerticesCount = (int)MeshOptimizerNative.OptimizeVertexFetch(newVertexPtr,
                                                                                    p_indices, p_indices.Length,
                                                                                    vertexPtr, p_vertices.Length, structSize);

                p_newVertices = new float[newVerticesCount * 3];
                Marshal.Copy(newVertexPtr, p_newVertices, 0, p_newVertices.Length);

                return newVerticesCount;
            }
            finally
            {
                Marshal.FreeHGlobal(vertexPtr);
                Marshal.FreeHGlobal(newVertexPtr);
            }
        }
    }
}
