using UnityEngine;

namespace Interact.Immersion.DesktopNavigation
{
    /// <summary>
    /// In orthographic view, we have no reference like the distance between the target and the camera.
    /// Therefore, we need to calculate the distance depending on the orthographic settings.
    /// </summary>
    public static class OrthographicMode
    {
        /// <summary>
        /// Calculates the camera position based on an orthographic projection.
        /// </summary>
        /// <param name="p_camera">The camera to calculates the position for.</param>
        /// <param name="p_rootCamera">The root transform of the camera.</param>
        /// <param name="p_target">The target the camera is viewing.</param>
        public static Vector3 GetCameraPosition(Camera p_camera, Transform p_rootCamera, Target p_target)
        {
            var orthographicSize = p_camera.orthographicSize;
            var fovInRadians = p_camera.fieldOfView * Mathf.Deg2Rad;
            // The distance at which a perspective camera with this fov sees the same half-height:
            // size 5 and fov 90 give 5 / tan(45°) = 5.
            var distance = orthographicSize / Mathf.Tan(fovInRadians / 2);

            // The root's forward is used rather than the camera's own transform.
            return p_target.Position - p_rootCamera.forward * distance;
        }

        /// <summary>
        /// Calculates the distance from the camera to the target in an orthographic view.
        /// </summary>
        /// <param name="p_camera">The camera to get the distance from.</param>
        /// <param name="p_rootCamera">The root transform of the camera.</param>
        /// <returns>The distance from the camera to the target.</returns>
        public static float GetTargetDistance(
            Camera p_camera,
            Transform p_rootCamera
        )
        {
            // Matches GetCameraPosition; p_rootCamera is not used in this calculation.
            var orthographicSize = p_camera.orthographicSize;
            var fovInRadians = p_camera.fieldOfView * Mathf.Deg2Rad;
            return orthographicSize / Mathf.Tan(fovInRadians / 2);
        }

        /// <summary>
        /// Calculates the camera orthographic size based on the camera fov and the target.
        /// </summary>
        /// <param name="p_camera">The camera to calculate the size.</param>
        /// <param name="p_target">The target used.</param>
        /// <returns>A number for the orhographic size.</returns>
        public static float GetCameraOrthographicSize(Camera p_camera, Target p_target)
        {
            // Inverse of GetTargetDistance: distance 5 and fov 90 give size 5 · tan(45°) = 5. Abs
            // guards against a negative distance.
            return Mathf.Abs(p_target.Distance) * Mathf.Tan(p_camera.fieldOfView * Mathf.Deg2Rad / 2);
        }
    }
}
