/*
 * Removes the points inside the box selection from this object's own data, in place. The box is
 * converted to the object's local frame in the same way OctopclBoxCrop does it. Each present data
 * component then has its points removed natively and its data reloaded. Vacuum compacts the server
 * file.
 */
using System;
using UnityEngine;
using cysario.unity.octopcl.bindings;

namespace cysario.unity
{
    [ExecuteInEditMode]
    public class OctopclBoxRemove : OctopclBoxSelection
    {
        private void Awake()
        {
            Init();
        }

        public void Remove()
        {
            // getting information
            Vector3 c = transform.InverseTransformPoint(TransformUtils.translation(this.box.pos_world));
            Quaternion Rc = Quaternion.Inverse(transform.rotation) * TransformUtils.rotation(this.box.pos_world);
            Vector3 s = TransformUtils.scale(this.box.pos_world);

            // Created and deleted within this call, after every removal that uses it.
            IntPtr native_box = BoxSelection.create_box();
            // Remove scale from local transform
            BoxSelection.set_box(native_box,
                this.box.origin.x * s.x, this.box.origin.y * s.y, this.box.origin.z * s.z,
                this.box.top.x * s.x, this.box.top.y * s.y, this.box.top.z * s.z,
                /* world transform, world position, world orientation quaternion xyz=axis*sin(rot*.5f) w=cos(rot*.5f) */
                c.x, c.y, c.z, Rc.x, Rc.y, Rc.z, Rc.w);

            OctopclPointCloud point_cloud = GetComponent<OctopclPointCloud>();
            if (point_cloud != null)
            {
                BoxSelection.remove_points(point_cloud.Manager, native_box);
                point_cloud.ImportPointCloud();
            }
            OctopclTree octree = GetComponent<OctopclTree>();            
            if (octree != null)
            {
                // The octree and its nodes are exported first so the native removal works on
                // current data. Clear and ImportOctree then rebuild the tree from the result.
                octree.ExportOctree();
                octree.ExportNodes();
                BoxSelection.octree_remove_points(octree.Manager, native_box);
                octree.Clear();
                octree.ImportOctree();
            }
            OctopclTreeServer octree_server = GetComponent<OctopclTreeServer>();
            if (octree_server != null)
            {
                BoxSelection.server_remove_points(octree_server.Manager, native_box);
                // The server is reinitialised and reloads its file to show the removal.
                octree_server.Initialize();
                octree_server.LoadFile();
            }
            BoxSelection.delete_box(native_box);
        }

        public void Vacuum()
        {
            OctopclTreeServer server = GetComponent<OctopclTreeServer>();            
            // Does nothing without a server component.
            if (server == null) { return; }
            // Erase split nodes on file server
            OctreeServer.vacuum(server.Manager);
        }
    }
}
