/*
 * Unity component that runs a native convex decomposition on the object referenced by pointcloud
 * and turns the result into child meshes. Init discards any previous native handle, creates a new
 * one with create or async_create depending on async, and removes an earlier convexes child. Run
 * chooses the native entry point from the source component that pointcloud carries and from
 * nested. IsFinished and Progress query the handle, and ImportConvexes builds one child object per
 * hull. OnDestroy releases the handle.
 */
using System;
using UnityEngine;
using UnityEngine.Rendering;
using cysario.unity.octopcl.bindings;

namespace cysario.unity
{
  public class OctopclConvexDecomposition : MonoBehaviour
  {
    [SerializeField] [HideInInspector] public static string convex_name = "convexes";
    private System.IntPtr manager;

    
    /// <summary>
    /// Must carry an OctopclPointCloud, OctopclTree or OctopclTreeServer component for Run to do
    /// anything; Init does nothing while it is null.
    /// </summary>
    [SerializeField] public GameObject pointcloud;

    [SerializeField] [HideInInspector] public Material material;


    /// <summary>
    /// These settings are passed straight to the native run calls. maxDepth reaches only the octree
    /// variants, and dividingFactor only the nested ones. The non-nested octree_run receives no
    /// resolution or maxConvexes. nbNeighbours and stdDeviation travel alongside outlierRemoval.
    /// </summary>
    [SerializeField] public bool      outlierRemoval = false;
    [SerializeField] public bool      async = true;
    [SerializeField] public int       maxDepth = 3;
    [SerializeField] public int       resolution = 256;
    [SerializeField] public int       maxConvexes = 64;
    [SerializeField] public bool      nested = true;
    [SerializeField] public int       dividingFactor = 2;
    [SerializeField] public int       nbNeighbours = 50;
    [SerializeField] public float     stdDeviation = 1.0f;



    public IntPtr Manager
    {
      get
      {
        return manager;
      }
    }

    public void Awake()
    {
    }

    /// <summary>
    /// Ties the native handle's lifetime to the component; Init deletes a previous handle itself
    /// before creating a new one.
    /// </summary>
    public void OnDestroy()
    {
      if (manager != IntPtr.Zero)
      {
        ConvexDecomposition.delete(manager);
      }
    }

    /// <summary>
    /// Initialize
    /// </summary>
    public void Init()
    {
      // Returning here leaves any existing handle and previously imported hulls in place.
      if (pointcloud == null) return;

      if (manager != System.IntPtr.Zero)
      {
        ConvexDecomposition.delete(manager);
        manager = System.IntPtr.Zero;
      }

      if (manager == System.IntPtr.Zero)
      {
        if (!async)
          manager = ConvexDecomposition.create();
        else
          manager = ConvexDecomposition.async_create();
      }
      
      if (material == null)
        material = new Material(Shader.Find("Custom/DoubleSidedSurfaceShader"));

      // Removes hulls from an earlier import so ImportConvexes does not add a second convexes
      // child; DestroyImmediate takes effect at once, also in edit mode.
      Transform convexes = gameObject.transform.Find(convex_name);
      if (convexes != null)
      {
        DestroyImmediate(convexes.gameObject);
      }
    }

    /// <summary>
    /// Uses the handle created by Init. The three component checks are independent, so an object
    /// carrying several source types runs the decomposition once per type on the same handle.
    /// </summary>
    public void Run()
    {
      if (pointcloud.GetComponent<OctopclPointCloud>() != null)
      {
        OctopclPointCloud cloud = pointcloud.GetComponent<OctopclPointCloud>();
        // The point cloud is exported only when it has no native manager yet, whereas an
        // OctopclTree below is re-exported on every Run and an OctopclTreeServer is used as is.
        if (cloud.Manager == System.IntPtr.Zero)
        {
          cloud.ExportPointCloud();
        }

        if(!nested)
          ConvexDecomposition.run(Manager, cloud.Manager, resolution, maxConvexes, outlierRemoval, nbNeighbours, stdDeviation);
        else
          ConvexDecomposition.run_nested(Manager, cloud.Manager, resolution, maxConvexes, dividingFactor, outlierRemoval, nbNeighbours, stdDeviation);
      }

      if (pointcloud.GetComponent<OctopclTree>() != null)
      {
        OctopclTree tree = pointcloud.GetComponent<OctopclTree>();
        tree.ExportOctree();
        tree.ExportNodes();
        if(!nested)
          ConvexDecomposition.octree_run(Manager, tree.Manager, maxDepth, outlierRemoval, nbNeighbours, stdDeviation);
        else
          ConvexDecomposition.octree_run_nested(Manager, tree.Manager, maxDepth, resolution, maxConvexes, dividingFactor, outlierRemoval, nbNeighbours, stdDeviation);
      }

      if (pointcloud.GetComponent<OctopclTreeServer>() != null)
      {
        OctopclTreeServer tree = pointcloud.GetComponent<OctopclTreeServer>();
        if(!nested)
          ConvexDecomposition.octree_server_run(Manager, tree.Manager, maxDepth, resolution, maxConvexes, outlierRemoval, nbNeighbours, stdDeviation);
        else
          ConvexDecomposition.octree_server_run_nested(Manager, tree.Manager, maxDepth, resolution, maxConvexes, dividingFactor, outlierRemoval, nbNeighbours, stdDeviation);
      }
    }
    
    public bool IsFinished()
    {
      return ConvexDecomposition.is_finished(manager);
    }

    public float Progress()
    {
      return ConvexDecomposition.progress(manager);
    }

    /// <summary>
    /// Reads the hulls that Run produced on the handle. Each hull becomes a child named convex_i
    /// with an identity local transform, so the hulls stay in this object's local frame, and all of
    /// them share one material.
    /// </summary>
    public void ImportConvexes()
    {
      GameObject convexes = new GameObject(convex_name);
      convexes.transform.parent = gameObject.transform;
      convexes.name = convex_name;
      convexes.transform.localPosition = Vector3.zero;
      convexes.transform.localRotation = Quaternion.identity;
      convexes.transform.localScale = Vector3.one;

      int nbConvexes = ConvexDecomposition.nbConvexes(this.Manager);
      for (int i = 0; i < nbConvexes; i++)
      {
        GameObject hull = new GameObject { transform = { parent = convexes.transform } };
        hull.name = "convex_" + i.ToString();
        hull.transform.localPosition = Vector3.zero;
        hull.transform.localRotation = Quaternion.identity;
        hull.transform.localScale = Vector3.one;
      
        MeshFilter meshfilter = hull.AddComponent<MeshFilter>();
        Mesh mesh = new Mesh();
        // fillMesh frees the native buffers it read for hull i, so the Mesh holds the copied
        // vertex and index data.
        ConvexDecomposition.fillMesh(manager, i, ref mesh);
        meshfilter.sharedMesh = mesh;
      
        MeshRenderer meshrenderer = hull.AddComponent<MeshRenderer>();
        meshrenderer.sharedMaterial = material;
        meshrenderer.receiveShadows = false;
      }
    }

  } //class OctopclConvexDecomposition
} //namespace cysario.unity
