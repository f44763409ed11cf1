/*
 * Collects gizmos and redraws all of them as one batch of GL lines each time a camera renders.
 * Segments turns a gizmo into pairs of world points. It first pairs up its outline points, then
 * adds a per-type extra: nothing, a circle plus an axis line, or a lone axis line. The list
 * persists between frames, so a gizmo keeps drawing until RemoveAllGizmos clears it.
 */
using System.Collections.Generic;
using UnityEngine;

namespace XRTwin
{
    /// <summary>
    /// Draws the gizmos handed to DrawGizmo, in m_lineColor, until RemoveAllGizmos: a shape's
    /// outline, the normal of a shape drawn with one, a circle around the axis for circles and
    /// revolute joints, and the axis line for the other joints.
    /// </summary>
    public class GizmoController : MonoBehaviour
    {
        public Color m_lineColor = Color.yellow;

        private const int CIRCLE_SEGMENTS = 32;
        private const float AXIS_LENGTH = 0.1f;

        /// <summary>
        /// Gizmos are stored, not their points, so world positions are recomputed through ToWorld
        /// on every render.
        /// </summary>
        private readonly List<Gizmo> m_gizmos = new List<Gizmo>();

        public void DrawGizmo(Gizmo p_gizmo)
        {
            // Nulls are skipped; adding the same gizmo twice draws it twice.
            if (p_gizmo != null)
                m_gizmos.Add(p_gizmo);
        }

        public void RemoveAllGizmos()
        {
            m_gizmos.Clear();
        }

        private void OnRenderObject()
        {
            GL.PushMatrix();
            GL.Begin(GL.LINES);
            // The colour is set once before any vertex, so every gizmo shares it.
            GL.Color(m_lineColor);
            foreach (Gizmo l_gizmo in m_gizmos)
            {
                foreach (var l_segment in Segments(l_gizmo))
                {
                    // Within the LINES batch, each consecutive pair of vertices forms one line.
                    GL.Vertex3(l_segment.Key.x, l_segment.Key.y, l_segment.Key.z);
                    GL.Vertex3(l_segment.Value.x, l_segment.Value.y, l_segment.Value.z);
                }
            }
            GL.End();
            GL.PopMatrix();
        }

        /// <summary>
        /// The world segments of a gizmo.
        /// </summary>
        private static IEnumerable<KeyValuePair<Vector3, Vector3>> Segments(Gizmo p_gizmo)
        {
            // Points are consumed in pairs, so an odd trailing point is ignored: five points give
            // segments 0-1 and 2-3.
            for (int i = 0; i + 1 < p_gizmo.Lines.Length; i += 2)
                yield return new KeyValuePair<Vector3, Vector3>(p_gizmo.ToWorld(p_gizmo.Lines[i]), p_gizmo.ToWorld(p_gizmo.Lines[i + 1]));

            Vector3 l_center = p_gizmo.ToWorld(p_gizmo.Center);
            // Scaled to AXIS_LENGTH, the axis line runs 0.1 to each side of the center, 0.2 in
            // all.
            Vector3 l_axis = p_gizmo.DirectionToWorld(p_gizmo.Axis).normalized * AXIS_LENGTH;
            switch (p_gizmo.GizmoType)
            {
                case Gizmo.GizmoTypes.gizmoWithoutNormal:
                    break;
                case Gizmo.GizmoTypes.CIRCLE:
                case Gizmo.GizmoTypes.GIZMO_TYPE_REVOLUTE:
                    // A 0.1 radius vector is swept around the axis in CIRCLE_SEGMENTS steps of
                    // 360/32 = 11.25 degrees, each step giving one chord.
                    Vector3 l_radius = p_gizmo.DirectionToWorld(p_gizmo.TangentDirection).normalized * AXIS_LENGTH;
                    for (int i = 0; i < CIRCLE_SEGMENTS; i++)
                    {
                        Quaternion l_from = Quaternion.AngleAxis(360f * i / CIRCLE_SEGMENTS, l_axis);
                        Quaternion l_to = Quaternion.AngleAxis(360f * (i + 1) / CIRCLE_SEGMENTS, l_axis);
                        yield return new KeyValuePair<Vector3, Vector3>(l_center + l_from * l_radius, l_center + l_to * l_radius);
                    }
                    yield return new KeyValuePair<Vector3, Vector3>(l_center - l_axis, l_center + l_axis);
                    break;
                default:
                    yield return new KeyValuePair<Vector3, Vector3>(l_center - l_axis, l_center + l_axis);
                    break;
            }
        }
    }
}
