/*
 * A draggable end handle of a measure line. Each frame it stays near its attached point, nudged
 * toward the line's center and scaled by screen scale. A click on its own collider starts a drag.
 * Dragging reports the nearest hit outside the line through OnAnchorMoved, and release reports the
 * final hit through OnAnchorChangedAttachment.
 */
using XRTwin.Data;
using System.Linq;
using UnityEngine;
using GARTATRO.RuntimeEditor;
using System;

namespace XRTwin
{
	public class MeasureAnchor : MonoBehaviour
	{
		[SerializeField] private SphereCollider m_collider;
		[SerializeField] private MeasureLine m_measureLine;
		[SerializeField] private float m_anchorSize;
		private bool m_isDraging = false;
		public event Action<MeasureLine, UniversalRaycastHit> OnAnchorMoved;
		public event Action<MeasureLine, UniversalRaycastHit> OnAnchorChangedAttachment;

		//Interaction
		public GameObject AttachedGO { get; set; } = null;
		public SceneEntity Entity { get; set; } = null;
		public Vector3 LocalPosition { get; set; }
		private Vector3 m_position = new Vector3(0, 0, 0);
		/// <summary>
		/// When attached, the world position is recomputed from LocalPosition on each read and
		/// cached. When unattached, the last cached value is returned, starting at the origin.
		/// </summary>
		public Vector3 Position
		{
			get
			{
				if (AttachedGO != null)
					m_position = AttachedGO.transform.localToWorldMatrix.MultiplyPoint(LocalPosition);

				return m_position;
			}
		}
		public Shape Shape { get; set; }
		public bool IsSelected => m_isDraging;

		private void Update()
		{
			if (!m_measureLine.HideMeasure && !m_isDraging)
			{
				float screenScale = GraphicsUtility.GetScreenScale(Position, m_measureLine.ActiveCamera);
				Vector3 direction = (m_measureLine.Center - Position).normalized;

				// Offsets the handle toward the center by half the cone height in screen-scaled
				// units, then scales it by the same factor times m_anchorSize.
				transform.position = Position + direction * (MeasureUtility.ConeHeight / 2 * screenScale);
				transform.localScale = new Vector3(screenScale, screenScale, screenScale) * m_anchorSize;
			}
		}

		public void OnClick(UniversalRaycastHit p_hit)
		{
			if (!m_measureLine.HideMeasure && p_hit.collider == m_collider)
			{
				m_isDraging = true;
				Shape = null;
				m_measureLine.IsEditing = true;
			}
		}

		public void OnDrag(UniversalRaycastHit[] p_hits)
		{
			if (m_isDraging)
			{
				p_hits = p_hits.OrderBy(p_hit => p_hit.distance).ToArray();
				// Sorts the hits nearest first and skips any in the measure line's own hierarchy,
				// so the anchor never lands on itself or its line.
				UniversalRaycastHit closest = p_hits.FirstOrDefault(p_hit => !p_hit.transform.IsChildOf(m_measureLine.transform));
				
				if (closest.transform != null)
				{
					OnAnchorMoved?.Invoke(m_measureLine, closest);
				}
			}
		}

		public void OnRelease(UniversalRaycastHit[] p_hits)
		{
			if (m_isDraging)
			{
				// The drag ends even when no hit qualifies, and in that case no attachment event
				// fires.
				m_isDraging = false;
				m_measureLine.IsEditing = false;

				p_hits = p_hits.OrderBy(p_hit => p_hit.distance).ToArray();
				UniversalRaycastHit closest = p_hits.FirstOrDefault(p_hit => !p_hit.transform.IsChildOf(m_measureLine.transform));
				if (closest.transform != null)
				{
					OnAnchorChangedAttachment?.Invoke(m_measureLine, closest);
				}
			}
		}
	}
}
