/*
 * Fits a sphere to the data imported into the inherited native manager and keeps its center and
 * radius for the getters. On success it meshes the sphere into a scene object through getMesh; a
 * failed fit only logs a message.
 */
using System;
using UnityEngine;

using cysario.unity.octopclidealization.bindings;

namespace cysario.unity
{
    [ExecuteInEditMode]
    public class OctopclSphereIdealization : OctopclAbstractPrimitiveIdealization
    {
        #region enumerations

        /// <summary>
        /// Full is 1 and Alphashape is 2, matching the int passed as contour_type.
        /// </summary>
        public enum CONTOUR_TYPE
        {
            Full = 1,
            Alphashape
        };

        #endregion

        #region public members

        [SerializeField] public float SphereDistanceThreshold = 0.1f;
        [SerializeField] public CONTOUR_TYPE ContourType = CONTOUR_TYPE.Full;

        #endregion

        #region private members

        /// <summary>
        /// Filled only by the fit call's ref arguments; before any Compute they hold zero, so
        /// getSphereRadius returns 0.
        /// </summary>
        private float cx, cy, cz;
        private float r;

        #endregion

        #region public methods

        public Vector3 getSphereCenter()
        {
            return new Vector3(cx, cy, cz);
        }

        public float getSphereRadius()
        {
            return r;
        }

        public void Compute()
        {
            if (idealization_manager == IntPtr.Zero)
            {
                // Created here if ImportPointCloud has not run yet, though this code sets no
                // source on such a manager.
                idealization_manager = OctopclIdealization.create_idealization_manager();
            }

            float fitness = 0;

            float start_time = Time.realtimeSinceStartup;

            if (OctopclIdealization.compute_sphere_idealization(idealization_manager,
                SphereDistanceThreshold, ref cx, ref cy, ref cz, ref r, ref fitness))
            {
                UnityEngine.Debug.Log("Sphere center " + cx + " " + cy + " " + cz);
                UnityEngine.Debug.Log("Sphere radius " + r);
                // Multiplied by 100 for display, so 0.5 is logged as 50%.
                UnityEngine.Debug.Log("Fitness score " + fitness * 100 + "%");

                int MeshID = 0;

                // Slot 0 is used on every call and is the slot getMesh then reads.
                OctopclIdealization.mesh_sphere(idealization_manager, MeshID, OctreeMaxResolution, (int)ContourType);

                Mesh m = new Mesh();
                m.name = "sphere_" + MeshID;

                getMesh(ref m, MeshID);

                UnityEngine.Debug.Log("Sphere idealization + meshing : " + (Time.realtimeSinceStartup - start_time) + " s");
            }
            else
            {
                UnityEngine.Debug.Log("Sphere idealization failed !");
            }
        }

        #endregion
    }
}
