/*
 * Serves an octree stored in a database file through a native manager whose handle every call
 * takes first, and load_file reports success as a bool. Bounds, field flags, keys, sub cloud
 * sizes, points, normals and visibility go through the same octopcl_octree_* entry points that
 * Octree binds, so those native functions take this manager's handle too. Colours are handled
 * differently: node_get_pc_colors returns what set_display has chosen, and set_custom_colormap
 * supplies the stops for a custom map.
 */
using System;
using System.Runtime.InteropServices;

namespace cysario.unity.octopcl.bindings
{
    /// <summary>
    /// An octree served from a database file (.db) by the native library. Bounds and nodes read as
    /// an Octree's; the nodes' colours follow the field chosen by set_display. Selections and
    /// distances that change the points are written back to the file.
    /// </summary>
    public class OctreeServer
    {
        [DllImport(Octopcl.Library, EntryPoint = "octopcl_create_octree_server_manager")] public static extern IntPtr create_manager();
        [DllImport(Octopcl.Library, EntryPoint = "octopcl_delete_octree_server_manager")] public static extern void delete_manager(IntPtr manager);
        /// <summary>
        /// The filename marshals as a null-terminated ANSI string and the result as a 4-byte BOOL,
        /// the DllImport defaults.
        /// </summary>
        [DllImport(Octopcl.Library, EntryPoint = "octopcl_octree_server_load_file")] public static extern bool load_file(IntPtr manager, string filename);

        /// <summary>
        /// Rewrites the database without the points that selections have removed.
        /// </summary>
        [DllImport(Octopcl.Library, EntryPoint = "octopcl_octree_server_vacuum")] public static extern void vacuum(IntPtr manager);

        /// <summary>
        /// Bounds come back through ref floats as in Octree: extend is one float and pc_extend
        /// three, one per axis.
        /// </summary>
        [DllImport(Octopcl.Library, EntryPoint = "octopcl_octree_origin")] public static extern void origin(IntPtr manager, ref float x, ref float y, ref float z);
        [DllImport(Octopcl.Library, EntryPoint = "octopcl_octree_top")] public static extern void top(IntPtr manager, ref float x, ref float y, ref float z);
        [DllImport(Octopcl.Library, EntryPoint = "octopcl_octree_extend")] public static extern float extend(IntPtr manager);
        [DllImport(Octopcl.Library, EntryPoint = "octopcl_octree_pc_origin")] public static extern void pc_origin(IntPtr manager, ref float x, ref float y, ref float z);
        [DllImport(Octopcl.Library, EntryPoint = "octopcl_octree_pc_top")] public static extern void pc_top(IntPtr manager, ref float x, ref float y, ref float z);
        [DllImport(Octopcl.Library, EntryPoint = "octopcl_octree_pc_extend")] public static extern void pc_extend(IntPtr manager, ref float x, ref float y, ref float z);
        [DllImport(Octopcl.Library, EntryPoint = "octopcl_octree_get_size")] public static extern UInt64 get_size(IntPtr manager);
        [DllImport(Octopcl.Library, EntryPoint = "octopcl_octree_has_normal_field")] public static extern bool has_normal_field(IntPtr manager);
        [DllImport(Octopcl.Library, EntryPoint = "octopcl_octree_has_distance_field")] public static extern bool has_distance_field(IntPtr manager);
        [DllImport(Octopcl.Library, EntryPoint = "octopcl_octree_has_ambient_field")] public static extern bool has_ambient_field(IntPtr manager);

        /// <summary>
        /// field is the integer value of Field, colormap of COLORMAP.
        /// </summary>
        [DllImport(Octopcl.Library, EntryPoint = "octopcl_octree_server_set_display")]
        public static extern void set_display(IntPtr manager, int field, int colormap, float min_distance, float max_distance, bool limited_colormap, float min_scalar, float max_scalar);

        /// <summary>
        /// Stops of four floats each: position, r, g, b; used by the CUSTOM colour map.
        /// </summary>
        [DllImport(Octopcl.Library, EntryPoint = "octopcl_octree_server_set_custom_colormap")] public static extern void set_custom_colormap(IntPtr manager, int nb_colors, IntPtr colormap);

        /// <summary>
        /// Picks nodes within point_budget for the camera set through ViewFrustum on this manager;
        /// is_visible_node then answers per key with an int.
        /// </summary>
        [DllImport(Octopcl.Library, EntryPoint = "octopcl_octree_build_visibility")] public static extern void build_visibility(IntPtr manager, int point_budget, float min_projected_size);
        [DllImport(Octopcl.Library, EntryPoint = "octopcl_octree_is_visible_node")] public static extern int is_visible_node(IntPtr manager, UInt64 key);
        /// <summary>
        /// get_keys writes get_nb_keys UInt64 keys, 8 bytes each, into a caller buffer.
        /// </summary>
        [DllImport(Octopcl.Library, EntryPoint = "octopcl_octree_get_nb_keys")] public static extern UInt32 get_nb_keys(IntPtr manager);
        [DllImport(Octopcl.Library, EntryPoint = "octopcl_octree_get_keys")] public static extern void get_keys(IntPtr manager, IntPtr keys);
        [DllImport(Octopcl.Library, EntryPoint = "octopcl_octree_node_get_nb_pc")] public static extern UInt32 node_get_nb_pc(IntPtr manager, UInt64 key);
        /// <summary>
        /// Gives the size of sub cloud id, from 0 to node_get_nb_pc - 1, which sizes the buffers of
        /// the point, normal and colour readers below.
        /// </summary>
        [DllImport(Octopcl.Library, EntryPoint = "octopcl_octree_node_get_pc_size")] public static extern UInt32 node_get_pc_size(IntPtr manager, UInt64 key, int id);
        [DllImport(Octopcl.Library, EntryPoint = "octopcl_octree_node_get_pc_point")] public static extern void node_get_pc_point(IntPtr manager, UInt64 key, int id, IntPtr points);
        [DllImport(Octopcl.Library, EntryPoint = "octopcl_octree_node_get_pc_normal")] public static extern void node_get_pc_normal(IntPtr manager, UInt64 key, int id, IntPtr normals);
        /// <summary>
        /// Colours follow the last set_display. Under the CUSTOM map they come from the stops of
        /// set_custom_colormap, four floats each, so nb_colors 3 needs a 12-float colormap buffer,
        /// for example a stop at position 0.5 followed by its r, g, b.
        /// </summary>
        [DllImport(Octopcl.Library, EntryPoint = "octopcl_octree_server_node_get_pc_colors")] public static extern void node_get_pc_colors(IntPtr manager, UInt64 key, int id, IntPtr colors);
    }
}
