using System;
using System.Runtime.InteropServices;

namespace InteractEditor.Geometry
{
    /// <summary>
    /// Bindings of the meshoptimizer C API (meshopt_* functions) that MeshOptimizerWrapper calls. size_t is bound
    /// as long (64-bit).
    /// </summary>
    internal static class MeshOptimizerNative
    {
        private const string LIBRARY = "meshoptimizer";

        /// <summary>
        /// Fills p_destination (p_vertexCount entries) with the new index of each vertex, binary-identical vertices
        /// in every stream sharing one, and returns the number of unique vertices. p_indices may be null when the
        /// streams are not indexed.
        /// </summary>
        [DllImport(LIBRARY, EntryPoint = "meshopt_generateVertexRemapMulti", CallingConvention = CallingConvention.Cdecl)]
        public static extern long GenerateVertexRemapMulti([Out] uint[] p_destination, uint[] p_indices, long p_indexCount, long p_vertexCount, IntPtr p_streams, long p_streamCount);

        /// <summary>Writes the remapped index buffer; p_indices may be null when the input is not indexed.</summary>
        [DllImport(LIBRARY, EntryPoint = "meshopt_remapIndexBuffer", CallingConvention = CallingConvention.Cdecl)]
        public static extern void RemapIndexBuffer([Out] uint[] p_destination, uint[] p_indices, long p_indexCount, uint[] p_remap);

        /// <summary>Writes the unique vertices of p_vertices (p_vertexCount vertices of p_vertexSize bytes) at their remapped places.</summary>
        [DllImport(LIBRARY, EntryPoint = "meshopt_remapVertexBuffer", CallingConvention = CallingConvention.Cdecl)]
        public static extern void RemapVertexBuffer(IntPtr p_destination, IntPtr p_vertices, long p_vertexCount, long p_vertexSize, uint[] p_remap);

        /// <summary>
        /// Writes a simplified index buffer of at most p_targetIndexCount indices, within p_targetError (relative to the
        /// mesh extents), and returns its index count. p_resultError receives the error reached (may be IntPtr.Zero).
        /// </summary>
        [DllImport(LIBRARY, EntryPoint = "meshopt_simplify", CallingConvention = CallingConvention.Cdecl)]
        public static extern long Simplify([Out] uint[] p_destination, uint[] p_indices, long p_indexCount, IntPtr p_vertexPositions, long p_vertexCount, long p_vertexPositionsStride, long p_targetIndexCount, float p_targetError, uint p_options, IntPtr p_resultError);

        /// <summary>
        /// Writes the vertices the indices use, in their first-use order, rewrites p_indices to match and returns the
        /// number of vertices kept.
        /// </summary>
        [DllImport(LIBRARY, EntryPoint = "meshopt_optimizeVertexFetch", CallingConvention = CallingConvention.Cdecl)]
        public static extern long OptimizeVertexFetch(IntPtr p_destination, [In, Out] uint[] p_indices, long p_indexCount, IntPtr p_vertices, long p_vertexCount, long p_vertexSize);
    }
}
