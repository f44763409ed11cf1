/*
 * Runs a native ambient occlusion computation on the tree attached to the PointCloud object, with
 * the light direction taken from a directional light. One native manager is created in Awake, or
 * again in Compute if it is missing, and released in OnDestroy. InitDefaultValues derives grid
 * sizes from the tree's extent, but only when the PointCloud reference has changed. After a
 * successful Compute, the Ambient field is marked available on the cloud's OctopclFields
 * component.
 */
using System;
using UnityEngine;
using cysario.unity.octopcl.bindings;

namespace cysario.unity
{
    [ExecuteInEditMode]
    public class OctopclAmbientOcclusion : MonoBehaviour
    {
        [SerializeField]
        public GameObject PointCloud;

        [SerializeField]
        public Light DirectionalLight;
      
        /// <summary>
        /// Native manager owned by this component. IntPtr.Zero means none is held.
        /// </summary>
        private IntPtr ambient_occlusion_manager = IntPtr.Zero;
      

        [SerializeField]
        public bool hemispherical = true;
        [SerializeField]
        public float grid_size_raytrace = 0.1f;
        [SerializeField]
        public float grid_size_normals = 0.01f;
        /// <summary>
        /// N is limited to 0..14 and dmax_aoc to 0..1 in the inspector, and both are passed
        /// unchanged to the native call.
        /// </summary>
        [SerializeField]
        [Range(0, 14)]
        public int N = 8;
        [SerializeField]
        [Range(0, 1)]
        public float dmax_aoc = 0.5f;

        /// <summary>
        /// Remembers which object was last used for defaults. Awake sets it to the current
        /// PointCloud, so no defaults are derived until PointCloud changes.
        /// </summary>
        private GameObject PreviousPointCloud;

        public void Awake() {
            // Any manager still held is released before a new one is created, so the component
            // never owns more than one.
            if (ambient_occlusion_manager != IntPtr.Zero) {
                AmbientOcclusion.delete_ambient_occlusion_manager(ambient_occlusion_manager);
            }
            this.ambient_occlusion_manager = AmbientOcclusion.create_ambient_occlusion_manager();
            PreviousPointCloud = PointCloud;
        }

        public void OnDestroy()
        {
            if(ambient_occlusion_manager != IntPtr.Zero)
            {
                AmbientOcclusion.delete_ambient_occlusion_manager(ambient_occlusion_manager);
                // Zeroing the handle makes a second release a no-op and lets Compute create a new
                // manager.
                ambient_occlusion_manager = IntPtr.Zero;
            }
        }

        public void InitDefaultValues()
        {                   
            if (PointCloud == null) {
                return;
            }
            // Update if changed
            if (PreviousPointCloud != PointCloud)
            {
                OctopclTree octree = PointCloud.GetComponent<OctopclTree>();
                OctopclTreeServer octree_server = PointCloud.GetComponent<OctopclTreeServer>();
                if(octree != null) {
                    // For example, an extend of 102.4 gives a ray-trace grid of 0.1 and a normals
                    // grid of 0.0125. If both components exist, the server values win because they
                    // are assigned last.
                    this.grid_size_raytrace = octree.extend/1024.0f;
                    this.grid_size_normals  = octree.extend/8192.0f;
                }
                if(octree_server != null) {
                    this.grid_size_raytrace = octree_server.extend/1024.0f;
                    this.grid_size_normals  = octree_server.extend/8192.0f;
                }
                PreviousPointCloud = PointCloud;
            }
        }

        /// <summary>
        /// Requires DirectionalLight and PointCloud to be assigned. The tree component is used when
        /// present, and the server only when there is no tree.
        /// </summary>
        public void Compute()
        {
            // The light's forward vector is negated so the direction points toward the light.
            Vector3 lightDirection = -DirectionalLight.transform.forward;

            if (ambient_occlusion_manager == IntPtr.Zero) {
                this.ambient_occlusion_manager = AmbientOcclusion.create_ambient_occlusion_manager();
            }
            OctopclTree octree = this.PointCloud.GetComponent<OctopclTree>();
            OctopclTreeServer octree_server = this.PointCloud.GetComponent<OctopclTreeServer>();

            if (octree != null) {
                // Only the in-memory tree gets ExportAll before the native call; the server passes
                // its manager directly.
                octree.ExportAll();
                float startTime = Time.realtimeSinceStartup;
                AmbientOcclusion.compute_octree(this.ambient_occlusion_manager,
                                    octree.Manager,
                                    /* light direction */
                                    lightDirection.x,lightDirection.y,lightDirection.z,
                                    hemispherical,grid_size_raytrace,grid_size_normals,N,dmax_aoc);
                // Logs the wall-clock duration in seconds.
                Debug.Log("Ambient occlusion computation time: " + (Time.realtimeSinceStartup - startTime) + " s");
            } else if(octree_server != null) {
                float startTime = Time.realtimeSinceStartup;
                AmbientOcclusion.compute_octree_server(this.ambient_occlusion_manager,
                                    octree_server.Manager,
                                    /* light direction */
                                    lightDirection.x,lightDirection.y,lightDirection.z,
                                    hemispherical,grid_size_raytrace,grid_size_normals,N,dmax_aoc);
                Debug.Log("Ambient occlusion computation time: " + (Time.realtimeSinceStartup - startTime) + " s");
            } else 
            { return; }
            // Requires an OctopclFields component on the PointCloud object.
            this.PointCloud.GetComponent<OctopclFields>().SetFieldAvailable(Field.Ambient, true);
        }
    }

}
