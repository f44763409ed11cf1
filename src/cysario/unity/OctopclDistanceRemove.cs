/*
 * Copies the part of a point cloud that passes a distance-range filter into a new sibling
 * GameObject. Remove checks that the source's OctopclFields has a distance field, then creates a
 * named GameObject with the same local transform. For each of OctopclPointCloud, OctopclTree and
 * OctopclTreeServer found on the source, it adds the same component to the new object and runs the
 * matching native removal, passing the fields' min and max distance. A temporary native selection
 * is shared by all three branches and deleted at the end.
 */
using System.IO;
using UnityEngine;
using cysario.unity.octopcl.bindings;

namespace cysario.unity
{
    [ExecuteInEditMode]
    public class OctopclDistanceRemove : MonoBehaviour
    {
        /// <summary>
        /// Source object; it must carry an OctopclFields component, which Remove reads without a
        /// null check.
        /// </summary>
        [SerializeField]
        public GameObject pointcloud;

        /// <summary>
        /// Target database for the server branch; when empty, Remove derives it and stores it here,
        /// so later calls reuse that same path.
        /// </summary>
        [SerializeField]
        public string exportPath;

        public void Remove(string name)
        {
            // Create tmp selection
            var sel = DistanceSelection.create_distance_selection();

            // Fields component
            var fields = pointcloud.GetComponent<OctopclFields>();
            if (!fields.IsFieldAvailable(Field.Distance))
            {
                Debug.Log("Point cloud has no distance field !");
                // The native selection is released on this early exit too, because otherwise only
                // the last line of Remove frees it.
                DistanceSelection.delete_distance_selection(sel);
                return;
            }

            GameObject gameObject = new GameObject(name);
            gameObject.transform.parent = pointcloud.transform.parent;      // root is parent because select remove a part of the cloud point on screen !
            // Copying the local transform under the same parent makes the new cloud line up with
            // the source.
            gameObject.transform.localPosition = pointcloud.transform.localPosition;
            gameObject.transform.localRotation = pointcloud.transform.localRotation;
            gameObject.transform.localScale = pointcloud.transform.localScale;

            // Remove: Process point cloud manager
            var o = pointcloud.GetComponent<OctopclPointCloud>();
            if (o != null)
            {
                var otm = gameObject.AddComponent<OctopclPointCloud>();
                // Assumes adding OctopclPointCloud also puts an OctopclSimpleAppearance on the new
                // object; its material is refreshed before the manager exists.
                gameObject.GetComponent<OctopclSimpleAppearance>().UpdateMaterial();

                // The new manager is created before the native call so it can be filled from the
                // source manager.
                otm.Initialize();
                DistanceSelection.octopcl_distance_remove(otm.Manager, o.Manager, sel, fields._min_distance, fields._max_distance);
                otm.ImportPointCloud();
            }

            // Remove: Process octree manager
            var ot = pointcloud.GetComponent<OctopclTree>();
            if (ot != null)
            {
                var otm = gameObject.AddComponent<OctopclTree>();
                gameObject.GetComponent<OctopclAppearance>().UpdateMaterial();

                otm.Initialize();
                DistanceSelection.octopcl_octree_distance_remove(otm.Manager, ot.Manager, sel, fields._min_distance, fields._max_distance);
                otm.ImportOctree();
            }

            // Remove: Process server manager
            var ots = pointcloud.GetComponent<OctopclTreeServer>();
            if (ots != null)
            {
                // Example: filePath "scans/site.db" has extension ".db", which is cut off and
                // replaced, giving "scans/site_crop.db".
                if(string.IsNullOrEmpty(exportPath))
                {
                    exportPath = ots.filePath;
                    string ext = Path.GetExtension(exportPath);
                    exportPath = exportPath.Substring(0, exportPath.Length - ext.Length);
                    exportPath = exportPath + "_crop.db";
                }

                // Unlike the other branches, the result goes to a file; a new server component
                // then loads that file.
                DistanceSelection.octopcl_server_distance_remove(exportPath, ots.Manager, sel, fields._min_distance, fields._max_distance);

                //Add new server to isolate it from the current selection...
                var otsTmp = gameObject.AddComponent<OctopclTreeServer>();
                otsTmp.filePath = exportPath;
                otsTmp.Initialize();
                otsTmp.LoadFile();
            }

            // Release tmp selection
            DistanceSelection.delete_distance_selection(sel);
        }
    }
}
