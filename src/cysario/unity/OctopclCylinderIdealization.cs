/*
 * Fits a cylinder to the data imported into the inherited native manager and keeps its center,
 * axis and radius for the getters. On success it meshes the cylinder and builds a scene object
 * through getMesh; a failed fit only logs.
 */
using System;
using UnityEngine;

using cysario.unity.octopclidealization.bindings;

namespace cysario.unity
{
    [ExecuteInEditMode]
    public class OctopclCylinderIdealization : OctopclAbstractPrimitiveIdealization
    {
        #region enumerations

        /// <summary>
        /// Values start at 1, so Alphashape is 2, and this number is cast to int for the native
        /// mesher.
        /// </summary>
        public enum CONTOUR_TYPE
        {
            Full = 1,
            Alphashape
        };

        #endregion

        #region public members

        [SerializeField] public float CylinderDistanceThreshold = 0.1f;
        [SerializeField] public CONTOUR_TYPE ContourType = CONTOUR_TYPE.Full;

        #endregion

        #region private members

        /// <summary>
        /// These are written only through the ref arguments of the fit call and read by the
        /// getters; they hold zero until a Compute runs.
        /// </summary>
        private float cx, cy, cz;
        private float ax, ay, az;
        private float r;

        #endregion

        #region public methods

        public Vector3 getCylinderCenter()
        {
            return new Vector3(cx, cy, cz);
        }

        public Vector3 getCylinderAxis()
        {
            return new Vector3(ax, ay, az);
        }

        public float getCylinderRadius()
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

            if (OctopclIdealization.compute_cylinder_idealization(idealization_manager,
                CylinderDistanceThreshold, ref cx, ref cy, ref cz, ref ax, ref ay, ref az, ref r, ref fitness))
            {
                UnityEngine.Debug.Log("Cylinder center " + cx + " " + cy + " " + cz);
                UnityEngine.Debug.Log("Cylinder axis " + ax + " " + ay + " " + az);
                UnityEngine.Debug.Log("Cylinder radius " + r);
                // Multiplied by 100 for display, so 0.85 is logged as 85%.
                UnityEngine.Debug.Log("Fitness score " + fitness * 100 + "%");

                // Slot 0 is requested on every call, while each call still adds a new GameObject.
                int MeshID = 0;

                OctopclIdealization.mesh_cylinder(idealization_manager, MeshID, OctreeMaxResolution, (int)ContourType);

                Mesh m = new Mesh();
                m.name = "cylinder_" + MeshID;

                getMesh(ref m, MeshID);

                // The measured time covers both the fit and the meshing.
                UnityEngine.Debug.Log("Cylinder idealization + meshing : " + (Time.realtimeSinceStartup - start_time) + " s");
            }
            else
            {
                UnityEngine.Debug.Log("Cylinder idealization failed !");
            }
        }

        #endregion
    }
}
