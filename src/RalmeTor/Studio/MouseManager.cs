using UnityEngine;

namespace RalmeTor.Studio
{
    /// <summary>
    /// The Studio's mouse camera control: the camera orbits <see cref="cameraTarget"/>, and
    /// RecenterCamera turns it toward that target.
    /// </summary>
    public class MouseManager : MonoBehaviour
    {
        public Transform cameraTarget;
        public Camera targetCamera;

        public void RecenterCamera()
        {
            Camera l_camera = targetCamera != null ? targetCamera : Camera.main;
            if (cameraTarget == null || l_camera == null) return;
            l_camera.transform.LookAt(cameraTarget);
        }
    }
}
