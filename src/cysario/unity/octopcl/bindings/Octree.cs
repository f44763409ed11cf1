/*
 * Wraps a native octree whose manager handle every call takes first. A tree is declared with
 * import_octree, and its nodes are filled key by key through import_node and import_node_normals.
 * It is read back as bounds, field flags and the list of keys, with each node's sub clouds copied
 * into caller buffers as points, normals, or colours from one of several fields. For drawing,
 * build_visiblity picks nodes for the ViewFrustum camera, and is_visible_node and
 * get_visible_hierarchy report that choice.
 */
using System;
using System.Runtime.InteropServices;

namespace cysario.unity.octopcl.bindings
{
    /// <summary>
    /// An octree in the native library. Nodes are named by keys; a node's points come in sub clouds
    /// (id 0 to node_get_nb_pc - 1) and are given relative to the octree origin.
    /// </summary>
    public class Octree
    {
        [DllImport(Octopcl.Library, EntryPoint = "octopcl_create_octree_manager")] public static extern IntPtr create_manager();
        [DllImport(Octopcl.Library, EntryPoint = "octopcl_delete_octree_manager")] public static extern void delete_manager(IntPtr manager);

        /// <summary>
        /// origin and top each come back through three ref floats; extend returns one float, while
        /// pc_extend fills three, one per axis.
        /// </summary>
        [DllImport(Octopcl.Library, EntryPoint = "octopcl_octree_origin")] public static extern void origin(IntPtr manager, ref float x, ref float y, ref float z);
        [DllImport(Octopcl.Library, EntryPoint = "octopcl_octree_top")] public static extern void top(IntPtr manager, ref float x, ref float y, ref float z);
        [DllImport(Octopcl.Library, EntryPoint = "octopcl_octree_extend")] public static extern float extend(IntPtr manager);
        [DllImport(Octopcl.Library, EntryPoint = "octopcl_octree_pc_origin")] public static extern void pc_origin(IntPtr manager, ref float x, ref float y, ref float z);
        [DllImport(Octopcl.Library, EntryPoint = "octopcl_octree_pc_top")] public static extern void pc_top(IntPtr manager, ref float x, ref float y, ref float z);
        [DllImport(Octopcl.Library, EntryPoint = "octopcl_octree_pc_extend")] public static extern void pc_extend(IntPtr manager, ref float x, ref float y, ref float z);
        [DllImport(Octopcl.Library, EntryPoint = "octopcl_octree_get_size")] public static extern UInt64 get_size(IntPtr manager);

        [DllImport(Octopcl.Library, EntryPoint = "octopcl_octree_has_normal_field")] public static extern bool has_normal_field(IntPtr manager);
        /// <summary>
        /// has_normals is asked per key, while has_normal_field is asked once for the whole tree,
        /// so a single node can be tested before its normals are read with node_get_pc_normal.
        /// </summary>
        [DllImport(Octopcl.Library, EntryPoint = "octopcl_octree_has_normals")] public static extern bool has_normals(IntPtr manager, UInt64 key);
        [DllImport(Octopcl.Library, EntryPoint = "octopcl_octree_has_distance_field")] public static extern bool has_distance_field(IntPtr manager);
        [DllImport(Octopcl.Library, EntryPoint = "octopcl_octree_has_ambient_field")] public static extern bool has_ambient_field(IntPtr manager);
        /// <summary>
        /// Gives the scalar field's range through two ref floats, one source for the min_scalar and
        /// max_scalar that node_get_pc_scalarRGBA32 and import_octree take.
        /// </summary>
        [DllImport(Octopcl.Library, EntryPoint = "octopcl_octree_get_scalarfield_min_max")] public static extern void get_scalarfield_min_max(IntPtr manager, ref float min, ref float max);

        [DllImport(Octopcl.Library, EntryPoint = "octopcl_octree_get_nb_keys")] public static extern UInt32 get_nb_keys(IntPtr manager);
        /// <summary>
        /// Writes get_nb_keys keys as UInt64 values, the type every key argument here has, so the
        /// buffer takes 8 bytes per key: 1000 keys need 8000 bytes.
        /// </summary>
        [DllImport(Octopcl.Library, EntryPoint = "octopcl_octree_get_keys")] public static extern void get_keys(IntPtr manager, IntPtr keys);
        [DllImport(Octopcl.Library, EntryPoint = "octopcl_octree_node_get_nb_pc")] public static extern UInt32 node_get_nb_pc(IntPtr manager, UInt64 key);
        /// <summary>
        /// Gives the point count of sub cloud id, for id from 0 to node_get_nb_pc - 1, and sizes
        /// the per-sub-cloud buffers of the readers that follow. node_get_pc_scalar covers the
        /// whole node, so its buffer holds the sum: sub clouds of 100 and 50 points need 150
        /// scalars, with those of sub cloud 1 starting at index 100.
        /// </summary>
        [DllImport(Octopcl.Library, EntryPoint = "octopcl_octree_node_get_pc_size")] public static extern UInt32 node_get_pc_size(IntPtr manager, UInt64 key, int id);
        [DllImport(Octopcl.Library, EntryPoint = "octopcl_octree_node_get_pc_point")] public static extern void node_get_pc_point(IntPtr manager, UInt64 key, int id, IntPtr points);
        [DllImport(Octopcl.Library, EntryPoint = "octopcl_octree_node_get_pc_normal")] public static extern void node_get_pc_normal(IntPtr manager, UInt64 key, int id, IntPtr normals);
        [DllImport(Octopcl.Library, EntryPoint = "octopcl_octree_node_get_pc_RGBA32")] public static extern void node_get_pc_RGBA32(IntPtr manager, UInt64 key, int id, IntPtr colors);
        [DllImport(Octopcl.Library, EntryPoint = "octopcl_octree_node_get_pc_ambientRGBA32")] public static extern void node_get_pc_ambientRGBA32(IntPtr manager, UInt64 key, int id, IntPtr colors);
        [DllImport(Octopcl.Library, EntryPoint = "octopcl_octree_node_get_pc_scalarRGBA32")] public static extern void node_get_pc_scalarRGBA32(IntPtr manager, UInt64 key, int id, float min_scalar, float max_scalar, IntPtr colors);
        /// <summary>
        /// colormap is an int code and limited_colormap a 4-byte BOOL, while min_distance and
        /// max_distance give the distance range. The custom variant takes nb_colors stops from a
        /// caller buffer in place of the code.
        /// </summary>
        [DllImport(Octopcl.Library, EntryPoint = "octopcl_octree_node_get_pc_distanceRGBA32")] public static extern void node_get_pc_distanceRGBA32(IntPtr manager, UInt64 key, int id, int colormap, float min_distance, float max_distance, bool limited_colormap, IntPtr colors);
        [DllImport(Octopcl.Library, EntryPoint = "octopcl_octree_node_get_pc_distanceCustomRGBA32")] public static extern void node_get_pc_distanceCustomRGBA32(IntPtr manager, UInt64 key, int id, float min_distance, float max_distance, bool limited_colormap, int nb_colors, IntPtr colormap, IntPtr colors);

        /// <summary>
        /// Scalars of the whole node, all its sub clouds in order.
        /// </summary>
        [DllImport(Octopcl.Library, EntryPoint = "octopcl_octree_node_get_pc_scalar")] public static extern void node_get_pc_scalar(IntPtr manager, UInt64 key, IntPtr scalars);
        /// <summary>
        /// Takes only a key, so it acts on the node as a whole rather than on one sub cloud id.
        /// </summary>
        [DllImport(Octopcl.Library, EntryPoint = "octopcl_octree_node_free_pc")] public static extern void node_free_pc(IntPtr manager, UInt64 key);

        /// <summary>
        /// Four floats: the node's centre, relative to the octree origin, and one edge length.
        /// </summary>
        [DllImport(Octopcl.Library, EntryPoint = "octopcl_octree_get_aabb")] public static extern void get_aabb(IntPtr manager, UInt64 key, IntPtr aabb);

        /// <summary>
        /// Declares the octree and the point count of each key (UInt64 arrays of nb_keys); the
        /// nodes are then filled with import_node.
        /// </summary>
        [DllImport(Octopcl.Library, EntryPoint = "octopcl_octree_import_octree")]
        public static extern void import_octree(IntPtr manager, float origin_x, float origin_y, float origin_z, float extend, float min_scalar, float max_scalar, int nb_keys, IntPtr keys, IntPtr nb_pcs);
        /// <summary>
        /// Fills one key declared by import_octree with nb_points points, colours and scalars from
        /// three caller buffers; normals come separately through import_node_normals with the same
        /// key.
        /// </summary>
        [DllImport(Octopcl.Library, EntryPoint = "octopcl_octree_import_node")] public static extern void import_node(IntPtr manager, UInt64 key, UInt32 nb_points, IntPtr points, IntPtr colors, IntPtr scalars);
        [DllImport(Octopcl.Library, EntryPoint = "octopcl_octree_import_node_normals")] public static extern void import_node_normals(IntPtr manager, UInt64 key, UInt32 nb_points, IntPtr normals);

        /// <summary>
        /// Chooses the visible nodes for the camera set through ViewFrustum, within point_budget
        /// points.
        /// </summary>
        [DllImport(Octopcl.Library, EntryPoint = "octopcl_octree_build_visibility")] public static extern void build_visiblity(IntPtr manager, int point_budget, float min_projected_size);
        /// <summary>
        /// Returns an int rather than a bool, so the result is compared as a number.
        /// </summary>
        [DllImport(Octopcl.Library, EntryPoint = "octopcl_octree_is_visible_node")] public static extern int is_visible_node(IntPtr manager, UInt64 key);

        /// <summary>
        /// Two floats per node for the shader buffer.
        /// </summary>
        [DllImport(Octopcl.Library, EntryPoint = "octopcl_octree_get_visible_hierarchy")] public static extern void get_visible_hierarchy(IntPtr manager, IntPtr buffer);
    }
}
