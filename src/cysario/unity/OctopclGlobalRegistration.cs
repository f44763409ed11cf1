using System;
using UnityEngine;
using cysario.unity.octopclregistration.bindings;

namespace cysario.unity
{


[ExecuteInEditMode]
public class OctopclGlobalRegistration : UnityEngine.MonoBehaviour
{
    public enum GlobalRegistrationMethod
    {
        Super4PCs  = 0,
        Ransac     = 1,
        Fast       = 2,
    };

    public enum ICPType
    {
        Point2Point = 0,
        Point2Plane = 1,
        ColoredPoint2Plane = 2
    };

    enum OctreeRole
    {
        eSource = 0,
        eTarget = 1
    };

    [SerializeField]
    public GlobalRegistrationMethod globalRegistrationRethod = GlobalRegistrationMethod.Fast;
    [SerializeField]
    public ICPType ICPtype = ICPType.Point2Plane;
    [SerializeField]
    public float MaxCorrespondanceDistance = 1.0f;
    [SerializeField]
    public float NormalNeighborHoodDistance = 0.25f;
    [SerializeField]
    public float GridSize = 1.0f;
    [SerializeField]
    public UnityEngine.GameObject Source = null;
    [SerializeField]
    public UnityEngine.GameObject Target = null;
    [SerializeField]
    public bool ICPOnly = false;

    private UnityEngine.GameObject PreviousSource;
    private UnityEngine.GameObject PreviousTarget;

    private IntPtr registration_manager;

    public void Awake()
    {
        if (registration_manager != IntPtr.Zero)
        { OctopclRegistration.delete_registration_manager(registration_manager); }
        registration_manager = OctopclRegistration.create_registration_manager();

        PreviousSource = Source;
        PreviousTarget = Target;
    }

    public void OnDestroy()
    {
        if (registration_manager != IntPtr.Zero)
        {
            OctopclRegistration.delete_registration_manager(registration_manager);
            registration_manager = IntPtr.Zero;
        }
    }

    public void InitDefaultValues()
    {
        if (Source != PreviousSource || Target != PreviousTarget)
        {
            float gridSizeSrc = float.MaxValue;
            if (Source != null)
            {
                gridSizeSrc = 2.0f * GeometryUtils.getGridSize(Source);
                PreviousSource = Source;
            }

            float gridSizeTarget = float.MaxValue;
            if (Target != null)
            {
                gridSizeTarget = 2.0f * GeometryUtils.getGridSize(Target);
                PreviousTarget = Target;
            }

            float gridSize = Math.Min(gridSizeSrc, gridSizeTarget);

            if (gridSize != float.MaxValue)
            {
                GridSize = gridSize;
                NormalNeighborHoodDistance = 4.0f * GridSize;
                MaxCorrespondanceDistance = 4.0f * GridSize;
            }
        }
    }
    public void Compute()
    {
        if (registration_manager == IntPtr.Zero)
        { registration_manager = OctopclRegistration.create_registration_manager(); }

        OctopclPointCloud sourcePC = Source.GetComponent<OctopclPointCloud>();
        OctopclTree sourceOctree = Source.GetComponent<OctopclTree>();
        OctopclTreeServer sourceOctreeServer = Source.GetComponent<OctopclTreeServer>();

        OctopclPointCloud targetPC = Target.GetComponent<OctopclPointCloud>();
        OctopclTree targetOctree = Target.GetComponent<OctopclTree>();
        OctopclTreeServer targetOctreeServer = Target.GetComponent<OctopclTreeServer>();

        float tx = 0;
        float ty = 0;
        float tz = 0;
        float qx = 0;
        float qy = 0;
        float qz = 0;
        float qw = 1;


        float tx_icp = 0;
        float ty_icp = 0;
        float tz_icp = 0;
        float qx_icp = 0;
        float qy_icp = 0;
        float qz_icp = 0;
        float qw_icp = 1;

        float time_start = UnityEngine.Time.realtimeSinceStartup;

        if (sourcePC != null && targetPC != null)
        {
            sourcePC.ExportPointCloud();
            targetPC.ExportPointCloud();

            if (!ICPOnly)
            {
                OctopclRegistration.compute_global_registration(
                    registration_manager, 
                    sourcePC.Manager, targetPC.Manager,
                    Source.transform.position.x, Source.transform.position.y, Source.transform.position.z,
                    Source.transform.rotation.x, Source.transform.rotation.y, Source.transform.rotation.z, Source.transform.rotation.w,
                      Target.transform.position.x, Target.transform.position.y, Target.transform.position.z,
                    Target.transform.rotation.x, Target.transform.rotation.y, Target.transform.rotation.z, Target.transform.rotation.w,
                    (int)globalRegistrationRethod, GridSize,
                    ref tx, ref ty, ref tz,
                    ref qx, ref qy, ref qz, ref qw);

                UnityEngine.Vector3 t = new UnityEngine.Vector3(tx, ty, tz);
                UnityEngine.Quaternion q = new UnityEngine.Quaternion(qx, qy, qz, qw);


                Source.transform.position = q * Source.transform.position + t ;
                Source.transform.rotation = q * Source.transform.rotation;
            }

            OctopclRegistration.compute_icp(
                registration_manager,
                sourcePC.Manager, targetPC.Manager,
                Source.transform.position.x, Source.transform.position.y, Source.transform.position.z,
                Source.transform.rotation.x, Source.transform.rotation.y, Source.transform.rotation.z, Source.transform.rotation.w,
                  Target.transform.position.x, Target.transform.position.y, Target.transform.position.z,
                Target.transform.rotation.x, Target.transform.rotation.y, Target.transform.rotation.z, Target.transform.rotation.w,
                (int)ICPtype, MaxCorrespondanceDistance, NormalNeighborHoodDistance, GridSize,
                ref tx_icp, ref ty_icp, ref tz_icp,
                ref qx_icp, ref qy_icp, ref qz_icp, ref qw_icp);
        }
        else
        {
            if (sourceOctree != null)
            {
                sourceOctree.ExportAll();
                OctopclRegistration.setOctree(registration_manager, sourceOctree.Manager, (int)OctreeRole.eSource);
            }
            else if (sourceOctreeServer != null)
            { OctopclRegistration.setOctreeServer(registration_manager, sourceOctreeServer.Manager, (int)OctreeRole.eSource); }
            else
            {
#if UNITY_EDITOR
                UnityEngine.Debug.LogError("Missing source octree module");
#endif
                return;
            }

            if (targetOctree != null)
            {
                targetOctree.ExportAll();
                OctopclRegistration.setOctree(registration_manager, targetOctree.Manager, (int)OctreeRole.eTarget);
            }
            else if (targetOctreeServer != null)
            { OctopclRegistration.setOctreeServer(registration_manager, targetOctreeServer.Manager, (int)OctreeRole.eTarget); }
            else
            {
#if UNITY_EDITOR
                UnityEngine.Debug.LogError("Missing target octree module");
#endif
                return;
            }

            if (!ICPOnly)
            {

                OctopclRegistration.compute_global_registration_octree_octree(
                    registration_manager,
                    Source.transform.position.x, Source.transform.position.y, Source.transform.position.z,
                    Source.transform.rotation.x, Source.transform.rotation.y, Source.transform.rotation.z, Source.transform.rotation.w,
                      Target.transform.position.x, Target.transform.position.y, Target.transform.position.z,
                    Target.transform.rotation.x, Target.transform.rotation.y, Target.transform.rotation.z, Target.transform.rotation.w,
                    (int)globalRegistrationRethod, GridSize,
                    ref tx, ref ty, ref tz,
                    ref qx, ref qy, ref qz, ref qw);


                UnityEngine.Vector3 t = new UnityEngine.Vector3(tx, ty, tz);
                UnityEngine.Quaternion q = new UnityEngine.Quaternion(qx, qy, qz, qw);


                Source.transform.position = q * Source.transform.position + t;
                Source.transform.rotation = q * Source.transform.rotation;
            }


            OctopclRegistration.compute_icp_octree_octree(
                registration_manager,
                Source.transform.position.x, Source.transform.position.y, Source.transform.position.z,
                Source.transform.rotation.x, Source.transform.rotation.y, Source.transform.rotation.z, Source.transform.rotation.w,
                  Target.transform.position.x, Target.transform.position.y, Target.transform.position.z,
                Target.transform.rotation.x, Target.transform.rotation.y, Target.transform.rotation.z, Target.transform.rotation.w,
                (int)ICPtype, MaxCorrespondanceDistance, NormalNeighborHoodDistance, GridSize,
                ref tx_icp, ref ty_icp, ref tz_icp,
                ref qx_icp, ref qy_icp, ref qz_icp, ref qw_icp);
        }

        UnityEngine.Vector3 t_icp = new UnityEngine.Vector3(tx_icp, ty_icp, tz_icp);
        UnityEngine.Quaternion q_icp = new UnityEngine.Quaternion(qx_icp, qy_icp, qz_icp, qw_icp);

        Source.transform.position = q_icp * Source.transform.position + t_icp;
        Source.transform.rotation = q_icp * Source.transform.rotation;

        float time_stop = UnityEngine.Time.realtimeSinceStartup;

        UnityEngine.Debug.Log("Global registration + ICP computation time: " + (time_stop - time_start) + " s");

        OctopclRegistration.delete_registration_manager(registration_manager);
        registration_manager = IntPtr.Zero;
    }

}
}
