using System;
using System.Runtime.InteropServices;

namespace cysario.unity.octopcl.bindings
{
    /// <summary>
    /// The camera an octree or octree server manager chooses its visible nodes for. The pose is in
    /// the tree's frame, relative to the octree origin, with the quaternion in x, y, z, w order.
    /// </summary>
    public class ViewFrustum
    {
        [DllImport(Octopcl.Library, EntryPoint = "octopcl_view_frustum_set_camera_intrinsics")] public static extern void set_camera_intrinsics(IntPtr manager, float field_of_view, float aspect);
        [DllImport(Octopcl.Library, EntryPoint = "octopcl_view_frustum_set_camera_orthographic")] public static extern void set_camera_orthographic(IntPtr manager, bool orthographic);
        [DllImport(Octopcl.Library, EntryPoint = "octopcl_view_frustum_set_camera_orthographic_size")] public static extern void set_camera_orthographic_size(IntPtr manager, float size);
        [DllImport(Octopcl.Library, EntryPoint = "octopcl_view_frustum_set_camera_clip_plane")] public static extern void set_camera_clip_plane(IntPtr manager, float near, float far);
        [DllImport(Octopcl.Library, EntryPoint = "octopcl_view_frustum_set_camera_pixel_size")] public static extern void set_camera_pixel_size(IntPtr manager, int height, int width);
        [DllImport(Octopcl.Library, EntryPoint = "octopcl_view_frustum_set_camera_position")] public static extern void set_camera_position(IntPtr manager, float x, float y, float z, float qx, float qy, float qz, float qw);
    }
}
