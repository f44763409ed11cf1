/*
 * Tests clouds against meshes in a native scene whose handle every call takes first. Clouds enter
 * by UID from an octree handle, a local file, or a file at a remote end point with a realm. Meshes
 * enter by UID with their arrays and a scale. Poses are set apart from the data, so a moving mesh
 * or cloud only needs set_mesh_position or set_octree_position before the next update.
 * is_intersected then reads a pair that was flagged through set_intersection_query.
 */
using System;
using System.Runtime.InteropServices;

namespace cysario.unity.octopcl.bindings
{
    /// <summary>
    /// Clouds and meshes keyed by caller-chosen UIDs. After update, a queried cloud-mesh pair
    /// intersects when at least min_point_intersected points of the cloud lie within resolution of
    /// the mesh.
    /// </summary>
    public class InterferenceScene
    {
        [DllImport(Octopcl.Library, EntryPoint = "octopcl_create_interference_scene_manager")] public static extern IntPtr create_scene_manager();
        [DllImport(Octopcl.Library, EntryPoint = "octopcl_delete_interference_scene_manager")] public static extern void delete_scene_manager(IntPtr manager);
        /// <summary>
        /// With resolution 0.05 and min_point_intersected 10, a pair whose cloud has 9 points
        /// within 0.05 of the mesh is not intersected, and a tenth such point makes it intersected.
        /// </summary>
        [DllImport(Octopcl.Library, EntryPoint = "octopcl_interference_scene_set_params")] public static extern void set_params(IntPtr manager, float resolution, int min_point_intersected);
        [DllImport(Octopcl.Library, EntryPoint = "octopcl_interference_scene_add_octree")] public static extern void add_octree(IntPtr manager, int octreeUID, IntPtr octree);
        /// <summary>
        /// The file names, end point and realm marshal as null-terminated ANSI strings, the
        /// DllImport default.
        /// </summary>
        [DllImport(Octopcl.Library, EntryPoint = "octopcl_interference_scene_add_octree_server")] public static extern void add_octree_server(IntPtr manager, int octreeUID, string filename);
        [DllImport(Octopcl.Library, EntryPoint = "octopcl_interference_scene_add_octree_server_wan")] public static extern void add_octree_server_wan(IntPtr manager, int octreeUID, string filename, string end_point, string realm);

        /// <summary>
        /// The mesh is scaled here; its pose comes from set_mesh_position.
        /// </summary>
        [DllImport(Octopcl.Library, EntryPoint = "octopcl_interference_scene_add_mesh")]
        public static extern void add_mesh(IntPtr manager, int meshUID, int nb_vertices, IntPtr vertices, int nb_triangles, IntPtr triangles, float sx, float sy, float sz);
        [DllImport(Octopcl.Library, EntryPoint = "octopcl_interference_scene_set_intersection_query")] public static extern void set_intersection_query(IntPtr manager, int octreeUID, int meshUID, bool query);
        /// <summary>
        /// The pose is a position x, y, z and a rotation quaternion in qx, qy, qz, qw order, the
        /// same layout set_octree_position takes.
        /// </summary>
        [DllImport(Octopcl.Library, EntryPoint = "octopcl_interference_scene_set_mesh_position")] public static extern void set_mesh_position(IntPtr manager, int meshUID, float x, float y, float z, float qx, float qy, float qz, float qw);
        [DllImport(Octopcl.Library, EntryPoint = "octopcl_interference_scene_set_octree_position")] public static extern void set_octree_position(IntPtr manager, int octreeUID, float x, float y, float z, float qx, float qy, float qz, float qw);
        [DllImport(Octopcl.Library, EntryPoint = "octopcl_interference_scene_update")] public static extern void update(IntPtr manager);
        [DllImport(Octopcl.Library, EntryPoint = "octopcl_interference_scene_is_intersected")] public static extern bool is_intersected(IntPtr manager, int octreeUID, int meshUID);
    }
}
