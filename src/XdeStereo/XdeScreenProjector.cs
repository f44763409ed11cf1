/*
 * Drives a camera from a screen portal for off-axis projection. Before each render, if a portal is
 * set, holoMode selects between building a projection and view matrix from the portal and
 * resetting both to Unity's defaults. UpdateProjection places the camera relative to the portal
 * center and builds the projection from the shifted portal. ComputeFov then updates the field of
 * view and aspect from the angles the portal edges subtend at the camera.
 */
using UnityEngine;

namespace XdeStereo {
    [AddComponentMenu("XDE/Stereo/Screen Projector")]
    public class XdeScreenProjector : MonoBehaviour {

        /// <summary>
        /// view portal used for projection
        /// </summary>
        [Tooltip("view portal used for projection")]
        public XdeScreenPortal mPortal;

        /// <summary>
        /// Obsolete: for internal use
        /// </summary>
        public bool holoMode = false;

        /// <summary>
        /// FOV aspect correction
        /// </summary>
        public float aspectMultiplier = 1f;

        private Camera pcamera;

        void Start () {

            // Expects a Camera on the same object; OnPreRender uses pcamera.
            pcamera = GetComponent<Camera> ();
        }

        void OnPreRender () {

            if (mPortal != null) {
                
                if (holoMode) {
                    UpdateProjection ();
                } else {
                    // Outside holoMode, the reset hands both matrices back to Unity, which
                    // computes them again from the camera's own settings.
                    pcamera.ResetProjectionMatrix ();
                    pcamera.ResetWorldToCameraMatrix ();
                }
            }
        }

        private void ComputeFov () {
            
            // Vertical FOV is the angle between rays to the top and bottom edge midpoints, and
            // horizontal FOV uses the left and right midpoints; for a camera 1 unit in front of
            // the center with h=2 and w=4, this gives 90 and about 126.9 degrees, and an aspect of
            // about 1.41.
            xde.unity.math.Displacement D = mPortal.center;

            Vector3 ca = D * new Vector3 (0f, mPortal.h / 2f, 0f);
            Vector3 cb = D * new Vector3 (0f, -mPortal.h / 2f, 0f);

            Vector3 cc = D * new Vector3 (-mPortal.w / 2f, 0f, 0f);
            Vector3 cd = D * new Vector3 (mPortal.w / 2f, 0f, 0f);

            Vector3 da = (ca - transform.position).normalized;
            Vector3 db = (cb - transform.position).normalized;
            Vector3 dc = (cc - transform.position).normalized;
            Vector3 dd = (cd - transform.position).normalized;

            float vertFOV = Mathf.Rad2Deg * Mathf.Acos (Vector3.Dot (da, db));
            float horzFOV = Mathf.Rad2Deg * Mathf.Acos (Vector3.Dot (dc, dd));

            float aspect = horzFOV / vertFOV;

            pcamera.fieldOfView = vertFOV;

            pcamera.aspect = aspectMultiplier * aspect;
        }

        private void UpdateProjection () {

            mPortal.UpdatePortal ();

            xde.unity.math.Displacement camera = xde.unity.math.Displacement.FromTransformWorld (transform);
            xde.unity.math.Displacement relCamera = xde.unity.math.Displacement.Inverse (mPortal.center) * camera;

            // pos is the camera position relative to center of the display
            Vector3 pos = relCamera.position;

            // The portal is shifted by the camera offset and given the camera's clip planes before
            // its projection is built.
            Portal portal = mPortal.portal.Add (pos);
            portal.zNear = pcamera.nearClipPlane;
            portal.zFar = pcamera.farClipPlane;

            Matrix4x4 M = new Matrix4x4 ();

            // The -1 z scale matches Unity's camera space, whose forward axis is negative z, so
            // the view matrix sits at the camera position with the portal's orientation.
            M.SetTRS (transform.position, mPortal.transform.rotation, new Vector3 (1, 1, -1));

            transform.LookAt (mPortal.transform.position);

            Matrix4x4 D3DM = portal.GetD3DProj (1 / aspectMultiplier);

            pcamera.projectionMatrix = D3DM;
            pcamera.worldToCameraMatrix = Matrix4x4.Inverse (M);

            ComputeFov ();
        }

        
        private void OnDrawGizmosSelected () {

            if (mPortal != null) {
                
                xde.unity.math.Displacement portal = mPortal.center;

                // Corners come from applying the portal center displacement to (±w/2, ±h/2, 0);
                // the gizmo draws the frustum edges from the camera to each corner.
                Vector3 ta = portal * new Vector3 (-mPortal.w / 2f, mPortal.h / 2f, 0);
                Vector3 tb = portal * new Vector3 (mPortal.w / 2f, mPortal.h / 2f, 0);

                Vector3 ba = portal * new Vector3 (-mPortal.w / 2f, -mPortal.h / 2f, 0);
                Vector3 bb = portal * new Vector3 (mPortal.w / 2f, -mPortal.h / 2f, 0);

                Vector3 origin = transform.position;

                Gizmos.color = Color.cyan;

                Gizmos.DrawLine (origin, ta);
                Gizmos.DrawLine (origin, tb);
                Gizmos.DrawLine (origin, ba);
                Gizmos.DrawLine (origin, bb);

            }
        }
    }
}
