/*
 * Wraps one scene camera and sets its viewport rect: a collapsed UI narrows it to the left three
 * quarters of the screen, and ResetCamera restores the full screen.
 */
using UnityEngine;

namespace XRTwin
{
    /// <summary>
    /// Class for managing scene cameras
    /// </summary>
    public class CameraManager
    {
        /// <summary>
        /// Scene camera reference
        /// </summary>
        private Camera m_camera;
        public CameraManager(Camera p_camera)
        {
            m_camera = p_camera;
        }

        public void ChangeCameraRectUI(bool p_collapsed)
        {
            // Only the width changes, and the current height is kept: a rect of height 0.8 becomes
            // (0, 0, 0.75, 0.8) when collapsed.
            m_camera.rect = p_collapsed ? new Rect(0, 0, 0.75f, m_camera.rect.height) : new Rect(0, 0, 1f, m_camera.rect.height);
        }

        public void ResetCamera()
        {
            m_camera.rect = new Rect(0, 0, 1, 1);
        }
    }
}
