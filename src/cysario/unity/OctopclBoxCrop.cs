/*
 * Crops the points inside the box selection into a new GameObject placed where the source object
 * is. Work is done for whichever of point cloud, in-memory tree or file-backed server is present.
 * The box is turned into a native box in the object's local frame, passed to the matching crop
 * binding, and deleted afterwards. The new object's data is imported or loaded, and appearance
 * settings are copied when both objects have them. Vacuum compacts the server file.
 */
using System;
using System.Linq;
using UnityEngine;
using cysario.unity.octopcl.bindings;

namespace cysario.unity
{
    [ExecuteInEditMode]
    public class OctopclBoxCrop : OctopclBoxSelection
    {
        private void Awake()
        {
            Init();
        }

        [SerializeField]
        public string ExportPath;
      
        public override void Init()
        {
            base.Init();

            OctopclTreeServer server = GetComponent<OctopclTreeServer>();
            // A default is derived only when ExportPath is null and a server exists. For example,
            // "data/scan.las" becomes "data/scan_crop.db".
            if(server != null && ExportPath == null)
            {
                this.ExportPath = server.filePath;
                string fileExtension = System.IO.Path.GetExtension(ExportPath);
                ExportPath = ExportPath.Substring(0, ExportPath.Length - fileExtension.Length);
                ExportPath += "_crop.db";
            }
        }

        public GameObject Export(string name)
        {
            // getting information
            Vector3 c = transform.InverseTransformPoint(TransformUtils.translation(this.box.pos_world));
            Quaternion Rc = Quaternion.Inverse(transform.rotation) * TransformUtils.rotation(this.box.pos_world);
            Vector3 s = TransformUtils.scale(this.box.pos_world);

            // The native box lives until delete_box at the end, after every crop that uses it.
            IntPtr native_box = BoxSelection.create_box();
            // Remove scale from local transform
            BoxSelection.set_box(native_box,
                this.box.origin.x * s.x, this.box.origin.y * s.y, this.box.origin.z * s.z,
                this.box.top.x * s.x, this.box.top.y * s.y, this.box.top.z * s.z,
                /* world transform, world position, world orientation quaternion xyz=axis*sin(rot*.5f) w=cos(rot*.5f) */
                c.x, c.y, c.z, Rc.x, Rc.y, Rc.z, Rc.w);

            GameObject NewObject = new GameObject(name);
            // The new object gets the same parent and local transform, so the cropped points stay
            // in place.
            NewObject.transform.parent = gameObject.transform.parent;
            NewObject.transform.localPosition = gameObject.transform.localPosition;
            NewObject.transform.localRotation = gameObject.transform.localRotation;
            NewObject.transform.localScale = gameObject.transform.localScale;

            OctopclPointCloud point_cloud = GetComponent<OctopclPointCloud>();
            if (point_cloud != null)
            {
                OctopclPointCloud new_point_cloud = NewObject.AddComponent<OctopclPointCloud>();
                // Relies on OctopclSimpleAppearance being present on the new object once
                // OctopclPointCloud is added. Initialize runs before crop so the new manager
                // exists to receive points.
                NewObject.GetComponent<OctopclSimpleAppearance>().UpdateMaterial();
                new_point_cloud.Initialize();
                BoxSelection.crop(new_point_cloud.Manager,
                       point_cloud.Manager,
                       native_box);
                new_point_cloud.ImportPointCloud();
            }
            OctopclTree octree = GetComponent<OctopclTree>();
            if (octree != null)
            {
                // The source tree is exported before the native crop reads from its manager.
                octree.ExportAll();
                OctopclTree octree_new = NewObject.AddComponent<OctopclTree>();
                NewObject.GetComponent<OctopclAppearance>().UpdateMaterial();
                octree_new.Initialize();
                BoxSelection.octree_crop(octree_new.Manager, octree.Manager, native_box);
                octree_new.ImportOctree();
            }
            OctopclTreeServer octree_server = GetComponent<OctopclTreeServer>();
            if (octree_server != null)
            {
                // The server crop writes to ExportPath, and the new server is pointed at that file
                // and loads it.
                BoxSelection.server_crop(this.ExportPath,
                  octree_server.Manager,
                  native_box);
                OctopclTreeServer server_new = NewObject.AddComponent<OctopclTreeServer>();
                server_new.filePath = this.ExportPath;
                server_new.Initialize();
                server_new.LoadFile();
            }
            BoxSelection.delete_box(native_box);

            OctopclAppearance appearance = GetComponent<OctopclAppearance>();
            OctopclAppearance appearance_new = NewObject.GetComponent<OctopclAppearance>();
            // Copied only when both objects have an OctopclAppearance. The settings are copied after the
            // crop, so the copy looks like the source.
            if (appearance != null && appearance_new != null)
            {
            appearance_new._splat_size = appearance._splat_size;
            appearance_new._gradientTx = appearance._gradientTx;
            appearance_new._gradientSize = appearance._gradientSize;
            appearance_new._edlMagnitude = appearance._edlMagnitude;
            appearance_new._edlRadius = appearance._edlRadius;
            // This assignment has no effect if the new appearance is locked to a custom shader.
            appearance_new.appearance = appearance.appearance;
            appearance_new.colors = appearance.colors;
            appearance_new.postProcess = appearance.postProcess;
            }

            return NewObject;
        }

        public void Vacuum()
        {
            OctopclTreeServer server = GetComponent<OctopclTreeServer>();
            // Does nothing without a server component.
            if(server == null) { return; }
            // Erase split nodes on file server
            OctreeServer.vacuum(server.Manager);
        }
    }
}
