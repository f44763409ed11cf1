/*
 * Fits a plane to the data imported into the inherited native manager and stores its equation
 * coefficients. On success it meshes the plane into a scene object through getMesh, with the
 * outline chosen by ContourType.
 */
using System;
using UnityEngine;

using cysario.unity.octopclidealization.bindings;

namespace cysario.unity
{
    [ExecuteInEditMode]
    public class OctopclPlaneIdealization : OctopclAbstractPrimitiveIdealization
    {
        #region enumerations

        /// <summary>
        /// ConvexHull is 1 and Alphashape is 2; the int cast sends this number to the native
        /// mesher.
        /// </summary>
        public enum CONTOUR_TYPE
        {
            ConvexHull = 1,
            Alphashape
        };

        #endregion

        #region public members

        [SerializeField] public float PlaneDistanceThreshold = 0.1f;
        [SerializeField] public CONTOUR_TYPE ContourType = CONTOUR_TYPE.ConvexHull;

        #endregion

        #region private members

        /// <summary>
        /// Coefficients of a x + b y + c z + d = 0, written by the fit through ref arguments; d has
        /// no getter.
        /// </summary>
        private float a, b, c, d;

        #endregion

        #region public methods

        /// <summary>
        /// Returns the first three coefficients as the fit left them, with no normalization here.
        /// </summary>
        public Vector3 getPlaneNormal()
        {
            return new Vector3(a, b, c);
        }

        public void Compute()
        {
            if (idealization_manager == IntPtr.Zero)
            {
                idealization_manager = OctopclIdealization.create_idealization_manager();
            }

            float fitness = 0;

            float start_time = Time.realtimeSinceStartup;

            if (OctopclIdealization.compute_plane_idealization(idealization_manager,
                PlaneDistanceThreshold, ref a, ref b, ref c, ref d, ref fitness))
            {
                UnityEngine.Debug.Log("Plane equation is " + a + " x + " + b + " y + " + c + " z + " + d + " = 0");
                UnityEngine.Debug.Log("Fitness score " + fitness * 100 + "%");

                // Slot 0 is requested every time, and each call adds another GameObject.
                int MeshID = 0;

                OctopclIdealization.mesh_plane(idealization_manager, MeshID, OctreeMaxResolution, (int) ContourType);

                Mesh m = new Mesh();
                m.name = "plane_" + MeshID;

                getMesh(ref m, MeshID);

                UnityEngine.Debug.Log("Plane idealization + meshing : " + (Time.realtimeSinceStartup - start_time) + " s");
            }
            else
            {
                UnityEngine.Debug.Log("Plane idealization failed !");
            }
        }

        #endregion
    }
}
