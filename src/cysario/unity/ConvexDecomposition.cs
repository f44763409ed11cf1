/*
 * Declares P/Invoke entry points into the native octopclvhacd library, which builds, runs and
 * queries a convex decomposition held behind an opaque handle, and converts one resulting hull
 * into a Unity Mesh. A handle comes from create or async_create and is passed, together with a
 * data-source manager handle, to one of the run variants. It is then read through nbConvexes and
 * fillMesh, and released with delete. is_finished and progress query the same handle.
 */
using System;
using System.Runtime.InteropServices;
using UnityEngine;
using UnityEngine.Rendering;

namespace cysario.unity
{
  namespace octopcl
  {
    namespace bindings
    {
      public class ConvexDecomposition
      {
        /// <summary>
        /// Returns an opaque native handle that the run, query and delete calls take as their first
        /// argument.
        /// </summary>
        [DllImport("octopclvhacd", EntryPoint = "octopclvhacd_create_convex_decomposition")]
        public static extern IntPtr create();

        [DllImport("octopclvhacd", EntryPoint = "octopclvhacd_delete_convex_decomposition")]
        public static extern void delete(IntPtr vhacd);

        /// <summary>
        /// Argument order and types must match the native entry point exactly, since P/Invoke
        /// marshals by position; the nested variants add a factor argument and the octree variants
        /// take max_depth.
        /// </summary>
        [DllImport("octopclvhacd", EntryPoint = "octopclvhacd_run")]
        public static extern void run(IntPtr vhacd, IntPtr manager, int resolution, int max_hulls, bool outlier_removal, int nn, float stddev_mult);
        
        [DllImport("octopclvhacd", EntryPoint = "octopclvhacd_run_nested")]
        public static extern void run_nested(IntPtr vhacd, IntPtr manager, int resolution, int max_hulls, int factor, bool outlier_removal, int nn, float stddev_mult);

        [DllImport("octopclvhacd", EntryPoint = "octopclvhacd_octree_run")]
        public static extern void octree_run(IntPtr vhacd, IntPtr manager, int max_depth, bool outlier_removal, int nn, float stddev_mult);
        
        [DllImport("octopclvhacd", EntryPoint = "octopclvhacd_octree_run_nested")]
        public static extern void octree_run_nested(IntPtr vhacd, IntPtr manager, int max_depth, int resolution, int max_hulls, int factor, bool outlier_removal, int nn, float stddev_mult);

        [DllImport("octopclvhacd", EntryPoint = "octopclvhacd_octree_server_run")]
        public static extern void octree_server_run(IntPtr vhacd, IntPtr manager, int max_depth, int resolution, int max_hulls, bool outlier_removal, int nn, float stddev_mult);
        
        [DllImport("octopclvhacd", EntryPoint = "octopclvhacd_octree_server_run_nested")]
        public static extern void octree_server_run_nested(IntPtr vhacd, IntPtr manager, int max_depth, int resolution, int max_hulls, int factor, bool outlier_removal, int nn, float stddev_mult);

        [DllImport("octopclvhacd", EntryPoint = "octopclvhacd_get_nb_convexes")]
        public static extern int nbConvexes(IntPtr vhacd);

        /// <summary>
        /// Stores into tmp_mesh a pointer to a native-allocated UnityMesh for the hull at index;
        /// fillMesh frees that memory after reading it.
        /// </summary>
        [DllImport("octopclvhacd", EntryPoint = "octopclvhacd_get_mesh")]
        unsafe static extern void getMesh(System.IntPtr vhacd, int index, UnityMesh** tmp_mesh);

        [DllImport("octopclvhacd", EntryPoint = "octopclvhacd_async_create_convex_decomposition")]
        public static extern IntPtr async_create();
        
        [DllImport("octopclvhacd", EntryPoint = "octopclvhacd_is_finished")]
        public static extern bool is_finished(IntPtr vhacd);

        [DllImport("octopclvhacd", EntryPoint = "octopclvhacd_progress")]
        public static extern float progress(IntPtr vhacd);

        /// <summary>
        /// Mirrors the native struct field by field; C# structs default to sequential layout, so
        /// reordering or retyping a field shifts every offset read through the pointer.
        /// </summary>
        private struct UnityMesh
        {
          public ulong uid;
          public int vertexCount;
          public System.IntPtr vertices;
          public int triangleCount;
          public System.IntPtr triangles;
        };

        /// <summary>
        /// Copies hull index out of native memory into mesh, then frees the vertex buffer, the
        /// triangle buffer and the struct itself with FreeCoTaskMem.
        /// </summary>
        public static unsafe void fillMesh(System.IntPtr vhacd, int index, ref Mesh mesh)
        {
          UnityMesh* tmp_mesh;
          getMesh(vhacd, index, &tmp_mesh);
          {
            mesh.name = "convex_ " + tmp_mesh->uid;
      
            Vector3[] vertices = new Vector3[tmp_mesh->vertexCount];
            
            float[] coordinates = new float[3];
            for (int i = 0; i < tmp_mesh->vertexCount; ++i)
            {
              // Vertices are packed as three 4-byte floats, a 12-byte stride: vertex 2 starts 24
              // bytes past the base pointer.
              Marshal.Copy(new System.IntPtr(tmp_mesh -> vertices.ToInt64() + i * 3 * 4 ), coordinates, 0, 3);
              // Array elements are variables, so indexing the Vector3 in place updates the stored
              // value rather than a copy.
              vertices[i][0] = coordinates[0];
              vertices[i][1] = coordinates[1];
              vertices[i][2] = coordinates[2];
            }
      
            int[] indices = new int[tmp_mesh->triangleCount * 3];
            for (int i = 0; i < tmp_mesh->triangleCount; ++i)
            {
              // Triangle i occupies three int32 values at byte offsets 12i, 12i+4 and 12i+8; for i
              // = 1 that is 12, 16 and 20.
              indices[i * 3]          = Marshal.ReadInt32(tmp_mesh -> triangles, i * 3 * 4);
              indices[i * 3 + 1]      = Marshal.ReadInt32(tmp_mesh -> triangles, i * 3 * 4 + 4);
              indices[i * 3 + 2]      = Marshal.ReadInt32(tmp_mesh -> triangles, i * 3 * 4 + 8);
            }

            // The index format must be widened before triangles are assigned, since the default
            // 16-bit format cannot address that many vertices.
            if (vertices.Length >= 65534)
              mesh.indexFormat = IndexFormat.UInt32;
            // Vertices go in before triangles because Unity checks the indices against the current
            // vertex count.
            mesh.vertices = vertices;
            mesh.triangles = indices;
            mesh.RecalculateBounds();
            mesh.RecalculateNormals();
      
            // These frees read pointers out of the struct, so they must run before the struct
            // itself is freed below.
            Marshal.FreeCoTaskMem(tmp_mesh -> vertices);
            Marshal.FreeCoTaskMem(tmp_mesh -> triangles);
          }
          Marshal.FreeCoTaskMem((System.IntPtr)tmp_mesh);
        }
      };

    } //namespace bindings
  } //namespace octopcl
} //namespace cysario.unity
