using System;
using System.Collections.Generic;
using UnityEngine;

namespace GARTATRO.RuntimeEditor
{
    /// <summary>
    /// A panel that hides itself when the pointer is pressed outside it and outside its dead zones
    /// (for example the toggle that opens it).
    /// </summary>
    public class ClosablePanel : MonoBehaviour
    {
        private readonly List<ClosableDeadZone> m_deadZones = new List<ClosableDeadZone>();

        public event Action<ClosablePanel> PanelShowed;
        public event Action<ClosablePanel> PanelHidden;

        public bool IsShown => gameObject.activeSelf;

        public void AddDeadZone(ClosableDeadZone p_zone)
        {
            if (!m_deadZones.Contains(p_zone)) m_deadZones.Add(p_zone);
        }

        public void RemoveDeadZone(ClosableDeadZone p_zone)
        {
            m_deadZones.Remove(p_zone);
        }

        public void Show()
        {
            gameObject.SetActive(true);
            PanelShowed?.Invoke(this);
        }

        public void Hide()
        {
            gameObject.SetActive(false);
            PanelHidden?.Invoke(this);
        }

        private void Update()
        {
            if (!Input.GetMouseButtonDown(0)) return;
            Vector2 pointer = Input.mousePosition;
            if (Contains(transform as RectTransform, pointer) || m_deadZones.Exists(p_zone => p_zone != null && Contains(p_zone.transform as RectTransform, pointer))) return;
            Hide();
        }

        private static bool Contains(RectTransform p_rect, Vector2 p_point)
        {
            return p_rect != null && RectTransformUtility.RectangleContainsScreenPoint(p_rect, p_point, null);
        }
    }

    /// <summary>Marks a control (such as the toggle that opens a panel) where a press doesn't close a ClosablePanel.</summary>
    public class ClosableDeadZone : MonoBehaviour { }
}
