using System;
using System.Runtime.InteropServices;

namespace cysario.unity.octopcl.bindings
{
    /// <summary>
    /// A box given by its origin and top corners in its own frame, placed in the cloud's frame at a
    /// position and rotation. crop copies the points inside into another manager (or database file
    /// for a server); remove deletes them in place.
    /// </summary>
    public class BoxSelection
    {
        [DllImport(Octopcl.Library, EntryPoint = "octopcl_create_box_selection")] public static extern IntPtr create_box();
        [DllImport(Octopcl.Library, EntryPoint = "octopcl_delete_box_selection")] public static extern void delete_box(IntPtr box);
        [DllImport(Octopcl.Library, EntryPoint = "octopcl_box_selection_set_box")]
        public static extern void set_box(IntPtr box, float origin_x, float origin_y, float origin_z, float top_x, float top_y, float top_z,
                                          float x, float y, float z, float qx, float qy, float qz, float qw);

        [DllImport(Octopcl.Library, EntryPoint = "octopcl_box_selection_crop")] public static extern void crop(IntPtr dst_pointcloud, IntPtr src_pointcloud, IntPtr box);
        [DllImport(Octopcl.Library, EntryPoint = "octopcl_box_selection_octree_crop")] public static extern void octree_crop(IntPtr dst_octree, IntPtr src_octree, IntPtr box);
        [DllImport(Octopcl.Library, EntryPoint = "octopcl_box_selection_server_crop")] public static extern void server_crop(string filename, IntPtr src_server, IntPtr box);
        [DllImport(Octopcl.Library, EntryPoint = "octopcl_box_selection_remove_points")] public static extern void remove_points(IntPtr pointcloud, IntPtr box);
        [DllImport(Octopcl.Library, EntryPoint = "octopcl_box_selection_octree_remove_points")] public static extern void octree_remove_points(IntPtr octree, IntPtr box);
        [DllImport(Octopcl.Library, EntryPoint = "octopcl_box_selection_server_remove_points")] public static extern void server_remove_points(IntPtr server, IntPtr box);
    }
}
