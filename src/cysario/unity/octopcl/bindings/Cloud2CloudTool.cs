using System;
using System.Runtime.InteropServices;

namespace cysario.unity.octopcl.bindings
{
    /// <summary>
    /// Distance from each point of the cloud in slot 1 to the nearest point of the cloud in slot 0,
    /// both placed in the world by their poses; the distances become the distance field of the
    /// slot 1 cloud. The statistics read that field.
    /// </summary>
    public class Cloud2CloudTool
    {
        [DllImport(Octopcl.Library, EntryPoint = "octopcl_create_cloud2cloud_manager")] public static extern IntPtr create_manager();
        [DllImport(Octopcl.Library, EntryPoint = "octopcl_delete_cloud2cloud_manager")] public static extern void delete_manager(IntPtr manager);
        [DllImport(Octopcl.Library, EntryPoint = "octopcl_cloud2cloud_set_pointcloud")] public static extern void setPointCloud(IntPtr manager, IntPtr pointcloud, int slot);
        [DllImport(Octopcl.Library, EntryPoint = "octopcl_cloud2cloud_set_pointcloud")] public static extern void setOctree(IntPtr manager, IntPtr octree, int slot);
        [DllImport(Octopcl.Library, EntryPoint = "octopcl_cloud2cloud_set_pointcloud")] public static extern void setOctreeServer(IntPtr manager, IntPtr octree_server, int slot);
        [DllImport(Octopcl.Library, EntryPoint = "octopcl_cloud2cloud_init")] public static extern void init(IntPtr manager, float grid_size_lod, float grid_size_interpolate);

        /// <summary>
        /// A non-zero octree_server is measured in place of the slot 1 cloud.
        /// </summary>
        [DllImport(Octopcl.Library, EntryPoint = "octopcl_cloud2cloud_distance")]
        public static extern void distance(IntPtr manager, IntPtr octree_server,
                                           float x1, float y1, float z1, float qx1, float qy1, float qz1, float qw1,
                                           float x2, float y2, float z2, float qx2, float qy2, float qz2, float qw2);
        [DllImport(Octopcl.Library, EntryPoint = "octopcl_cloud2cloud_report")] public static extern void report(IntPtr manager, ref float min, ref float max, ref float mean, ref float variance);

        /// <summary>
        /// Point counts in nb_classes equal classes from the minimum to the maximum distance.
        /// </summary>
        [DllImport(Octopcl.Library, EntryPoint = "octopcl_cloud2cloud_histogram")] public static extern void histogram(IntPtr manager, int nb_classes, IntPtr histogram);

        /// <summary>
        /// Percentage (0 to 100) of the slot 1 points whose distance is at most the threshold.
        /// </summary>
        [DllImport(Octopcl.Library, EntryPoint = "octopcl_cloud2cloud_percentage_points_distance_below_threshold")] public static extern void percentage_points_distance_below_threshold(IntPtr manager, float threshold, ref float percentage);

        /// <summary>
        /// The distance field of the slot 1 cloud at a world point: the mean over its points within
        /// grid_size, else the value of its nearest point.
        /// </summary>
        [DllImport(Octopcl.Library, EntryPoint = "octopcl_cloud2cloud_get_distance_at_point")]
        public static extern float get_distance_at_point(IntPtr manager, float x, float y, float z, float grid_size, float px, float py, float pz, float qx, float qy, float qz, float qw);
    }
}
