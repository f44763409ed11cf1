/*
 * Runs live collision detection between point clouds and meshes in the scene through a native
 * interference scene. Start collects every valid OctopclTreeCollider and OctopclMeshCollider found
 * at that moment and sends the parameters first. It then registers each cloud and mesh under its
 * UID and enables a query for every cloud–mesh pair. Each frame, Update pushes all world poses and
 * steps the native scene. It then flags each mesh as intersected when any cloud touches it.
 * Colliders are only collected in Start, so ones added afterwards are not tracked.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using UnityEngine;
using cysario.unity.octopcl.bindings;
using static cysario.unity.octopcl.bindings.Octopcl;

namespace cysario.unity
{
    /// <summary>
    /// This is a detection of cloud-mesh collision
    /// It uses many clouds and meshes in a scene and detects collision between each cloud and each mesh
    /// no care of hierachical structure
    /// </summary>
    public class OctopclCollisionScene : MonoBehaviour
    {
        /// <summary>
        /// Native scene handle, created in Start and released in OnDestroy; it is IntPtr.Zero
        /// before Start.
        /// </summary>
        private IntPtr _manager = IntPtr.Zero;

        /// <summary>
        /// Sent to the native scene together with min_point_intersected through UpdateParams, and
        /// resent whenever the inspector changes them.
        /// </summary>
        [SerializeField]
        public float resolution = 0.1f;

        [SerializeField]
        public int min_point_intersected = 2;

        /// <summary>
        /// Filled once in Start with only colliders whose Valid() returns true; Update iterates
        /// these lists.
        /// </summary>
        private List<OctopclTreeCollider> _colliders = null;
        private List<OctopclMeshCollider> _mesh_colliders = null;

        public IntPtr Manager { get => _manager; }

        void Start()
        {
            if (_manager != IntPtr.Zero)
            {
                InterferenceScene.delete_scene_manager(_manager);
            }
            _manager = InterferenceScene.create_scene_manager();

            _colliders = new List<OctopclTreeCollider>();
            OctopclTreeCollider[] treeColliders = FindObjectsOfType<OctopclTreeCollider>();

            foreach (OctopclTreeCollider tree in treeColliders)
            {
                if (tree.Valid())
                {
                    _colliders.Add(tree);
                }
            }

            _mesh_colliders = new List<OctopclMeshCollider>();
            OctopclMeshCollider[] meshColliders = FindObjectsOfType<OctopclMeshCollider>();

            foreach (OctopclMeshCollider mesh in meshColliders)
            {
                if (mesh.Valid())
                {
                    _mesh_colliders.Add(mesh);
                }
            }

            // Parameters are sent before any cloud or mesh is added.
            UpdateParams();

            foreach (OctopclTreeCollider tree in _colliders)
            {
                OctopclAbstractTree ot = tree.GetComponent<OctopclAbstractTree>();
                importPointCloud(ot, tree.PointCloudUID());
            }
            foreach (OctopclMeshCollider mesh in _mesh_colliders)
            {
                importMesh(mesh.MeshUID(), mesh.Mesh(), mesh.Scale());
            }

            // One query per cloud–mesh pair, so N clouds and M meshes give N×M queries.
            foreach (OctopclTreeCollider collider_iterator in _colliders)
            {
                foreach (OctopclMeshCollider mesh in _mesh_colliders)
                {
                    InterferenceScene.set_intersection_query(Manager, collider_iterator.PointCloudUID(), mesh.MeshUID(), true);
                }
            }
        }
        /// <summary>
        /// Only the scale is sent here; position and rotation are pushed each frame in Update.
        /// </summary>
        private bool importMesh(int uid, Mesh mesh, Vector3 scale)
        {
            if (mesh == null)
            {
                return false;
            }
            // The arrays stay pinned only for the duration of add_mesh.
            GCHandle vertices_handler = GCHandle.Alloc(mesh.vertices, GCHandleType.Pinned);
            GCHandle faces_handler = GCHandle.Alloc(mesh.triangles, GCHandleType.Pinned);
            InterferenceScene.add_mesh(Manager, uid, mesh.vertexCount, vertices_handler.AddrOfPinnedObject(),
                mesh.triangles.Length / 3, faces_handler.AddrOfPinnedObject(), scale.x, scale.y, scale.z);

            vertices_handler.Free();
            faces_handler.Free();
            return true;
        }

        /// <summary>
        /// Matching uses the exact runtime type, so a subclass of these types returns false. A
        /// local OctopclTree is exported first, while the WAN and server kinds pass connection
        /// details instead.
        /// </summary>
        private bool importPointCloud(OctopclAbstractTree tree, int uid)
        {
            if (tree == null)
            {
                return false;
            }

            if (tree.GetType() == typeof(OctopclTree))
            {
                OctopclTree o_tree = tree as OctopclTree;
                o_tree.ExportAll();
                InterferenceScene.add_octree(Manager, uid, o_tree.Manager);
                return true;
            }
            else if (tree.GetType() == typeof(OctopclTreeWan))
            {
                OctopclTreeWan o_tree = tree as OctopclTreeWan;
                InterferenceScene.add_octree_server_wan(Manager, uid, o_tree.filePath, o_tree.endPoint, o_tree.realm);
                return true;
            }
            else if (tree.GetType() == typeof(OctopclTreeServer))
            {
                OctopclTreeServer o_tree = tree as OctopclTreeServer;
                InterferenceScene.add_octree_server(Manager, uid, o_tree.filePath);
                return true;
            }
            return false;
        }

        /// <summary>
        /// Does nothing until Start has created the manager, for example when OnValidate fires in
        /// the editor.
        /// </summary>
        public void UpdateParams()
        {
            if (Manager != IntPtr.Zero)
            {
                InterferenceScene.set_params(Manager, resolution, min_point_intersected);
            }
        }

        void OnValidate()
        {
            UpdateParams();
        }

        void OnDestroy()
        {
            if (_manager != IntPtr.Zero)
            {
                InterferenceScene.delete_scene_manager(_manager);
                _manager = IntPtr.Zero;
            }
        }
        // Update is called once per frame
        void Update()
        {
            // Poses are pushed before update so that intersections reflect this frame's
            // transforms.
            foreach (OctopclMeshCollider mesh in _mesh_colliders)
            {
                Vector3 pos = mesh.gameObject.transform.position;
                Quaternion rot = mesh.gameObject.transform.rotation;
                InterferenceScene.set_mesh_position(Manager, mesh.MeshUID(), pos.x, pos.y, pos.z, rot.x, rot.y, rot.z, rot.w);
            }

            foreach (OctopclTreeCollider collider_iterator in _colliders)
            {
                Vector3 pos = collider_iterator.transform.position;
                Quaternion rot = collider_iterator.transform.rotation;
                InterferenceScene.set_octree_position(Manager, collider_iterator.PointCloudUID(), pos.x, pos.y, pos.z, rot.x, rot.y, rot.z, rot.w);
            }
            InterferenceScene.update(Manager);
            // Results are OR-ed across clouds, so a mesh is flagged when at least one cloud
            // intersects it.
            foreach (OctopclMeshCollider mesh in _mesh_colliders)
            {
                bool is_intersected = false;

                foreach (OctopclTreeCollider collider_iterator in _colliders)
                {
                    is_intersected |= InterferenceScene.is_intersected(Manager, collider_iterator.PointCloudUID(), mesh.MeshUID());
                }

                mesh.SetIntersection(is_intersected);
            }
        }
    }
}
