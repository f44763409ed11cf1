/*
 * Thin P/Invoke bindings to the native octopcl library, driven through opaque IntPtr handles: each
 * create_* call returns a handle that the caller owns and must later pass to the matching
 * delete_*, since the garbage collector never frees native memory. RaycastScene answers one ray or
 * polyline per call. RaycastSceneManager is built on a scene handle: queries are stored per UID,
 * raycast takes only the manager, and hit reads each result back by that UID. The wrappers flatten
 * Vector3 values into floats, pin arrays for the length of a call and repack returned floats into
 * RaycastHit.
 */
using System;
using System.Runtime.InteropServices;
using UnityEngine;

namespace cysario.unity.octopcl.bindings
{
    /// <summary>
    /// Every crop and remove call takes a source handle, a distance-selection handle and a dmin to
    /// dmax range; the plain and octree variants take a dst handle, while the server variants take
    /// a filename in its place.
    /// </summary>
    public class DistanceSelection
    {
        /* Selections: distance */
        [DllImport("octopcl", EntryPoint = "octopcl_create_distance_selection")] public static extern IntPtr create_distance_selection();
        /// <summary>
        /// Release each handle from create_distance_selection exactly once here; using it
        /// afterwards hands the native side a dangling pointer.
        /// </summary>
        [DllImport("octopcl", EntryPoint = "octopcl_delete_distance_selection")] public static extern void delete_distance_selection(IntPtr distance_selection);

        [DllImport("octopcl", EntryPoint = "octopcl_distance_crop")]
        public static extern void octopcl_distance_crop(IntPtr dst, IntPtr src, IntPtr distance, float dmin, float dmax);

        [DllImport("octopcl", EntryPoint = "octopcl_octree_distance_crop")]
        public static extern void octopcl_octree_distance_crop(IntPtr dst, IntPtr src, IntPtr distance, float dmin, float dmax);

        /// <summary>
        /// The managed name drops the _file suffix of the native symbol; the filename is marshaled
        /// with the P/Invoke default, as a null-terminated ANSI copy that lives only for the call.
        /// </summary>
        [DllImport("octopcl", EntryPoint = "octopcl_server_distance_crop_file")]
        public static extern void octopcl_server_distance_crop(string filename, IntPtr src, IntPtr distance, float dmin, float dmax);

        [DllImport("octopcl", EntryPoint = "octopcl_distance_remove")]
        public static extern void octopcl_distance_remove(IntPtr dst, IntPtr src, IntPtr distance, float dmin, float dmax);

        [DllImport("octopcl", EntryPoint = "octopcl_octree_distance_remove")]
        public static extern void octopcl_octree_distance_remove(IntPtr dst, IntPtr src, IntPtr distance, float dmin, float dmax);

        [DllImport("octopcl", EntryPoint = "octopcl_server_distance_remove_file")]
        public static extern void octopcl_server_distance_remove(string filename, IntPtr src, IntPtr distance, float dmin, float dmax);
    }
}

namespace cysario.unity.octopcl.bindings
{
    public class RaycastScene
    {
        [DllImport("octopcl", EntryPoint = "octopcl_create_raycast_scene")] public static extern IntPtr create_scene();
        [DllImport("octopcl", EntryPoint = "octopcl_delete_raycast_scene")] public static extern void delete_scene(IntPtr scene);
        [DllImport("octopcl", EntryPoint = "octopcl_raycast_scene_set_resolution")] public static extern void set_resolution(IntPtr scene, float resolution);
        /// <summary>
        /// octreeUID is the caller's key for the octree within the scene: remove_octree and
        /// set_octree_position address it by the same number, and raycast passes it back by ref.
        /// </summary>
        [DllImport("octopcl", EntryPoint = "octopcl_raycast_scene_add_octree")] public static extern void add_octree(IntPtr scene, int octreeUID, IntPtr octree);
        [DllImport("octopcl", EntryPoint = "octopcl_raycast_scene_add_octree_server")] public static extern void add_octree_server(IntPtr scene, int octreeUID, string filename);
        [DllImport("octopcl", EntryPoint = "octopcl_raycast_scene_add_octree_wan")] public static extern void add_octree_wan(IntPtr scene, int octreeUID, string filename, string end_point, string realm);
        [DllImport("octopcl", EntryPoint = "octopcl_raycast_scene_remove_octree")] public static extern void remove_octree(IntPtr scene, int octreeUID);
        /// <summary>
        /// Pose is a translation x, y, z followed by quaternion components in qx, qy, qz, qw order,
        /// so a Unity Quaternion maps field for field.
        /// </summary>
        [DllImport("octopcl", EntryPoint = "octopcl_raycast_scene_set_octree_position")] public static extern void set_octree_position(IntPtr scene, int octreeUID, float x, float y, float z, float qx, float qy, float qz, float qw);

        /// <summary>
        /// The bool return uses default P/Invoke marshaling as a 4-byte BOOL, so the native
        /// function must return a 32-bit value for the result to be read correctly.
        /// </summary>
        [DllImport("octopcl", EntryPoint = "octopcl_raycast_scene_raycast")]
        private static extern bool _raycast(IntPtr scene, float o_x, float o_y, float o_z, float d_x, float d_y, float d_z, float max_dist, ref int octreeUID, ref float hit_x, ref float hit_y, ref float hit_z, ref float hit_nx, ref float hit_ny, ref float hit_nz, ref float hit_dist);

        [DllImport("octopcl", EntryPoint = "octopcl_raycast_scene_raycast_polyline")]
        private static extern bool _raycast_polyline(IntPtr scene, int nb_points, IntPtr points, float max_dist, ref int octreeUID, ref float hit_x, ref float hit_y, ref float hit_z, ref float hit_nx, ref float hit_ny, ref float hit_nz, ref float hit_dist);

        /// <summary>
        /// Sends the query as seven floats and collects the hit through seven ref locals; octreeUID
        /// goes in with its current value and comes back with whatever the native side wrote.
        /// hitInfo is filled whether or not res is true, and its transform field is never set, so
        /// it stays null.
        /// </summary>
        public static bool raycast(IntPtr scene, Vector3 origin, Vector3 direction, out RaycastHit hitInfo, ref int octreeUID, float maxDistance)
        {
            hitInfo = new RaycastHit();
            // Locals start at zero because ref arguments must be definitely assigned; if the
            // native side leaves them untouched on a miss, hitInfo reads back a zero point, normal
            // and distance.
            float hx = 0, hy = 0, hz = 0, nx = 0, ny = 0, nz = 0, hd = 0;
            bool res = _raycast(scene,
                                origin.x, origin.y, origin.z,
                                direction.x, direction.y, direction.z,
                                maxDistance,
                                ref octreeUID,
                                ref hx, ref hy, ref hz, ref nx, ref ny, ref nz, ref hd);

            hitInfo.point = new Vector3(hx, hy, hz);
            hitInfo.normal = new Vector3(nx, ny, nz);
            hitInfo.distance = hd;
            return res;
        }

        public static bool raycast_polyline(IntPtr scene, Vector3[] polyline, out RaycastHit hitInfo, ref int octreeUID, float maxDistance)
        {
            hitInfo = new RaycastHit();
            float hx = 0, hy = 0, hz = 0, nx = 0, ny = 0, nz = 0, hd = 0;

            // Pinning keeps the garbage collector from moving the array while native code reads
            // it; Vector3 is three sequential floats, so a 4-point polyline arrives as 12
            // contiguous floats with nb_points = 4.
            GCHandle pinnedArray = GCHandle.Alloc(polyline, GCHandleType.Pinned);
            bool res = _raycast_polyline(scene, polyline.Length, pinnedArray.AddrOfPinnedObject(),
                                maxDistance,
                                ref octreeUID,
                                ref hx, ref hy, ref hz, ref nx, ref ny, ref nz, ref hd);
            // The handle is freed only after the native call returns, so the native side must not
            // keep the pointer; an unfreed handle would leave the array pinned for good.
            pinnedArray.Free();

            hitInfo.point = new Vector3(hx, hy, hz);
            hitInfo.normal = new Vector3(nx, ny, nz);
            hitInfo.distance = hd;
            return res;
        }
    }
}

namespace cysario.unity.octopcl.bindings
{
    public class RaycastSceneManager
    {
        [DllImport("octopcl", EntryPoint = "octopcl_create_raycast_manager")] public static extern IntPtr create_manager(IntPtr scene);
        [DllImport("octopcl", EntryPoint = "octopcl_delete_raycast_manager")] public static extern void delete_manager(IntPtr manager);
        [DllImport("octopcl", EntryPoint = "octopcl_raycast_manager_set_resolution")] public static extern void set_resolution(IntPtr manager, float resolution);
        [DllImport("octopcl", EntryPoint = "octopcl_raycast_manager_start")] public static extern void start(IntPtr manager);
        [DllImport("octopcl", EntryPoint = "octopcl_raycast_manager_stop")] public static extern void stop(IntPtr manager);
        [DllImport("octopcl", EntryPoint = "octopcl_raycast_manager_pause")] public static extern void pause(IntPtr manager);
        [DllImport("octopcl", EntryPoint = "octopcl_raycast_manager_resume")] public static extern void resume(IntPtr manager);
        [DllImport("octopcl", EntryPoint = "octopcl_raycast_manager_add_octree")] public static extern void add_octree(IntPtr manager, int octreeUID, IntPtr octree);
        [DllImport("octopcl", EntryPoint = "octopcl_raycast_manager_add_octree_server")] public static extern void add_octree_server(IntPtr manager, int octreeUID, string filename);
        [DllImport("octopcl", EntryPoint = "octopcl_raycast_manager_add_octree_wan")] public static extern void add_octree_wan(IntPtr manager, int octreeUID, string filename, string end_point, string realm);
        [DllImport("octopcl", EntryPoint = "octopcl_raycast_manager_remove_octree")] public static extern void remove_octree(IntPtr manager, int octreeUID);
        [DllImport("octopcl", EntryPoint = "octopcl_raycast_manager_set_octree_position")] public static extern void set_octree_position(IntPtr manager, int octreeUID, float x, float y, float z, float qx, float qy, float qz, float qw);

        [DllImport("octopcl", EntryPoint = "octopcl_raycast_manager_set_ray")]
        private static extern void _set_ray(IntPtr manager, int UID, float o_x, float o_y, float o_z, float d_x, float d_y, float d_z, float max_dist);

        [DllImport("octopcl", EntryPoint = "octopcl_raycast_manager_set_polyline")]
        private static extern bool _set_polyline(IntPtr manager, int UID, int nb_points, IntPtr points, float max_dist);

        /// <summary>
        /// Takes only the manager handle, so the queries it runs are the ones stored under UIDs by
        /// set_ray and set_polyline; results are read afterwards through hit, one UID at a time.
        /// </summary>
        [DllImport("octopcl", EntryPoint = "octopcl_raycast_manager_raycast")] public static extern bool raycast(IntPtr manager);

        [DllImport("octopcl", EntryPoint = "octopcl_raycast_manager_get_hit")]
        private static extern bool _get_hit(IntPtr manager, int UID, ref int octreeUID, ref float hit_x, ref float hit_y, ref float hit_z, ref float hit_nx, ref float hit_ny, ref float hit_nz, ref float hit_dist);

        /// <summary>
        /// Flattens origin and direction into the six floats the native call expects; UID is the
        /// key that is later passed to hit to read this ray's result.
        /// </summary>
        public static void set_ray(IntPtr manager, int UID, Vector3 origin, Vector3 direction, float max_dist)
        {
            _set_ray(manager, UID, origin.x, origin.y, origin.z, direction.x, direction.y, direction.z, max_dist);
        }

        /// <summary>
        /// Pins the array in the same way as raycast_polyline, three floats per point and only for
        /// the call; the bool result of _set_polyline is not passed on to the caller.
        /// </summary>
        public static void set_polyline(IntPtr manager, int UID, Vector3[] polyline, float max_dist)
        {
            GCHandle pinnedArray = GCHandle.Alloc(polyline, GCHandleType.Pinned);
            _set_polyline(manager, UID, polyline.Length, pinnedArray.AddrOfPinnedObject(),
                        max_dist);
            pinnedArray.Free();
        }

        /// <summary>
        /// Reads back the result stored for UID and unpacks the seven floats into hitInfo whether
        /// or not res is true; transform is left null, and octreeUID is passed by ref as in
        /// RaycastScene.raycast.
        /// </summary>
        public static bool hit(IntPtr manager, int UID, out RaycastHit hitInfo, ref int octreeUID)
        {
            hitInfo = new RaycastHit();
            float hx = 0, hy = 0, hz = 0, nx = 0, ny = 0, nz = 0, hd = 0;
            bool res = _get_hit(manager, UID, ref octreeUID, ref hx, ref hy, ref hz, ref nx, ref ny, ref nz, ref hd);

            hitInfo.point = new Vector3(hx, hy, hz);
            hitInfo.normal = new Vector3(nx, ny, nz);
            hitInfo.distance = hd;
            return res;
        }
    }
}

namespace cysario.unity.octopcl.bindings
{
    /// <summary>
    /// Both compute calls take the same parameters and differ only in the second handle, an
    /// in-memory octree manager or an octree server manager.
    /// </summary>
    public class AmbientOcclusion
    {
        [DllImport("octopcl", EntryPoint = "octopcl_create_ambient_occlusion_manager")] public static extern IntPtr create_ambient_occlusion_manager();
        [DllImport("octopcl", EntryPoint = "octopcl_delete_ambient_occlusion_manager")] public static extern void delete_ambient_occlusion_manager(IntPtr manager);

        /// <summary>
        /// xup, yup, zup give an up vector as three floats; hemispherical is marshaled by default
        /// as a 4-byte BOOL, so the native signature must take a 32-bit flag there.
        /// </summary>
        [DllImport("octopcl", EntryPoint = "octopcl_ambient_occlusion_manager_compute_octree")]
        public static extern void compute_octree(IntPtr manager, IntPtr octree_manager,
                                                 float xup, float yup, float zup,
                                                 bool hemispherical, float grid_size_raytrace, float grid_size_normals,
                                                 int N, float dmax_aoc);

        [DllImport("octopcl", EntryPoint = "octopcl_ambient_occlusion_manager_compute_octree_server")]
        public static extern void compute_octree_server(IntPtr manager, IntPtr octree_server_manager,
                                                        float xup, float yup, float zup,
                                                        bool hemispherical, float grid_size_raytrace, float grid_size_normals,
                                                        int N, float dmax_aoc);
    }
}

namespace cysario.unity.octopcl.bindings
{
    /// <summary>
    /// Meshes are added to a manager handle with add_mesh and emptied with clear; each voxelize
    /// call takes the same handle plus a point cloud handle, an octree handle or a database
    /// filename.
    /// </summary>
    public class OctopclVoxelization
    {
        [DllImport("octopcl", EntryPoint = "octopclvoxel_create_voxelization_manager")] public static extern IntPtr create_voxelization_manager();
        [DllImport("octopcl", EntryPoint = "octopclvoxel_delete_voxelization_manager")] public static extern void delete_voxelization_manager(IntPtr voxelization_manager);
        [DllImport("octopcl", EntryPoint = "octopclvoxel_clear")] public static extern void clear(IntPtr voxelization_manager);

        /// <summary>
        /// There is no managed wrapper here, so the caller must pin or allocate the vertex and
        /// triangle buffers and pass their counts; the transform follows as position, quaternion
        /// qx..qw, then per-axis scale sx, sy, sz.
        /// </summary>
        [DllImport("octopcl", EntryPoint = "octopclvoxel_add_mesh")]
        public static extern void add_mesh(IntPtr voxelization_manager, int nb_vertices, IntPtr vertices, int nb_triangles, IntPtr triangles,
               float x, float y, float z, float qx, float qy, float qz, float qw, float sx, float sy, float sz);

        /// <summary>
        /// nb_voxels_per_axis and chunk_size go straight through as ints with no managed checks;
        /// all three voxelize calls share them and differ only in their source argument.
        /// </summary>
        [DllImport("octopcl", EntryPoint = "octopclvoxel_voxelize_point_cloud")] public static extern void voxelize_pointcloud(IntPtr voxelization_manager, IntPtr pointcloud_manager, int nb_voxels_per_axis, int chunk_size);
        [DllImport("octopcl", EntryPoint = "octopclvoxel_voxelize_octree")] public static extern void voxelize_octree(IntPtr voxelization_manager, IntPtr octree_manager, int nb_voxels_per_axis, int chunk_size);
        [DllImport("octopcl", EntryPoint = "octopclvoxel_voxelize_octree_server")] public static extern void voxelize_octree_server(IntPtr voxelization_manager, string db_filenmae, int nb_voxels_per_axis, int chunk_size);
    }
}
