using System;
using Battlehub.RTCommon;
using UnityEngine;

namespace GARTATRO.RuntimeEditor
{
    /// <summary>A scene view: a runtime window showing the scene through a camera.</summary>
    public interface ISceneView
    {
        Camera Camera { get; }
    }

    /// <summary>
    /// A runtime window showing a camera: the camera's viewport follows the window's rectangle, and
    /// CameraResized tells when it changed (a new camera, or the window resized).
    /// </summary>
    public class LSRuntimeCameraWindow : RuntimeWindow
    {
        private Rect m_lastRect;

        public event Action CameraResized;

        public override Camera Camera
        {
            get => base.Camera;
            set
            {
                base.Camera = value;
                HandleResize();
            }
        }

        protected virtual void Update()
        {
            if (transform is RectTransform rectTransform && rectTransform.rect != m_lastRect)
            {
                HandleResize();
            }
        }

        /// <summary>Fits the camera to the window's rectangle on the screen.</summary>
        public virtual void HandleResize()
        {
            if (transform is RectTransform rectTransform)
            {
                m_lastRect = rectTransform.rect;
                if (m_camera != null && Screen.width > 0 && Screen.height > 0)
                {
                    Vector3[] corners = new Vector3[4];
                    rectTransform.GetWorldCorners(corners);
                    m_camera.rect = new Rect(corners[0].x / Screen.width, corners[0].y / Screen.height, (corners[2].x - corners[0].x) / Screen.width, (corners[2].y - corners[0].y) / Screen.height);
                }
            }
            CameraResized?.Invoke();
        }
    }
}
