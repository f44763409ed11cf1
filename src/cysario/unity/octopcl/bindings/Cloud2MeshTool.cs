/*
 * Computes point-to-mesh distances in a native manager whose handle, from create_manager, is the
 * first argument of every other call. Meshes go in through add_mesh with their vertex and triangle
 * arrays and a pose. The cloud goes in through one of the set methods, and init takes the
 * interpolation grid size. distance then takes the cloud's pose and the signed flag. report and
 * histogram read the results back into caller memory, while get_distance_at_point returns one
 * value directly.
 */
using System;
using System.Runtime.InteropServices;

namespace cysario.unity.octopcl.bindings
{
    /// <summary>
    /// Distance from each point of a cloud to the nearest triangle of the meshes added, all placed
    /// in the world; signed distances are negative behind the triangle. The distances become the
    /// cloud's distance field.
    /// </summary>
    public class Cloud2MeshTool
    {
        /// <summary>
        /// The IntPtr is an opaque native handle that the garbage collector doesn't track, so each
        /// create_manager needs its own delete_manager.
        /// </summary>
        [DllImport(Octopcl.Library, EntryPoint = "octopcl_create_cloud2mesh_manager")] public static extern IntPtr create_manager();
        [DllImport(Octopcl.Library, EntryPoint = "octopcl_delete_cloud2mesh_manager")] public static extern void delete_manager(IntPtr manager);
        [DllImport(Octopcl.Library, EntryPoint = "octopcl_cloud2mesh_clear")] public static extern void clear(IntPtr manager);

        /// <summary>
        /// normals may be zero. The mesh is scaled, rotated then moved.
        /// </summary>
        [DllImport(Octopcl.Library, EntryPoint = "octopcl_cloud2mesh_add_mesh")]
        public static extern void add_mesh(IntPtr manager, int nb_vertices, IntPtr vertices, IntPtr normals, int nb_triangles, IntPtr triangles,
                                           float x, float y, float z, float qx, float qy, float qz, float qw, float sx, float sy, float sz);
        [DllImport(Octopcl.Library, EntryPoint = "octopcl_cloud2mesh_set_pointcloud")] public static extern void setPointCloud(IntPtr manager, IntPtr pointcloud);
        [DllImport(Octopcl.Library, EntryPoint = "octopcl_cloud2mesh_set_pointcloud")] public static extern void setOctree(IntPtr manager, IntPtr octree);
        [DllImport(Octopcl.Library, EntryPoint = "octopcl_cloud2mesh_set_pointcloud")] public static extern void setOctreeServer(IntPtr manager, IntPtr octree_server);
        [DllImport(Octopcl.Library, EntryPoint = "octopcl_cloud2mesh_init")] public static extern void init(IntPtr manager, float grid_size_interpolate);
        /// <summary>
        /// A managed bool marshals by default as a 4-byte Win32 BOOL, which the native parameter
        /// must match; the same holds for every bool parameter and return in these bindings.
        /// </summary>
        [DllImport(Octopcl.Library, EntryPoint = "octopcl_cloud2mesh_distance")]
        public static extern void distance(IntPtr manager, IntPtr octree_server, bool signed_distance, float x, float y, float z, float qx, float qy, float qz, float qw);
        /// <summary>
        /// The four results come back through the ref arguments, and C# requires the caller's
        /// variables to be assigned before they can be passed by ref.
        /// </summary>
        [DllImport(Octopcl.Library, EntryPoint = "octopcl_cloud2mesh_report")] public static extern void report(IntPtr manager, ref float min, ref float max, ref float mean, ref float variance);
        [DllImport(Octopcl.Library, EntryPoint = "octopcl_cloud2mesh_histogram")] public static extern void histogram(IntPtr manager, int nb_classes, IntPtr histogram);
        [DllImport(Octopcl.Library, EntryPoint = "octopcl_cloud2mesh_get_distance_at_point")]
        public static extern float get_distance_at_point(IntPtr manager, float x, float y, float z, float grid_size, float px, float py, float pz, float qx, float qy, float qz, float qw);
    }
}
