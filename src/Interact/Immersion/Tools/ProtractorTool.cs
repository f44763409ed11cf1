/*
 * Measures the angle between two mesh edges through a click-driven state machine. In FIRST_AXIS a
 * click must snap to an edge. In SECOND_AXIS a click on a second edge intersects the two lines and
 * creates an arc. In RESIZING the pointer sets the arc's radius and side, and a final click labels
 * it in degrees and returns to FIRST_AXIS. OnUpdatePreview runs the hover feedback for the current
 * state, OnMeasure advances on clicks, and OnCancelCurrentMeasure resets. Update keeps line widths
 * proportional to camera distance and turns text labels toward the camera. m_startSnap,
 * m_startTransform and the m_currentAngleMeasure struct carry data between the steps.
 */
using Interact.Geometry;
using Interact.Immersion.DesktopNavigation;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

namespace Interact.Immersion.Tools
{
    public class ProtractorTool : MonoBehaviour, IMeasureTool
    {
        private Snap.SnapPoint m_startSnap;
        private Snap.SnapPoint m_endSnap;
        private Transform m_startTransform;
        /// <summary>
        /// Arcs whose measurement has been applied; DeleteAllMeasures and OnDestroy destroy them,
        /// and their value labels go with them as children.
        /// </summary>
        private List<GameObject> m_angles;
        private GameObject m_currentLabel;
        private LineRenderer m_outlineRenderer;
        private GameObject m_firstLine;
        private GameObject m_secondLine;
        /// <summary>
        /// Root for the hover highlight, axis highlights and arcs, so that UpdateLines and
        /// UpdateLabels can find them all through GetComponentsInChildren.
        /// </summary>
        private GameObject m_measuresContainer;
        private Camera m_mainCam;
        private GameObject m_hoverHighlight;
        private LineRenderer m_hoverLine;
        /// <summary>
        /// A value-type struct, so its fields are assigned in place on this field and it is passed
        /// by ref to UpdateAngle to keep the stored radius.
        /// </summary>
        private AngleMeasure m_currentAngleMeasure;
        private DesktopMeasureTool m_desktopMeasureTool;
        private MeasureStateEnum m_measureState;

        private void Awake()
        {
            m_angles = new List<GameObject>();

            // Reuses a LineRenderer already on this object or adds one; it serves as the
            // hovered-shape outline.
            m_outlineRenderer = gameObject.GetComponent<LineRenderer>() ? gameObject.GetComponent<LineRenderer>() : gameObject.AddComponent<LineRenderer>();

            m_desktopMeasureTool = GetComponent<DesktopMeasureTool>();
            // Expects a DesktopNavigation object with a child Camera in the scene; without one,
            // the .gameObject access throws.
            m_mainCam = FindFirstObjectByType<DesktopNavigation.DesktopNavigation>().gameObject.GetComponentInChildren<Camera>();

            m_measuresContainer = new GameObject
            {
                name = "Protractor Container"
            };

            m_hoverHighlight = new GameObject
            {
                name = "Hover Highlight",
                transform = { parent = m_measuresContainer.transform }
            };
            m_hoverLine = m_hoverHighlight.AddComponent<LineRenderer>();
            m_hoverLine.positionCount = 2;
            m_hoverLine.material = new Material(Shader.Find("GUI/Text Shader")) { name = "Hover Line" };
            m_hoverLine.startColor = new Color(0f, 0.5f, 0f, 1f);
            m_hoverLine.endColor = new Color(0f, 0.5f, 0f, 1f);
            m_hoverHighlight.SetActive(false);
        }

        private void Update()
        {
            Vector3 l_camPos = m_mainCam.transform.position;

            // Width is scaled by distance so the line keeps a similar thickness on screen.
            // Example: with LineSize 0.002 and an endpoint 5 units from the camera, that end is
            // 0.01 wide.
            float l_closestWidth = Vector3.Distance(l_camPos, m_outlineRenderer.GetPosition(0));
            float l_furthestWidth = Vector3.Distance(l_camPos, m_outlineRenderer.GetPosition(1));

            if (m_outlineRenderer.enabled)
            {
                m_outlineRenderer.startWidth = l_closestWidth * m_desktopMeasureTool.LineSize;
                m_outlineRenderer.endWidth = l_furthestWidth * m_desktopMeasureTool.LineSize;
            }

            if (m_hoverLine.enabled)
            {
                m_hoverLine.startWidth = l_closestWidth * m_desktopMeasureTool.LineSize;
                m_hoverLine.endWidth = l_furthestWidth * m_desktopMeasureTool.LineSize;
            }

            UpdateLabels();
            UpdateLines();
        }

        private void UpdateLabels()
        {
            foreach (TextMesh l_label in m_measuresContainer.GetComponentsInChildren<TextMesh>())
            {
                Transform l_labelTransform = l_label.transform;

                Vector3 l_labelPos = l_labelTransform.position;
                Vector3 l_camPos = m_mainCam.transform.position;

                // Aims the label's forward axis directly away from the camera, the direction a
                // TextMesh must face to read correctly from the camera.
                l_labelTransform.LookAt(2 * l_labelPos - l_camPos);

                // Scale equals camera distance capped at 10: a label 3 units away gets scale 3,
                // one 25 units away gets 10.
                float l_scale = Mathf.Clamp(Vector3.Distance(l_labelPos, l_camPos), 0f, 10f);
                l_labelTransform.localScale = new Vector3(l_scale, l_scale, l_scale);
            }
        }

        private void UpdateLines()
        {
            Vector3 l_camPos = m_mainCam.transform.position;

            // This covers the hover line, axis highlights and arcs. Only the first two positions
            // set the widths, so a 100-point arc takes its widths from its first two points.
            foreach (LineRenderer l_lineRenderer in m_measuresContainer.GetComponentsInChildren<LineRenderer>())
            {
                float l_closestWidth = Vector3.Distance(l_camPos, l_lineRenderer.GetPosition(0));
                float l_furthestWidth = Vector3.Distance(l_camPos, l_lineRenderer.GetPosition(1));

                l_lineRenderer.startWidth = l_closestWidth * m_desktopMeasureTool.LineSize;
                l_lineRenderer.endWidth = l_furthestWidth * m_desktopMeasureTool.LineSize;
            }
        }

        private void UpdateFirstAxisPreview(UniversalRaycastHit p_hit)
        {
            Snap.SnapPoint l_snapPoint = Snap.GetSnapPoint(p_hit, m_startSnap, m_mainCam);
            // Only edge snaps are highlighted; any other snap type or no snap hides the hover
            // line.
            if (l_snapPoint != null && l_snapPoint.m_snapType == Snap.SnapType.EDGE)
            {
                m_hoverHighlight.SetActive(true);
                // The snap shape's lines are in the hit object's local space, so both endpoints
                // are converted to world space to match the world-space hover line.
                m_hoverLine.SetPosition(0, p_hit.m_transform.TransformPoint(l_snapPoint.m_shape.m_lines[0]));
                m_hoverLine.SetPosition(1, p_hit.m_transform.TransformPoint(l_snapPoint.m_shape.m_lines[1]));
                return;
            }

            m_hoverHighlight.SetActive(false);
        }

        private void UpdateSecondAxisPreview(UniversalRaycastHit p_hit)
        {
            // In SECOND_AXIS, m_secondLine holds the highlight that MeasureFirstAxis created on
            // the first edge; here it is moved onto whatever snap is hovered, of any snap type.
            LineRenderer l_lineRenderer = m_secondLine.GetComponent<LineRenderer>();

            m_endSnap = Snap.GetSnapPoint(p_hit, m_startSnap, m_mainCam);

            if (m_endSnap != null)
            {
                m_secondLine.SetActive(true);
                l_lineRenderer.SetPosition(0, p_hit.m_transform.TransformPoint(m_endSnap.m_shape.m_lines[0]));
                l_lineRenderer.SetPosition(1, p_hit.m_transform.TransformPoint(m_endSnap.m_shape.m_lines[1]));
                return;
            }

            m_secondLine.SetActive(false);
        }

        public void OnUpdatePreview(UniversalRaycastHit? p_hit)
        {
            if (!p_hit.HasValue)
            {
                // With no hit, only the outline is hidden; the state-specific previews keep their
                // last positions.
                m_outlineRenderer.enabled = false;
                return;
            }

            // Otherwise weird error spam occurs for TrackingSpace... so don't refactor out p_hit into a local...
            if (float.IsPositiveInfinity(p_hit.Value.m_point.magnitude)) return;
            UniversalRaycastHit l_hit = p_hit.Value;
            // Uses Unity's bool conversion, so a destroyed transform also stops the preview here.
            if (!l_hit.m_transform) return;

            if (l_hit.m_transform.gameObject != null)
            {
                Snap.GetSnapPoint(l_hit, m_startSnap, m_mainCam);
                UpdateOutline(l_hit);
            }

            switch (m_measureState)
            {
                case MeasureStateEnum.FIRST_AXIS:
                    UpdateFirstAxisPreview(l_hit);
                    return;
                case MeasureStateEnum.SECOND_AXIS:
                    UpdateSecondAxisPreview(l_hit);
                    return;
                case MeasureStateEnum.RESIZING:
                    // The original nullable hit is passed because MeasureResizing takes
                    // UniversalRaycastHit?.
                    MeasureResizing(p_hit);
                    return;
                default:
                    return;
            }
        }

        /// <summary>
        /// Update outline of current hovered shape.
        /// </summary>
        private void UpdateOutline(UniversalRaycastHit p_hit)
        {
            // Hits without a triangle index cannot be matched to a detected shape, so the outline
            // keeps its previous state.
            if (p_hit.m_triangleIndex == -1) return;

            GameObject l_hoveredGo = p_hit.m_transform.gameObject;
            ShapeDetection l_shapeDetect = l_hoveredGo.GetComponent<ShapeDetection>();

            if (l_shapeDetect != null)
            {
                int l_shapeId = -1;
                int l_subgroupId = -1;
                // Both ids start at -1 and must come back non-negative before a shape is fetched.
                l_shapeDetect.GetClosestShape(p_hit.m_point, p_hit.m_collider, p_hit.m_triangleIndex, ref l_shapeId, ref l_subgroupId);

                Shape l_hovered = null;

                if (l_subgroupId > -1 && l_shapeId > -1)
                {
                    l_hovered = l_shapeDetect.GetShape(l_shapeId, l_subgroupId);
                }

                if (l_hovered != null)
                {
                    // The outline is world-space, so every local shape point is converted through
                    // the hovered object's transform. The widths set below are replaced by
                    // distance-scaled ones in the next Update.
                    Vector3[] l_lines = l_hovered.m_lines.Select(p_line => l_hoveredGo.transform.TransformPoint(p_line)).ToArray();

                    m_outlineRenderer.enabled = true;
                    m_outlineRenderer.positionCount = l_lines.Length;
                    m_outlineRenderer.SetPositions(l_lines);
                    m_outlineRenderer.startWidth = m_desktopMeasureTool.LineSize;
                    m_outlineRenderer.endWidth = m_desktopMeasureTool.LineSize;
                }
            }
        }

        private GameObject CreateAngle(Vector3 p_center, float p_lineSize, Color p_color)
        {
            GameObject l_angle = new GameObject
            {
                transform =
                {
                    parent = m_measuresContainer.transform
                }
            };

            LineRenderer l_linerenderer = l_angle.AddComponent<LineRenderer>();

            // Setting a component's name renames its GameObject, giving "Angle_N", where N is the
            // current count of applied arcs.
            l_linerenderer.name = "Angle_" + m_angles.Count;
            l_linerenderer.material.color = p_color;
            // Arc points from UpdateAngle are relative to this object, which sits at the
            // intersection point.
            l_linerenderer.useWorldSpace = false;
            l_linerenderer.startWidth = p_lineSize;
            l_linerenderer.endWidth = p_lineSize;

            l_angle.transform.position = p_center;

            return l_angle;
        }

        private void AddValueLabel(AngleMeasure p_measure, Vector3 p_hitNormal, bool p_reverse)
        {
            GameObject l_container = new GameObject();
            GameObject l_valueText = new GameObject();

            // The angle between the two edge directions, in radians, used below to rotate halfway
            // from the first direction to the second.
            float l_angle = Vector3.Angle(m_currentAngleMeasure.m_firstDir, m_currentAngleMeasure.m_secondDir) * Mathf.Deg2Rad;

            Vector3 l_perpendicularDir = Vector3.Cross(p_measure.m_firstDir, p_hitNormal).normalized; // Make dir perpendicular to first line in space
            // The first direction is nudged 0.01 rad toward the in-surface perpendicular and then
            // rotated half the angle toward the second direction, giving the bisector where the
            // label sits.
            Vector3 l_tangentDir = Vector3.RotateTowards(Vector3.RotateTowards(m_currentAngleMeasure.m_firstDir, l_perpendicularDir, 0.01f, 0f), m_currentAngleMeasure.m_secondDir, l_angle / 2, 0f).normalized;

            if (p_reverse)
            {
                l_tangentDir *= -1;
                // On the reverse side the value becomes the sum of both directions' angles to the
                // flipped bisector. Example: edges 60° apart have a bisector 30° from each;
                // flipped, it is 150° from each, so the label reads 300°.
                l_angle = Vector3.Angle(m_currentAngleMeasure.m_firstDir, l_tangentDir);
                l_angle += Vector3.Angle(m_currentAngleMeasure.m_secondDir, l_tangentDir);
                l_angle *= Mathf.Deg2Rad;
            }

            // The label sits 10% beyond the arc radius, so it is outside the arc.
            Vector3 l_position = m_currentAngleMeasure.m_angle.transform.position + l_tangentDir * (m_currentAngleMeasure.m_radius * 1.1f);

            l_container.transform.parent = p_measure.m_angle.transform;
            l_container.name = "Value";

            // Lifted 0.001 along the surface normal, the same lift the arc points get.
            l_container.transform.position = l_position + p_hitNormal * 0.001f;

            l_valueText.transform.parent = l_container.transform;
            l_valueText.transform.localPosition = Vector3.zero;
            l_valueText.name = "AbsoluteValue";

            Quaternion l_rotation = Quaternion.LookRotation(-p_hitNormal, Vector3.up);
            l_container.transform.localRotation = l_rotation;

            TextMesh l_textMesh = l_valueText.AddComponent<TextMesh>();
            l_textMesh.anchor = TextAnchor.UpperCenter;
            // Rounded to whole degrees and formatted with the invariant culture, so the digits do
            // not depend on locale.
            l_textMesh.text = Mathf.Round(l_angle * Mathf.Rad2Deg).ToString(CultureInfo.InvariantCulture) + "°";
            l_textMesh.color = Color.black;
            l_textMesh.fontSize = m_desktopMeasureTool.TextSize;
            l_textMesh.characterSize = 0.01f;
        }

        private GameObject CreateAxisHighlight(Vector3 p_start, Vector3 p_end)
        {
            GameObject l_highlight = new GameObject
            {
                name = "Highlight",
                transform =
                {
                    parent = m_measuresContainer.transform
                }
            };

            LineRenderer l_highlightLine = l_highlight.AddComponent<LineRenderer>();

            l_highlightLine.loop = false;
            l_highlightLine.startColor = new Color(0f, 0.5f, 0f, 1f);
            l_highlightLine.endColor = new Color(0f, 0.5f, 0f, 1f);
            l_highlightLine.startWidth = m_desktopMeasureTool.LineSize;
            l_highlightLine.endWidth = m_desktopMeasureTool.LineSize;
            l_highlightLine.useWorldSpace = true;
            l_highlightLine.material.shader = Shader.Find("GUI/Text Shader");
            // Two positions are supplied, matching a LineRenderer's default position count of 2.
            l_highlightLine.SetPositions(new Vector3[] { p_start, p_end });

            return l_highlight;
        }

        private void MeasureFirstAxis(UniversalRaycastHit? p_raycastHit)
        {
            if (!p_raycastHit.HasValue) return;
            UniversalRaycastHit l_hit = p_raycastHit.Value;
            Transform l_hitTransform = l_hit.m_transform;

            if (l_hit.m_triangleIndex < 0 || !l_hitTransform) return;
            if (!l_hitTransform.gameObject) return;

            // The previous m_startSnap is passed in, so it can influence which snap point is
            // chosen.
            m_startSnap = Snap.GetSnapPoint(p_raycastHit.Value, m_startSnap, m_mainCam);

            // Only an edge can start an angle; a click on anything else leaves the state at
            // FIRST_AXIS.
            if (m_startSnap != null && m_startSnap.m_snapType == Snap.SnapType.EDGE)
            {
                m_firstLine = null;
                // The snap stores local coordinates, so the hit transform is kept for converting
                // the first edge to world space in MeasureSecondAxis.
                m_startTransform = l_hit.m_transform;
                m_secondLine = CreateAxisHighlight(l_hit.m_transform.TransformPoint(m_startSnap.m_shape.m_lines[0]), l_hit.m_transform.TransformPoint(m_startSnap.m_shape.m_lines[1]));
                m_measureState = MeasureStateEnum.SECOND_AXIS;
            }
        }

        private static bool LineLineIntersection(out Vector3 p_intersection, Vector3 p_linePoint1, Vector3 p_lineVec1, Vector3 p_linePoint2, Vector3 p_lineVec2)
        {
            // Returns true only for lines that lie in one plane (|d·(v1×v2)| < 0.0001) and are not
            // near-parallel. With unit directions, |v1×v2|² is sin²θ, so angles under about 0.57°
            // are rejected.
            Vector3 l_lineDiff = p_linePoint2 - p_linePoint1;

            Vector3 l_crossVec1And2 = Vector3.Cross(p_lineVec1, p_lineVec2);
            Vector3 l_crossVec3And2 = Vector3.Cross(l_lineDiff, p_lineVec2);

            if (Mathf.Abs(Vector3.Dot(l_lineDiff, l_crossVec1And2)) < 0.0001f && l_crossVec1And2.sqrMagnitude > 0.0001f)
            {
                float l_s = Vector3.Dot(l_crossVec3And2, l_crossVec1And2) / l_crossVec1And2.sqrMagnitude;
                p_intersection = p_linePoint1 + p_lineVec1 * l_s;
                return true;
            }
            else
            {
                p_intersection = Vector3.zero;
                return false;
            }
        }

        /// <summary>
        /// Returns the unit vector from p_point toward whichever endpoint is farther. Example:
        /// point at 0, endpoints at 1 and 3 gives the direction toward 3; a tie picks p_start.
        /// </summary>
        private Vector3 GetDirAway(Vector3 p_point, Vector3 p_start, Vector3 p_end)
        {
            Vector3 l_target = p_start;
            if (Vector3.Distance(p_point, p_end) > Vector3.Distance(p_point, p_start))
            {
                l_target = p_end;
            }
            return (l_target - p_point).normalized;
        }

        private void MeasureSecondAxis(UniversalRaycastHit? p_raycastHit)
        {
            if (!p_raycastHit.HasValue) return;
            UniversalRaycastHit l_hit = p_raycastHit.Value;

            if (l_hit.m_triangleIndex < 0)
            {
                // A hit without a triangle index keeps the tool waiting for a second edge.
                m_measureState = MeasureStateEnum.SECOND_AXIS;
                return;
            }

            if (!l_hit.m_transform) return;
            GameObject l_go = l_hit.m_transform.gameObject;
            if (!l_go) return;

            m_endSnap = Snap.GetSnapPoint(l_hit, m_startSnap, m_mainCam);

            if (m_endSnap == null) return;

            // Picking the same shape again is ignored and the state stays SECOND_AXIS.
            if (m_startSnap.m_shapeId == m_endSnap.m_shapeId) return;

            if (m_startSnap.m_snapType != Snap.SnapType.EDGE || m_endSnap.m_snapType != Snap.SnapType.EDGE)
            {
                // A non-edge snap on either side abandons the measurement and removes the
                // highlights.
                Destroy(m_firstLine);
                Destroy(m_secondLine);
                m_measureState = MeasureStateEnum.FIRST_AXIS;
                return;
            }

            Destroy(m_firstLine);
            Destroy(m_secondLine);

            (Vector3 l_start, Vector3 l_end) = (m_startTransform.TransformPoint(m_startSnap.m_shape.m_lines[0]), m_startTransform.TransformPoint(m_startSnap.m_shape.m_lines[1]));
            (Vector3 l_secondHitStart, Vector3 l_secondHitEnd) = (l_go.transform.TransformPoint(m_endSnap.m_shape.m_lines[0]), l_go.transform.TransformPoint(m_endSnap.m_shape.m_lines[1]));

            Vector3 l_firstDir = Vector3.Normalize(l_start - l_end);
            Vector3 l_secondDir = Vector3.Normalize(l_secondHitStart - l_secondHitEnd);

            Vector3 l_intersectionPoint;
            if (LineLineIntersection(out l_intersectionPoint, l_start, l_firstDir, l_secondHitStart, l_secondDir))
            {
                // The arc is drawn from the intersection toward each edge's farther endpoint, so
                // it spans the angle on the side where the edges actually lie.
                Vector3 l_firstLineDir = GetDirAway(l_intersectionPoint, l_start, l_end);
                Vector3 l_secondLineDir = GetDirAway(l_intersectionPoint, l_secondHitStart, l_secondHitEnd);

                GameObject l_angle = CreateAngle(l_intersectionPoint, 0.0025f, Color.black);

                m_currentAngleMeasure.m_angle = l_angle;
                m_currentAngleMeasure.m_firstDir = l_firstLineDir;
                m_currentAngleMeasure.m_secondDir = l_secondLineDir;
                // A starting radius, replaced as soon as MeasureResizing runs with the pointer's
                // distance.
                m_currentAngleMeasure.m_radius = 0.1f;

                m_measureState = MeasureStateEnum.RESIZING;
            }
            else
            {
                // Edges that do not meet in one plane, or are near-parallel, return the tool to
                // FIRST_AXIS; the highlights were already destroyed above.
                m_measureState = MeasureStateEnum.FIRST_AXIS;
            }
        }

        private void UpdateAngle(ref AngleMeasure p_angleMeasure, float p_radius, Vector3 p_hitNormal, bool p_reverse)
        {
            LineRenderer l_lineRenderer = p_angleMeasure.m_angle.GetComponent<LineRenderer>();

            int l_pointCount = 100;
            // Each step is 2π/100 ≈ 0.0628 rad (3.6°). Each half of the arc can therefore sweep at
            // most 50 steps, about 180°; once RotateTowards reaches its target, the remaining
            // points repeat it.
            float l_roundThickness = 2f * Mathf.PI / l_pointCount;

            Vector3[] l_pointArray = new Vector3[l_pointCount];

            Vector3 l_middleDir = (p_angleMeasure.m_firstDir + p_angleMeasure.m_secondDir).normalized;
            if (p_reverse)
            {
                // Flipping the midpoint makes the arc sweep through the outer side, from the first
                // direction around to the second.
                l_middleDir *= -1;
            }

            Vector3 l_firstCircleDir = p_angleMeasure.m_firstDir;

            // Make dir perpendicular to first line in space
            Vector3 l_perpendicularDir = Vector3.Cross(p_angleMeasure.m_firstDir, p_hitNormal).normalized;

            // Check if angle is 360
            if (l_middleDir.magnitude.Equals(0f))
            {
                // The sum is zero when the two directions point exactly opposite; the in-surface
                // perpendicular then serves as the middle.
                l_middleDir = l_perpendicularDir;
            }

            l_firstCircleDir = Vector3.RotateTowards(l_firstCircleDir, l_perpendicularDir, 0.01f, 0f);

            // First half: points walk from the first direction toward the middle. Example: for a
            // 90° angle, the 45° middle is reached after about 13 steps and the rest of this half
            // stays there.
            for (int i = 0; i < l_pointCount / 2; i++)
            {
                l_pointArray[i] = l_firstCircleDir * p_radius + (p_hitNormal * 0.001f);
                l_firstCircleDir = Vector3.RotateTowards(l_firstCircleDir, l_middleDir, l_roundThickness, 0f);
            }

            for (int i = l_pointCount / 2; i < l_pointCount; i++)
            {
                l_pointArray[i] = l_firstCircleDir * p_radius + (p_hitNormal * 0.001f);
                l_firstCircleDir = Vector3.RotateTowards(l_firstCircleDir, p_angleMeasure.m_secondDir, l_roundThickness, 0f);
            }

            // The final point is set to the direction reached after the last rotation, which puts
            // the arc's end on the second direction.
            l_pointArray[l_pointCount - 1] = l_firstCircleDir * p_radius + (p_hitNormal * 0.001f);

            p_angleMeasure.m_radius = p_radius;
            l_lineRenderer.positionCount = l_pointArray.Length;
            l_lineRenderer.SetPositions(l_pointArray);
        }

        private bool DirIsReverse(Vector3 p_firstDir, Vector3 p_secondDir)
        {
            // True when the two directions are more than 90° apart.
            return Vector3.Dot(p_firstDir, p_secondDir) < 0;
        }

        private void MeasureResizing(UniversalRaycastHit? p_raycastHit)
        {
            if (!p_raycastHit.HasValue) return;
            UniversalRaycastHit l_hit = p_raycastHit.Value;

            GameObject l_angle = m_currentAngleMeasure.m_angle;

            // The arc radius follows the pointer's distance from the intersection point.
            float l_radius = Vector3.Distance(l_hit.m_point, l_angle.transform.position);
            Vector3 l_hitDir = (l_hit.m_point - m_currentAngleMeasure.m_angle.transform.position).normalized;

            // The arc flips to the reverse side when the pointer is more than 90° away from the
            // second edge direction.
            bool l_reverse = DirIsReverse(m_currentAngleMeasure.m_secondDir, l_hitDir);

            UpdateAngle(ref m_currentAngleMeasure, l_radius, l_hit.m_normal, l_reverse);
        }

        private void MeasureApplyResize(UniversalRaycastHit? p_raycastHit)
        {
            if (!p_raycastHit.HasValue) return;

            // Every earlier applied arc is destroyed here, so after this call m_angles holds only
            // the arc just applied.
            DeleteAllMeasures();

            // Need to restore, because DeleteAllMeasures will delete it due to being in children
            m_angles.Add(m_currentAngleMeasure.m_angle);

            // This vector is not normalized, which does not change the sign of the dot product in
            // DirIsReverse.
            Vector3 l_hitDir = p_raycastHit.Value.m_point - m_currentAngleMeasure.m_angle.transform.position;
            bool l_reverse = DirIsReverse(m_currentAngleMeasure.m_secondDir, l_hitDir);
            AddValueLabel(m_currentAngleMeasure, p_raycastHit.Value.m_normal, l_reverse);

            m_measureState = MeasureStateEnum.FIRST_AXIS;
            // The arc now lives in m_angles; clearing the reference stops OnCancelCurrentMeasure
            // from destroying it.
            m_currentAngleMeasure.m_angle = null;
        }

        public void OnMeasure(UniversalRaycastHit? p_raycastHit)
        {
            switch (m_measureState)
            {
                case MeasureStateEnum.FIRST_AXIS:
                    MeasureFirstAxis(p_raycastHit);
                    return;

                case MeasureStateEnum.SECOND_AXIS:
                    MeasureSecondAxis(p_raycastHit);
                    return;

                case MeasureStateEnum.RESIZING:
                    MeasureApplyResize(p_raycastHit);
                    return;

                default:
                    return;
            }
        }

        /// <summary>
        /// Discards the in-progress selection, the highlights and any unapplied arc, and returns to
        /// FIRST_AXIS; applied arcs in m_angles stay.
        /// </summary>
        public void OnCancelCurrentMeasure()
        {
            DestroyCurrentLine();

            if (m_firstLine != null)
            {
                Destroy(m_firstLine);
            }

            if (m_secondLine != null)
            {
                Destroy(m_secondLine);
            }

            if (m_currentAngleMeasure.m_angle != null)
            {
                Destroy(m_currentAngleMeasure.m_angle);
            }

            m_measureState = MeasureStateEnum.FIRST_AXIS;
        }

        private void DestroyCurrentLine()
        {
            m_startSnap = null;
            m_endSnap = null;
        }

        public void DeleteAllMeasures()
        {
            foreach (var l_angle in m_angles)
            {
                Destroy(l_angle);
            }

            m_angles.Clear();
        }

        private void OnDestroy()
        {
            foreach (var l_angle in m_angles)
            {
                Destroy(l_angle);
            }
        }

        /// <summary>
        /// Holds the same container-and-three-lines layout as a plain class rather than a
        /// component. Its lifetime ends through Destroy or the finalizer, and m_isDestroyed makes
        /// repeated calls do nothing.
        /// </summary>
        private class OffsetMeasure
        {
            public GameObject m_container;
            public GameObject m_startOffset;
            public GameObject m_endOffset;

            public GameObject m_offset;

            public LineRenderer m_startOffsetLine;
            public LineRenderer m_endOffsetLine;
            public LineRenderer m_offsetLine;

            private bool m_isDestroyed = false;

            ~OffsetMeasure()
            {
                Destroy();
            }

            public void Destroy()
            {
                if (m_isDestroyed) return;

                UnityEngine.Object.Destroy(m_container);
                UnityEngine.Object.Destroy(m_startOffset);
                UnityEngine.Object.Destroy(m_endOffset);
                UnityEngine.Object.Destroy(m_offset);

                m_container = null;
                m_startOffset = null;
                m_endOffset = null;
                m_offset = null;

                m_isDestroyed = true;
            }

            public static OffsetMeasure Create(Transform p_parent)
            {
                GameObject l_container = new GameObject
                {
                    name = "Measure",
                    transform = { parent = p_parent }
                };

                // One material instance, shared by all three lines through the clones below.
                Material l_standardMaterial = new Material(Shader.Find("Particles/Standard Unlit"));

                OffsetMeasure measure = new OffsetMeasure
                {
                    m_container = l_container
                };

                // Init all offsets
                measure.m_startOffset = new GameObject
                {
                    name = "StartOffset",
                    transform = { parent = l_container.transform }
                };

                measure.m_startOffsetLine = measure.m_startOffset.AddComponent<LineRenderer>();
                measure.m_startOffsetLine.positionCount = 2;
                measure.m_startOffsetLine.startWidth = 0.001f;
                measure.m_startOffsetLine.endWidth = 0.001f;
                measure.m_startOffsetLine.useWorldSpace = true;
                measure.m_startOffsetLine.gameObject.SetActive(false);
                measure.m_startOffsetLine.startColor = Color.black;
                measure.m_startOffsetLine.endColor = Color.black;
                measure.m_startOffsetLine.material = l_standardMaterial;

                // Offset and EndOffset are clones of the configured, inactive StartOffset, so all
                // three share width, color and material and stay inactive until SetActive.
                measure.m_offset = Instantiate(measure.m_startOffset, l_container.transform);
                measure.m_offset.name = "Offset";
                measure.m_offsetLine = measure.m_offset.GetComponent<LineRenderer>();

                measure.m_endOffset = Instantiate(measure.m_startOffset, l_container.transform);
                measure.m_endOffset.name = "EndOffset";
                measure.m_endOffsetLine = measure.m_endOffset.GetComponent<LineRenderer>();

                return measure;
            }

            public void SetActive(bool p_active)
            {
                m_startOffset.SetActive(p_active);
                m_endOffset.SetActive(p_active);
                m_offset.SetActive(p_active);
            }
        }

        /// <summary>
        /// m_firstDir and m_secondDir are unit vectors from the intersection along each edge;
        /// m_angle is the arc object placed at that intersection.
        /// </summary>
        private struct AngleMeasure
        {
            public GameObject m_angle;
            public float m_radius;

            public Vector3 m_firstDir;
            public Vector3 m_secondDir;
        }

        /// <summary>
        /// These values follow the click order: first edge, then second edge, then applying the arc
        /// radius.
        /// </summary>
        private enum MeasureStateEnum
        {
            FIRST_AXIS,
            SECOND_AXIS,
            RESIZING
        }
    }
}
