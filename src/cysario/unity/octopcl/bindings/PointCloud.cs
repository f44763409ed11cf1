using System;
using System.Runtime.InteropServices;

namespace cysario.unity.octopcl.bindings
{
    /// <summary>
    /// An in-memory point cloud in the native library. Every getter writes into a buffer sized from
    /// get_size: 3 floats per point for points and normals, 4 bytes for RGBA32 colours, one float
    /// for scalars.
    /// </summary>
    public class PointCloud
    {
        [DllImport(Octopcl.Library, EntryPoint = "octopcl_create_pointcloud_manager")] public static extern IntPtr create_manager();
        [DllImport(Octopcl.Library, EntryPoint = "octopcl_delete_pointcloud_manager")] public static extern void delete_manager(IntPtr manager);
        [DllImport(Octopcl.Library, EntryPoint = "octopcl_pointcloud_is_instantiated")] public static extern bool is_istantiated(IntPtr manager);
        [DllImport(Octopcl.Library, EntryPoint = "octopcl_pointcloud_get_size")] public static extern uint get_size(IntPtr manager);
        [DllImport(Octopcl.Library, EntryPoint = "octopcl_pointcloud_get_points")] public static extern void get_points(IntPtr manager, IntPtr points);
        [DllImport(Octopcl.Library, EntryPoint = "octopcl_pointcloud_has_normals")] public static extern bool has_normals(IntPtr manager);
        [DllImport(Octopcl.Library, EntryPoint = "octopcl_pointcloud_get_normals")] public static extern void get_normals(IntPtr manager, IntPtr normals);
        [DllImport(Octopcl.Library, EntryPoint = "octopcl_pointcloud_has_distance_field")] public static extern bool has_distance_field(IntPtr manager);
        [DllImport(Octopcl.Library, EntryPoint = "octopcl_pointcloud_get_RGBA32")] public static extern void get_RGBA32(IntPtr manager, IntPtr colors);
        [DllImport(Octopcl.Library, EntryPoint = "octopcl_pointcloud_get_scalarfield")] public static extern void get_scalarfield(IntPtr manager, IntPtr scalars);
        [DllImport(Octopcl.Library, EntryPoint = "octopcl_pointcloud_get_scalarfield_min_max")] public static extern void get_scalarfield_min_max(IntPtr manager, ref float min, ref float max);
        [DllImport(Octopcl.Library, EntryPoint = "octopcl_pointcloud_get_scalarRGBA32")] public static extern void get_scalarRGBA32(IntPtr manager, float min_scalar, float max_scalar, IntPtr colors);

        /// <summary>
        /// colormap is the integer value of COLORMAP; points out of [min_distance, max_distance]
        /// take the colour of the nearer end.
        /// </summary>
        [DllImport(Octopcl.Library, EntryPoint = "octopcl_pointcloud_get_distanceRGBA32")] public static extern void get_distanceRGBA32(IntPtr manager, int colormap, float min_distance, float max_distance, bool limited_colormap, IntPtr colors);

        /// <summary>
        /// The colour map is nb_colors stops of four floats each: position, r, g, b.
        /// </summary>
        [DllImport(Octopcl.Library, EntryPoint = "octopcl_pointcloud_get_distanceCustomRGBA32")] public static extern void get_distanceCustomRGBA32(IntPtr manager, float min_distance, float max_distance, bool limited_colormap, int nb_colors, IntPtr colormap, IntPtr colors);

        /// <summary>
        /// Replaces the cloud with nb_points points, their RGBA32 colours and scalars.
        /// </summary>
        [DllImport(Octopcl.Library, EntryPoint = "octopcl_pointcloud_import")] public static extern void import_pc(IntPtr manager, uint nb_points, IntPtr points, IntPtr colors, IntPtr scalars);
        [DllImport(Octopcl.Library, EntryPoint = "octopcl_pointcloud_import_normals")] public static extern void import_normals(IntPtr manager, uint nb_points, IntPtr normals);
    }
}
