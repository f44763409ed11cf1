/*
 * Crop builds a new GameObject holding the points of pointcloud whose distance field lies between
 * the OctopclFields _min_distance and _max_distance. It copies the source's parent and local
 * transform so the result overlays the source. Point cloud, octree and tree server sources are
 * each checked separately, and each one present writes its own result component onto the new
 * object. One native selection handle is created per call and deleted on both exit paths.
 */
using System;
using UnityEngine;
using cysario.unity.octopcl.bindings;
using static cysario.unity.octopcl.bindings.Octopcl;
using System.IO;

namespace cysario.unity
{
    /// <summary>
    /// Crops a point cloud source to extract all the points having distance field lover than a distance field upper.  
    /// </summary>
    [ExecuteInEditMode]
    public class OctopclDistanceCrop : MonoBehaviour
    {
        [SerializeField]
        public GameObject pointcloud;

        [SerializeField]
        public string export_path; //Only used to crop remote file

        public void Crop(string name)
        {

            // Deleted before the early return and again at the end of the method.
            IntPtr crop_manager = DistanceSelection.create_distance_selection();
            OctopclFields fields = pointcloud.GetComponent<OctopclFields>();

            // Without a distance field, nothing is created and no GameObject is added.
            if (!fields.IsFieldAvailable(Field.Distance))
            {
                Debug.Log("Point cloud has no distance field !");
                DistanceSelection.delete_distance_selection(crop_manager);
                return;
            }

            GameObject go = new GameObject(name);
            go.transform.parent = pointcloud.transform.parent;
            go.transform.localPosition = pointcloud.transform.localPosition;
            go.transform.localRotation = pointcloud.transform.localRotation;
            go.transform.localScale = pointcloud.transform.localScale;


            OctopclPointCloud pc = pointcloud.GetComponent<OctopclPointCloud>();

            if (pc != null)
            {
                OctopclPointCloud result = go.AddComponent<OctopclPointCloud>();
                // The new object's appearance is read and its material updated before the crop.
                OctopclSimpleAppearance appearance = go.GetComponent<OctopclSimpleAppearance>();
                appearance.UpdateMaterial();

                // Initialize comes first so result.Manager exists for the native crop, and the
                // import then brings the cropped points back into the component.
                result.Initialize();
                DistanceSelection.octopcl_distance_crop(result.Manager, pc.Manager, crop_manager, fields._min_distance, fields._max_distance);
                result.ImportPointCloud();
            }

            OctopclTree tree = pointcloud.GetComponent<OctopclTree>();
            if (tree != null)
            {
                OctopclTree result = go.AddComponent<OctopclTree>();
                OctopclAppearance appearance = go.GetComponent<OctopclAppearance>();
                appearance.UpdateMaterial();

                result.Initialize();
                DistanceSelection.octopcl_octree_distance_crop(result.Manager, tree.Manager, crop_manager, fields._min_distance, fields._max_distance);
                result.ImportOctree();
            }

            OctopclTreeServer tree_server = pointcloud.GetComponent<OctopclTreeServer>();
            if (tree_server != null)
            {
                // An empty export_path is derived from the server file, so "scan.db" becomes
                // "scan_crop.db". The value is kept in the field, so later crops reuse it.
                if (String.IsNullOrEmpty(export_path))
                {
                    export_path = tree_server.filePath;
                    String last_ext = System.IO.Path.GetExtension(export_path);
                    export_path = export_path.Substring(0, export_path.Length - last_ext.Length);
                    export_path += "_crop.db";
                }

                // The server crop writes its output to export_path, and a new OctopclTreeServer
                // then loads that file.
                DistanceSelection.octopcl_server_distance_crop(export_path, tree_server.Manager, crop_manager, fields._min_distance, fields._max_distance);

                OctopclTreeServer result = go.AddComponent<OctopclTreeServer>();
                result.filePath = export_path;
                result.Initialize();
                result.LoadFile();
            }

            DistanceSelection.delete_distance_selection(crop_manager);
        }
    }
}
