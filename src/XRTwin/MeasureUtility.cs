using UnityEngine;

namespace XRTwin
{
    /// <summary>Sizes of a measure's graphics, in pixels on the screen.</summary>
    public static class MeasureUtility
    {
        /// <summary>Height of the cone drawn at each end of a measure line.</summary>
        public const float ConeHeight = 16f;
    }

    public static class GraphicsUtility
    {
        /// <summary>
        /// The world size of one pixel at a position seen by the camera: multiply a size in pixels by it
        /// to keep that size on the screen whatever the distance. Without a camera, 1.
        /// </summary>
        public static float GetScreenScale(Vector3 p_position, Camera p_camera)
        {
            if (p_camera == null || p_camera.pixelHeight <= 0)
            {
                return 1f;
            }
            if (p_camera.orthographic)
            {
                return 2f * p_camera.orthographicSize / p_camera.pixelHeight;
            }
            float l_depth = Vector3.Dot(p_position - p_camera.transform.position, p_camera.transform.forward);
            return 2f * Mathf.Abs(l_depth) * Mathf.Tan(p_camera.fieldOfView * 0.5f * Mathf.Deg2Rad) / p_camera.pixelHeight;
        }
    }
}
