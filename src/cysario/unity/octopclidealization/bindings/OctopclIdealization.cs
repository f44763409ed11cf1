/*
 * Declares the P/Invoke entry points of the native octopclidealization library, mapping each
 * managed name through EntryPoint to an export with the octopclideal_ prefix. Every call except
 * creation takes the handle that create_idealization_manager returns. Callers use them in order:
 * create, set one data source, compute a primitive, mesh it into a numbered slot, read that slot's
 * counts, copy vertices and triangles into caller-allocated buffers, and finally delete. The
 * compute functions return a bool marshaled as the default four-byte value and write their results
 * through ref floats.
 */
using System.Runtime.InteropServices;

namespace cysario.unity.octopclidealization.bindings
{
    /// <summary>
    /// Holds only static extern declarations; the runtime binds each export on its first call.
    /// </summary>
    public class OctopclIdealization
    {
        #region public members

        #region general

        [DllImport("octopclidealization", EntryPoint = "octopclideal_create_idealization_manager")]
        public static extern System.IntPtr create_idealization_manager();

        /// <summary>
        /// Components reset their field to IntPtr.Zero after this call, so the same handle is not
        /// passed twice.
        /// </summary>
        [DllImport("octopclidealization", EntryPoint = "octopclideal_delete_idealization_manager")]
        public static extern void delete_idealization_manager(System.IntPtr manager);

        /// <summary>
        /// The second handle belongs to the source component, and only its pointer crosses over.
        /// </summary>
        [DllImport("octopclidealization", EntryPoint = "octopclideal_set_pointcloud")]
        public static extern void set_point_cloud(System.IntPtr manager, System.IntPtr pointcloud_manager);

        /// <summary>
        /// resolution comes from OctreeMaxResolution, while set_point_cloud takes none.
        /// </summary>
        [DllImport("octopclidealization", EntryPoint = "octopclideal_set_octree")]
        public static extern void set_octree(System.IntPtr manager, System.IntPtr octree_manager, float resolution);

        [DllImport("octopclidealization", EntryPoint = "octopclideal_set_octree_server")]
        public static extern void set_octree_server(System.IntPtr manager, System.IntPtr octree_server_manager, float resolution);

        // Plane
        [DllImport("octopclidealization", EntryPoint = "octopclideal_compute_plane_idealization")]
        public static extern bool compute_plane_idealization(System.IntPtr manager,
            float plane_distance_threshold, ref float a, ref float b, ref float c, ref float d, ref float fitness);

        /// <summary>
        /// contour_type is the int value of the caller's CONTOUR_TYPE enum, which starts at 1.
        /// </summary>
        [DllImport("octopclidealization", EntryPoint = "octopclideal_mesh_plane")]
        public static extern void mesh_plane(System.IntPtr manager, int mesh_id, float resolution, int contour_type);

        // Cylinder
        [DllImport("octopclidealization", EntryPoint = "octopclideal_compute_cylinder_idealization")]
        public static extern bool compute_cylinder_idealization(System.IntPtr manager,
            float cylinder_distance_threshold, ref float cx, ref float cy, ref float cz, 
            ref float ax, ref float ay, ref float az, ref float radius, ref float fitness
            );

        [DllImport("octopclidealization", EntryPoint = "octopclideal_mesh_cylinder")]
        public static extern void mesh_cylinder(System.IntPtr manager, int mesh_id, float resolution, int contour_type);

        // Sphere
        [DllImport("octopclidealization", EntryPoint = "octopclideal_compute_sphere_idealization")]
        public static extern bool compute_sphere_idealization(System.IntPtr manager,
            float sphere_distance_threshold, ref float cx, ref float cy, ref float cz, ref float r, ref float fitness);

        [DllImport("octopclidealization", EntryPoint = "octopclideal_mesh_sphere")]
        public static extern void mesh_sphere(System.IntPtr manager, int mesh_id, float resolution, int contour_type);

        // Meshes
        [DllImport("octopclidealization", EntryPoint = "octopclideal_get_nb_vertex")]
        public static extern uint get_nb_vertex(System.IntPtr manager, int mesh_id);

        /// <summary>
        /// vertices must point to pinned memory for get_nb_vertex Vector3 values, which is three
        /// floats per vertex.
        /// </summary>
        [DllImport("octopclidealization", EntryPoint = "octopclideal_get_mesh_vertices")]
        public static extern void get_mesh_vertices(System.IntPtr manager, int mesh_id, System.IntPtr vertices);

        [DllImport("octopclidealization", EntryPoint = "octopclideal_get_nb_triangles")]
        public static extern uint get_nb_triangles(System.IntPtr manager, int mesh_id);

        /// <summary>
        /// triangles must point to pinned memory for three ints per triangle counted by
        /// get_nb_triangles; 4 triangles need 12 ints.
        /// </summary>
        [DllImport("octopclidealization", EntryPoint = "octopclideal_get_mesh_triangles")]
        public static extern void get_mesh_triangles(System.IntPtr manager, int mesh_id, System.IntPtr triangles);

        #endregion

        #endregion
    }
}
