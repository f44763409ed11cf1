using System;
using System.Linq;
using GARTATRO.RuntimeEditor;
using UnityEngine;

namespace XRTwin
{
    /// <summary>
    /// The delete button of a measure line: shown while the line is hovered, a click on its collider
    /// asks for the line to be deleted.
    /// </summary>
    public class MeasureDeleter : MonoBehaviour
    {
        [SerializeField] private Collider m_collider;
        [SerializeField] private MeasureLine m_measureLine;

        public event Action<MeasureLine> DeleteMeasure;

        public bool IsHovering { get; private set; }

        public void OnHover(UniversalRaycastHit[] p_hits)
        {
            IsHovering = IsHit(p_hits);
        }

        public void OnClick(UniversalRaycastHit[] p_hits)
        {
            if (IsHit(p_hits))
            {
                IsHovering = false;
                DeleteMeasure?.Invoke(m_measureLine != null ? m_measureLine : GetComponentInParent<MeasureLine>());
            }
        }

        private bool IsHit(UniversalRaycastHit[] p_hits)
        {
            return m_collider != null && gameObject.activeInHierarchy && p_hits.Any(p_hit => p_hit.collider == m_collider);
        }
    }
}
