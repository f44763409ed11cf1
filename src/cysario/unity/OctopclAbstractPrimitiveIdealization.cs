/*
 * Fits a geometric primitive to point data through a native idealization library and turns the
 * result into a scene mesh. Each instance owns one native manager handle, created in Awake or on
 * first use and released in OnDestroy. ImportPointCloud passes the manager the data source found
 * on the PointCloud object. A derived class's Compute then fits its primitive and calls getMesh,
 * which copies the native mesh into a new GameObject.
 */
using System;
using UnityEngine;
using UnityEngine.Rendering;

using cysario.unity.octopclidealization.bindings;

namespace cysario.unity
{
    public abstract class OctopclAbstractPrimitiveIdealization : MonoBehaviour
    {
        #region public members

        [SerializeField] public GameObject PointCloud;

        [SerializeField] public float OctreeMaxResolution = 0.1f;

        #endregion

        #region public methods

        public void Awake()
        {
            // Any handle already held is released first, so replacing it does not leave the
            // previous native manager allocated.
            if (idealization_manager != IntPtr.Zero)
            {
                OctopclIdealization.delete_idealization_manager(idealization_manager);
            }
            idealization_manager = OctopclIdealization.create_idealization_manager();

            // Recording the current object here means InitDefaultValues recomputes the resolution
            // only after PointCloud is reassigned, not for the object present at load.
            PreviousPointCloud = PointCloud;
        }

        public void OnDestroy()
        {
            if (idealization_manager != IntPtr.Zero)
            {
                OctopclIdealization.delete_idealization_manager(idealization_manager);
                // Resetting to zero stops a second release and lets ImportPointCloud or Compute
                // create a fresh manager if the component is used again.
                idealization_manager = IntPtr.Zero;
            }
        }

        public void InitDefaultValues()
        {
            // This runs only on a change. Assigning object B after A sets the resolution from B
            // once, and later calls keep any hand-edited value until PointCloud changes again.
            if (PointCloud != null && PreviousPointCloud != PointCloud)
            {
                OctreeMaxResolution = GeometryUtils.getGridSize(PointCloud);
                PreviousPointCloud = PointCloud;
            }
        }

        /// <summary>
        /// Components are checked in a fixed order: plain point cloud, then octree, then octree
        /// server. Only the first one present is used, and false means no usable source was found.
        /// The derived Compute methods do not call this themselves.
        /// </summary>
        public bool ImportPointCloud()
        {
            if (PointCloud == null)
            {
                return false;
            }

            // Create manager if it does not exist
            if (idealization_manager == IntPtr.Zero)
            {
                idealization_manager = OctopclIdealization.create_idealization_manager();
            }

            OctopclPointCloud PC = PointCloud.GetComponent<OctopclPointCloud>();
            OctopclTree Tree = PointCloud.GetComponent<OctopclTree>();
            OctopclTreeServer TreeServer = PointCloud.GetComponent<OctopclTreeServer>();

            if (PC != null)
            {
                // The source is exported before its handle is given to the manager; unlike the
                // octree paths, this path passes no resolution.
                PC.ExportPointCloud();
                OctopclIdealization.set_point_cloud(idealization_manager, PC.Manager);
            }
            else if (Tree != null)
            {
                Tree.ExportAll();
                OctopclIdealization.set_octree(idealization_manager, Tree.Manager, OctreeMaxResolution);
            }
            else if (TreeServer != null)
            {
                // A server with no native manager cannot be passed on, so the import stops with
                // false.
                if (TreeServer.Manager == IntPtr.Zero)
                {
                    UnityEngine.Debug.Log("Point cloud 1 is disabled !");
                    return false;
                }
                OctopclIdealization.set_octree_server(idealization_manager, TreeServer.Manager, OctreeMaxResolution);
            }
            else
            {
                return false;
            }

            return true;
        }

        #endregion

        #region protected members / methods

        /// <summary>
        /// Opaque native handle, IntPtr.Zero when none exists; every native call in this hierarchy
        /// passes it.
        /// </summary>
        protected IntPtr idealization_manager = IntPtr.Zero;

        // Update inspector contents
        protected GameObject PreviousPointCloud;

        #endregion

        #region mesh helpers

        /// <summary>
        /// Sizes each buffer from the native count and pins it only for the copy call, so the
        /// garbage collector cannot move it while native code writes into it.
        /// </summary>
        protected void getMesh(ref Mesh PrimitiveMesh, int MeshID)
        {
            // Get number of vertices
            uint nb_vert = OctopclIdealization.get_nb_vertex(idealization_manager, MeshID);
            // One Vector3 per vertex, three floats each, so 100 vertices make a 1200-byte buffer.
            Vector3[] vertices = new Vector3[nb_vert];
            System.Runtime.InteropServices.GCHandle pinnedArrayVert = System.Runtime.InteropServices.GCHandle.Alloc(vertices, System.Runtime.InteropServices.GCHandleType.Pinned);
            OctopclIdealization.get_mesh_vertices(idealization_manager, MeshID, pinnedArrayVert.AddrOfPinnedObject());
            pinnedArrayVert.Free();
            // 16-bit indices address at most 65535 vertices, so from 0xfffe (65534) upward the
            // mesh switches to 32-bit indices; this is set before the vertices are assigned, as a
            // 16-bit mesh refuses more than 65535 of them.
            if (vertices.Length >= 0xfffe)
            {
                PrimitiveMesh.indexFormat = UnityEngine.Rendering.IndexFormat.UInt32;
            }
            PrimitiveMesh.vertices = vertices;

            // Get number of triangles
            uint nb_tri = OctopclIdealization.get_nb_triangles(idealization_manager, MeshID);
            // Three indices per triangle, so 2 triangles need 6 ints.
            int[] triangles = new int[3 * nb_tri];
            System.Runtime.InteropServices.GCHandle pinnedArrayTri = System.Runtime.InteropServices.GCHandle.Alloc(triangles, System.Runtime.InteropServices.GCHandleType.Pinned);
            OctopclIdealization.get_mesh_triangles(idealization_manager, MeshID, pinnedArrayTri.AddrOfPinnedObject());
            pinnedArrayTri.Free();
            // Triangles are set after the vertices because Unity checks each index against the
            // current vertex count.
            PrimitiveMesh.triangles = triangles;
            PrimitiveMesh.RecalculateBounds();

            // Each call adds another unparented object to the scene and leaves earlier results in
            // place.
            GameObject myObject = new GameObject(PrimitiveMesh.name);
            myObject.transform.localPosition = Vector3.zero;
            myObject.transform.localRotation = Quaternion.identity;
            myObject.transform.localScale = Vector3.one;
            var meshFilter = myObject.AddComponent<MeshFilter>();
            meshFilter.sharedMesh = PrimitiveMesh;
            var meshRenderer = myObject.AddComponent<MeshRenderer>();
            meshRenderer.sharedMaterial = new Material(Shader.Find("Custom/DoubleSidedSurfaceShader"));
            meshRenderer.sharedMaterial.color = new Color32(0, 128, 255, 255);


            UnityEngine.Debug.Log("Number triangles " + nb_tri);
            UnityEngine.Debug.Log("Number vertices " + nb_vert);
        }

        #endregion
    }
}
