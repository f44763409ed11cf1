/*
 * Declares the managed entry points into the native octopclregistration library, each mapped by
 * DllImport to an exported symbol. Every registration call takes an opaque manager handle from
 * create_registration_manager, which is later released with delete_registration_manager. Source
 * and target poses go in as a position plus an x, y, z, w quaternion. The computed correction
 * comes back through seven ref floats: a translation and a rotation quaternion. The octree
 * variants take no cloud handles, so setOctree or setOctreeServer must first bind both roles on
 * the same manager.
 */
using System.Runtime.InteropServices;
using System;

namespace cysario.unity.octopclregistration.bindings
{

public class OctopclRegistration
{
    public struct SelectedPoints
    {
      public int nb_points;
      public IntPtr points_index;
    }

    /******** Registration functions ********/
    [DllImport ("octopclregistration", EntryPoint = "octocpclregist_create_registration_manager")]
    public static extern IntPtr create_registration_manager();

    /// <summary>
    /// Releases the native manager, after which the handle must not be used again. The callers
    /// shown reset their field to IntPtr.Zero right after this call.
    /// </summary>
    [DllImport("octopclregistration", EntryPoint = "octocpclregist_delete_registration_manager")]
    public static extern void delete_registration_manager(IntPtr registration_manager);

    /// <summary>
    /// Returns nothing, so the ref outputs are the only result, and method is an integer code. The
    /// global registration caller seeds qw with 1 so that an untouched output stays the identity
    /// rotation.
    /// </summary>
    [DllImport("octopclregistration", EntryPoint = "octocpclregist_compute_global_registration")]
    public static extern void compute_global_registration(
      IntPtr registrationManager,
      IntPtr managerSource,
      IntPtr managerTarget,
      float source_x, float source_y, float source_z,
      float source_qx, float source_qy, float source_qz, float source_qw,
      float target_x, float target_y, float target_z,
      float target_qx, float target_qy, float target_qz, float target_qw,
      int method,
      float voxel_size,
      ref float tx, ref float ty, ref float tz,
      ref float qx, ref float qy, ref float qz, ref float qw);

    /// <summary>
    /// Returns a bool. Both manager handles come from point cloud components that callers export
    /// just before this call.
    /// </summary>
    [DllImport("octopclregistration", EntryPoint = "octocpclregist_compute_icp")]
    public static extern bool compute_icp(
      IntPtr registrationManager,
      IntPtr managerSource,
      IntPtr managerTarget,
      float source_x, float source_y, float source_z,
      float source_qx, float source_qy, float source_qz, float source_qw,
      float target_x, float target_y, float target_z,
      float target_qx, float target_qy, float target_qz, float target_qw,
      int type,
      float MaxCorrespondanceDistance,
      float NormalNeighborHoodDistance,
      float VoxelSize,
      ref float tx, ref float ty, ref float tz,
      ref float qx, ref float qy, ref float qz, ref float qw);


    /// <summary>
    /// octreeRole picks the side being bound: callers pass 0 for source and 1 for target.
    /// </summary>
    [DllImport("octopclregistration", EntryPoint = "octocpclregist_set_octree")]
    public static extern void setOctree(IntPtr registration_manager, IntPtr octreeManager, int octreeRole);

    /// <summary>
    /// Uses the same role codes as setOctree, but binds an octree server handle instead of a local
    /// octree.
    /// </summary>
    [DllImport("octopclregistration", EntryPoint = "octocpclregist_set_octree_server")]
    public static extern void setOctreeServer(IntPtr registration_manager,  IntPtr octreeServerManager, int octreeRole);

    /// <summary>
    /// Takes no octree handles of its own and works on whatever was bound to this manager for roles
    /// 0 and 1.
    /// </summary>
    [DllImport("octopclregistration", EntryPoint = "octocpclregist_compute_icp_octree_octree")]
    public static extern bool compute_icp_octree_octree(
      IntPtr registrationManager,
      float source_x, float source_y, float source_z,
      float source_qx, float source_qy, float source_qz, float source_qw,
      float target_x, float target_y, float target_z,
      float target_qx, float target_qy, float target_qz, float target_qw,
      int type,
      float MaxCorrespondanceDistance,
      float NormalNeighborHoodDistance,
      float VoxelSize,
      ref float tx, ref float ty, ref float tz,
      ref float qx, ref float qy, ref float qz, ref float qw);

    [DllImport("octopclregistration", EntryPoint = "octocpclregist_compute_global_registration_octree_octree")]
    public static extern void compute_global_registration_octree_octree(
      IntPtr registrationManager,
      float source_x, float source_y, float source_z,
      float source_qx, float source_qy, float source_qz, float source_qw,
      float target_x, float target_y, float target_z,
      float target_qx, float target_qy, float target_qz, float target_qw,
      int method,
      float voxel_size,
      ref float tx, ref float ty, ref float tz,
      ref float qx, ref float qy, ref float qz, ref float qw);

    /// <summary>
    /// Binds a source and a target point cloud manager, in that order, to the registration manager.
    /// </summary>
    [DllImport ("octopclregistration", EntryPoint = "octocpclregist_set_point_clouds")]
    public static extern void set_point_clouds(IntPtr registrationManager, IntPtr pointCloudManagerSrc, IntPtr pointCloudManagerTarget);

    /// <summary>
    /// Takes a ray given by origin and direction, a sphere radius and a pose. The center comes back
    /// through three ref floats.
    /// </summary>
    [DllImport("octopclregistration", EntryPoint = "octocpclregist_compute_sphere_center")]
    public static extern bool compute_sphere_center(
      IntPtr registration_manager, bool is_source,
      float origin_x, float origin_y, float origin_z,
      float direction_x, float direction_y, float direction_z,
      float sphereradius,
      float x, float y, float z,
      float qx, float qy, float qz, float qw,
      ref float sphereCenterx, ref float sphereCentery, ref float sphereCenterz);

    /// <summary>
    /// Callers pin Vector3 arrays, so each coords pointer addresses packed x, y, z float triples,
    /// and each count is the number of points. Callers apply the outputs only when this returns
    /// true.
    /// </summary>
    [DllImport("octopclregistration", EntryPoint = "octocpclregist_compute_rigid_transformation")]
    public static extern bool compute_rigid_transformation(
      IntPtr registration_manager, int nbPointsSource, IntPtr coords_source, int nbPointsTarget, IntPtr coords_target,
      ref float tx, ref float ty, ref float tz, ref float qx, ref float qy, ref float qz, ref float qw);
}

}
