using System;
using UnityEngine;

namespace GARTATRO.RuntimeEditor
{
    /// <summary>
    /// The axes widget of a scene view: a click on an axis turns the view to look along it, a click on
    /// its centre switches between perspective and orthographic. The view's navigation hands in GoTo
    /// (from, to, duration, completed) and SetOrthographicMode; without them the clicks do nothing.
    /// </summary>
    public class NavigationGizmo : MonoBehaviour
    {
        [SerializeField] private Camera m_sceneCamera;
        [SerializeField] private float m_duration = 0.2f;

        private bool m_isOrthographic;

        public Action<Quaternion, Quaternion, float, Action> GoTo { get; set; }
        public Action<bool> SetOrthographicMode { get; set; }

        public Camera SceneCamera { get => m_sceneCamera; set => m_sceneCamera = value; }

        /// <summary>Looks along the axis (world direction), with Y up, or Z up when looking along Y.</summary>
        public void OnAxisClick(Vector3 p_axis)
        {
            if (GoTo == null || m_sceneCamera == null) return;
            Vector3 up = Mathf.Abs(Vector3.Dot(p_axis.normalized, Vector3.up)) > 0.99f ? Vector3.forward : Vector3.up;
            GoTo(m_sceneCamera.transform.rotation, Quaternion.LookRotation(p_axis, up), m_duration, null);
        }

        public void OnCenterClick()
        {
            m_isOrthographic = !m_isOrthographic;
            SetOrthographicMode?.Invoke(m_isOrthographic);
        }
    }
}
