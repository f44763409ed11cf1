/*
 * Implements an interactive ruler that measures the distance between two picked surface points.
 * Pointer hits arrive through OnUpdatePreview, OnMeasure and OnCancelCurrentMeasure and go to
 * whichever trio of delegates is current, which forms a small state machine: idle, then placing
 * the second point, or moving the label of an existing measure. Hover feedback comes from
 * Snap.GetSnapPoint (preview sphere), ShapeDetection (shape outline) and a preview line. A
 * finished OffsetMeasure gets a millimetre TextMesh label and is stored in m_measures. Each frame,
 * Update turns labels to face the camera and scales labels and line widths by distance. Awake must
 * run before any API call, because it builds the containers and sets the first delegates.
 */
using Interact.Geometry;
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace Interact.Immersion.Tools
{
    public class RulerTool : MonoBehaviour, IMeasureTool
    {
        // Current
        private Snap.SnapPoint m_startSnap = null;
        /// <summary>
        /// PlaceSecondPoint sets this to null at its start and assigns it only for hits on a mesh
        /// triangle, so FinishLine fails for any other click.
        /// </summary>
        private Snap.SnapPoint m_endSnap = null;
        private GameObject m_previewLine;
        /// <summary>
        /// Object moved while editing a label: either the tagged label that was clicked, or the
        /// value holder made by AddValueTextToCurrentMeasure.
        /// </summary>
        private GameObject m_currentLabel;
        /// <summary>
        /// Small sphere that shows where the next click will land.
        /// </summary>
        private GameObject m_previewSnap;

        /// <summary>
        /// Supplies LineSize and TextSize. It must sit on the same GameObject, because Awake reads
        /// it before building the preview line.
        /// </summary>
        DesktopMeasureTool m_desktopMeasureTool;
        private Camera m_mainCam;
        private GameObject m_container;
        private GameObject m_measuresContainer;
        /// <summary>
        /// Single renderer, reused to draw the outline of whichever shape is hovered.
        /// </summary>
        private LineRenderer m_outlineRenderer;

        private delegate void CurrentUpdateDelegate(UniversalRaycastHit? p_hit);
        private delegate void CurrentHandlerDelegate(UniversalRaycastHit? p_hit);
        private delegate void CurrentCancelerDelegate();
        /// <summary>
        /// These three fields hold the tool's state, and every transition sets all three together
        /// so hover, click and cancel stay consistent. Idle is UpdateFirstPoint, PlaceFirstPoint
        /// and a no-op. Second point is UpdateSecondPoint, PlaceSecondPoint and
        /// CancelMeasureSecondPoint. Label move is UpdateLabelPosition, EditLabelPosition and
        /// CancelMeasureLabelPosition.
        /// </summary>
        private CurrentUpdateDelegate m_currentUpdater;
        private CurrentHandlerDelegate m_currentHandler;
        private CurrentCancelerDelegate m_currentCanceler;

        /// <summary>
        /// Finished measures. DeleteAllMeasures and OnDestroy call Destroy on each entry before
        /// clearing the list.
        /// </summary>
        [SerializeField] internal List<OffsetMeasure> m_measures;
        /// <summary>
        /// Measure under construction or being edited. It is set to null after a successful finish
        /// and after a label cancel.
        /// </summary>
        private OffsetMeasure m_currentOffsetMeasure;

        private void Awake()
        {
            // Must come first: CreatePreview below already reads LineSize from this component.
            m_desktopMeasureTool = GetComponent<DesktopMeasureTool>();

            //Create Container
            m_container = new GameObject("Ruler Container") { transform = { position = Vector3.zero } };
            //Create Preview
            m_previewLine = CreatePreview(Vector3.zero, Vector3.zero, m_desktopMeasureTool.LineSize, new Color32(189, 150, 26, 255));

            // The sphere's collider is removed right after with DestroyImmediate, so physics
            // raycasts can never hit the preview itself.
            m_previewSnap = GameObject.CreatePrimitive(PrimitiveType.Sphere);
            m_previewSnap.name = "Snapping Point";
            m_previewSnap.transform.parent = m_container.transform;
            m_previewSnap.transform.localPosition = Vector3.zero;
            // Only a starting size; SetSnapPreviewPosition rescales the sphere by its camera
            // distance on every hover.
            m_previewSnap.transform.localScale = new Vector3(0.01f, 0.01f, 0.01f);
            m_previewSnap.transform.localRotation = Quaternion.identity;

            // This material is created for the sphere alone, so the later writes to
            // sharedMaterial.color recolour only this preview.
            m_previewSnap.GetComponent<MeshRenderer>().material = new Material(Shader.Find("GUI/Text Shader")) { name = "Preview Shader", shader = Shader.Find("GUI/Text Shader"), color = Color.yellow };
            m_previewSnap.SetActive(false);
            DestroyImmediate(m_previewSnap.GetComponent<SphereCollider>());

            // Reuses a LineRenderer already on the object, if there is one, instead of adding a
            // second.
            m_outlineRenderer = gameObject.GetComponent<LineRenderer>() ? gameObject.GetComponent<LineRenderer>() : gameObject.AddComponent<LineRenderer>();
            // Requires a DesktopNavigation in the scene with a Camera among its children; every
            // distance-based scaling uses this camera.
            m_mainCam = FindFirstObjectByType<Immersion.DesktopNavigation.DesktopNavigation>().gameObject.GetComponentInChildren<Camera>();
            // Parent of every measure; UpdateMeasureLabels walks only this subtree.
            m_measuresContainer = new GameObject() { name = "Measures", transform = { parent = m_container.transform } };
            // Start in the idle state, where cancel does nothing.
            m_currentUpdater = UpdateFirstPoint;
            m_currentHandler = PlaceFirstPoint;
            m_currentCanceler = () => { };
        }

        /// <summary>
        /// Builds a two-point LineRenderer under the container. Its positions are local, but the
        /// container sits at the origin, so the world positions written later by HighlightMeasure
        /// and UpdateSecondPoint land where intended.
        /// </summary>
        GameObject CreatePreview(Vector3 p_start, Vector3 p_end, float p_lineSize, Color p_color)
        {
            GameObject l_previewLine = new GameObject() { name = "Measure Preview", transform = { parent = m_container.transform } };
            LineRenderer l_previewRenderer = l_previewLine.AddComponent<LineRenderer>();

            l_previewRenderer.material = new Material(Shader.Find("GUI/Text Shader"));
            l_previewRenderer.startColor = p_color;
            l_previewRenderer.endColor = p_color;

            l_previewRenderer.useWorldSpace = false;

            l_previewRenderer.startWidth = p_lineSize;
            l_previewRenderer.endWidth = p_lineSize;
            l_previewRenderer.SetPosition(0, p_start);
            l_previewRenderer.SetPosition(1, p_end);
            return l_previewLine;
        }

        // Update is called once per frame
        private void Update()
        {
            // Runs every frame, so labels and line widths track camera movement.
            UpdateMeasureLabels();
        }

        private void UpdateMeasureLabels()
        {
            // Collects the transforms under the measures container, including nested label
            // holders.
            Transform[] l_transforms = m_measuresContainer.GetComponentsInChildren<Transform>();
            foreach (Transform l_transform in l_transforms)
            {
                Vector3 l_camPos = m_mainCam.transform.position;
                TextMesh l_text = l_transform.GetComponent<TextMesh>();
                if (l_text)
                {
                    // Looks at the camera position mirrored through the label, so the label's
                    // forward points away from the camera and the TextMesh reads correctly.
                    // Example: label at (0,0,0), camera at (0,0,-5), look target (0,0,5).
                    l_text.transform.LookAt(2 * l_text.transform.position - l_camPos);
                    // Scale equals camera distance clamped to 0–10. A label 3 units away gets
                    // scale 3, one 25 away gets 10, so apparent size stays roughly constant up to
                    // 10.
                    float l_scale = Mathf.Clamp(Vector3.Distance(l_transform.position, l_camPos), 0f, 10f);
                    l_transform.localScale = new Vector3(l_scale, l_scale, l_scale);
                }
                LineRenderer l_line = l_transform.GetComponent<LineRenderer>();
                if (l_line)
                {
                    // Each end's width grows with that end's distance from the camera. With
                    // LineSize 0.005, an end 2 units away is drawn 0.01 wide.
                    l_line.startWidth = Vector3.Distance(l_line.GetPosition(0), l_camPos) * m_desktopMeasureTool.LineSize;
                    l_line.endWidth = Vector3.Distance(l_line.GetPosition(1), l_camPos) * m_desktopMeasureTool.LineSize;
                }
            }
        }

        /// <summary>
        /// Draws the outline of the detected shape under the hit. A triangle index of -1 means no
        /// mesh triangle was hit. The early returns leave the renderer as it was; UpdateFirstPoint
        /// disables it before calling, so it stays hidden there.
        /// </summary>
        private void UpdateOutline(UniversalRaycastHit p_hit)
        {
            if (p_hit.m_triangleIndex == -1)
            {
                return;
            }

            GameObject l_hoveredGo = p_hit.m_transform.gameObject;
            ShapeDetection l_ShapeDetection = l_hoveredGo.GetComponent<ShapeDetection>();
            if (!l_ShapeDetection)
            {
                return;
            }

            int l_primitive = -1;
            int l_shapeId = -1;

            // Both ids are passed by ref and remain -1 when no shape is close enough.
            l_ShapeDetection.GetClosestShape(p_hit.m_point, p_hit.m_collider, p_hit.m_triangleIndex, ref l_primitive, ref l_shapeId);

            // No shape detected (no primitive / shape id).
            if (l_primitive == -1 || l_shapeId == -1)
            {
                return;
            }

            var l_currentShape = l_ShapeDetection.GetShape(l_primitive, l_shapeId);

            if (l_currentShape != null)
            {
                // The shape's line points are in the hovered object's local space and are
                // converted to world space with its transform.
                Vector3[] l_positions = l_currentShape.m_lines.Select(p_line => l_hoveredGo.transform.TransformPoint(p_line)).ToArray();

                m_outlineRenderer.enabled = true;
                m_outlineRenderer.positionCount = l_positions.Length;
                m_outlineRenderer.SetPositions(l_positions);

                m_outlineRenderer.startWidth = m_desktopMeasureTool.LineSize;
                m_outlineRenderer.endWidth = m_desktopMeasureTool.LineSize;
            }
            else
            {
                m_outlineRenderer.enabled = false;
            }
        }

        #region API
        /// <summary>
        /// Public entry points: each forwards to the current delegate, so the same call does
        /// different things depending on the state.
        /// </summary>
        public void OnUpdatePreview(UniversalRaycastHit? p_hit)
        {
            m_currentUpdater(p_hit);
        }

        public void OnMeasure(UniversalRaycastHit? p_raycastHit)
        {
            m_currentHandler(p_raycastHit);
        }

        public void OnCancelCurrentMeasure()
        {
            m_currentCanceler();
        }

        /// <summary>
        /// A null start snap makes the lifted comparison null against a value, which yields true.
        /// </summary>
        public bool FirstPinch()
        {
            return m_startSnap?.m_point != Vector3.negativeInfinity;
        }

        /// <summary>
        /// PlaceSecondPoint calls this just before storing a new measure, so after any finish the
        /// list holds only that newest measure.
        /// </summary>
        public void DeleteAllMeasures()
        {
            foreach (OffsetMeasure l_measure in m_measures)
            {
                l_measure.Destroy();
            }
            m_measures.Clear();
        }
        private void OnDestroy()
        {
            foreach (OffsetMeasure l_measure in m_measures)
            {
                l_measure.Destroy();
            }
            m_measures.Clear();
        }
        #endregion

        /// <summary>
        /// Handles a click while idle. Null hits, infinite points and hits without a transform are
        /// ignored. A click on a RulerLabelTag starts label editing. A click on a mesh triangle
        /// creates a measure and waits for the second point. Any other hit leaves the tool idle.
        /// </summary>
        private void PlaceFirstPoint(UniversalRaycastHit? p_hit)
        {
            if (p_hit == null)
                return;

            var l_hit = (UniversalRaycastHit)p_hit;
            // An infinite point magnitude marks a hit that produced no real point.
            if (float.IsPositiveInfinity(l_hit.m_point.magnitude) || !l_hit.m_transform)
            {
                return;
            }

            if (l_hit.m_transform.GetComponent<RulerLabelTag>())
            {
                // Relies on the label's great-grandparent carrying the OffsetMeasure component.
                OffsetMeasure l_measure = l_hit.m_transform.parent.parent.parent.GetComponent<OffsetMeasure>();
                m_currentOffsetMeasure = l_measure;
                m_currentLabel = l_hit.m_transform.gameObject;
                // Loads the measure's snaps into the shared fields so CalcLabelTransform and
                // UpdateMeasureOffsetLines work on the edited measure.
                m_startSnap = l_measure.m_start;
                m_endSnap = l_measure.m_end;

                m_currentHandler = EditLabelPosition;
                m_currentUpdater = UpdateLabelPosition;
                m_currentCanceler = CancelMeasureLabelPosition;
            }
            else
            {
                if (l_hit.m_triangleIndex >= 0)
                {
                    if (l_hit.m_transform != null && l_hit.m_transform.gameObject != null)
                    {
                        // When GetSnapPoint returns null, the raw hit point becomes a VERTEX snap
                        // with shape id -1. The previous start snap is passed in as GetSnapPoint's
                        // second argument.
                        m_startSnap =
                            Snap.GetSnapPoint(l_hit, m_startSnap, m_mainCam, Snap.SnapType.ALL) ??
                            new Snap.SnapPoint { m_origin = l_hit.m_origin, m_point = l_hit.m_point, m_shapeId = -1, m_snapType = Snap.SnapType.VERTEX };
                    }

                    // The measure is created now so PlaceSecondPoint can write offset lines into
                    // it; canceling or a failed finish destroys it.
                    m_currentOffsetMeasure = OffsetMeasure.Create(m_measuresContainer.transform);
                    m_currentOffsetMeasure.m_start = m_startSnap;

                    m_currentHandler = PlaceSecondPoint;
                    m_currentUpdater = UpdateSecondPoint;
                    m_currentCanceler = CancelMeasureSecondPoint;
                }
            }
        }

        /// <summary>
        /// Hover handling while idle. A null hit hides the outline and sphere. Otherwise the sphere
        /// moves to the snap point, blue for a CIRCLE snap and yellow for anything else. Hovering a
        /// label highlights its measure through the preview line; hovering any other collider hides
        /// that line.
        /// </summary>
        private void UpdateFirstPoint(UniversalRaycastHit? p_hit)
        {
            if (p_hit == null)
            {
                m_outlineRenderer.enabled = false;
                m_previewSnap.SetActive(false);
                return;
            }

            m_previewSnap.SetActive(true);

            var l_hit = (UniversalRaycastHit)p_hit;
            // An infinite point returns early and leaves the sphere visible at its previous
            // position.
            if (float.IsPositiveInfinity(l_hit.m_point.magnitude))
                return;

            //Preview is not in the center, when both are switched
            l_hit = (UniversalRaycastHit)p_hit;

            m_outlineRenderer.enabled = false;
            if (l_hit.m_transform != null)
            {
                Snap.SnapPoint l_snapPoint = Snap.GetSnapPoint(l_hit, m_startSnap, m_mainCam, Snap.SnapType.ALL);
                m_previewSnap.GetComponent<MeshRenderer>().sharedMaterial.color = l_snapPoint != null && l_snapPoint.m_snapType == Snap.SnapType.CIRCLE ? Color.blue : Color.yellow;
                SetSnapPreviewPosition(l_snapPoint != null ? l_snapPoint.m_point : l_hit.m_point);

                UpdateOutline(l_hit);
            }

            // Only hits with a collider change the preview line, so hits without one leave any
            // highlight as it is.
            if (p_hit?.m_collider != null)
            {
                if (p_hit?.m_transform.GetComponent<RulerLabelTag>() != null)
                {
                    HighlightMeasure(p_hit?.m_transform.gameObject);
                }
                else
                {
                    m_previewLine.SetActive(false);
                }
            }
        }

        /// <summary>
        /// Relies on the label's grandparent holding the measure's LineRenderer. Its two local
        /// endpoints plus that object's position give world points; this holds while the line
        /// object is unrotated and unscaled.
        /// </summary>
        private void HighlightMeasure(GameObject p_measure)
        {
            LineRenderer l_line = p_measure.transform.parent.parent.GetComponent<LineRenderer>();
            LineRenderer l_previewLine = m_previewLine.GetComponent<LineRenderer>();
            if (l_line && l_previewLine)
            {
                l_previewLine.gameObject.SetActive(true);
                l_previewLine.positionCount = 2;
                l_previewLine.SetPosition(0, l_line.GetPosition(0) + l_line.transform.position);
                l_previewLine.SetPosition(1, l_line.GetPosition(1) + l_line.transform.position);
            }
        }

        /// <summary>
        /// Assumes p_lineVec has unit length; otherwise the result is scaled by its squared length.
        /// Example: line point (0,0,0), vector (0,1,0), point (3,2,0) gives (0,2,0).
        /// </summary>
        private static Vector3 ProjectPointOnLine(Vector3 p_linePoint, Vector3 p_lineVec, Vector3 p_point)
        {
            float l_s = Vector3.Dot(p_point - p_linePoint, p_lineVec);
            return p_linePoint + p_lineVec * l_s;
        }

        /// <summary>
        /// Second click. A null hit is ignored and the state is kept. Otherwise the end snap is
        /// computed, circle cases are adjusted, and FinishLine decides between storing the measure
        /// and destroying it; either way the tool returns to idle.
        /// </summary>
        private void PlaceSecondPoint(UniversalRaycastHit? p_hit)
        {
            if (p_hit == null)
            {
                return;
            }

            var l_hit = (UniversalRaycastHit)p_hit;
            m_endSnap = null;
            if (l_hit.m_triangleIndex >= 0 && l_hit.m_transform != null && l_hit.m_transform.gameObject != null)
            {
                Snap.SnapPoint l_endSnap =
                    Snap.GetSnapPoint(l_hit, m_startSnap, m_mainCam, Snap.SnapType.ALL) ??
                    new Snap.SnapPoint { m_origin = l_hit.m_origin, m_point = l_hit.m_point, m_shapeId = -1, m_snapType = Snap.SnapType.VERTEX };

                // Special case for two CIRCLE snaps at distinct points whose axes are exactly
                // parallel or antiparallel. The check compares normalized vectors with ==, so axes
                // that are only nearly parallel skip it.
                if (m_startSnap.m_snapType == Snap.SnapType.CIRCLE &&
                    l_endSnap.m_snapType == Snap.SnapType.CIRCLE &&
                    Vector3.Distance(m_startSnap.m_point, l_endSnap.m_point) > float.Epsilon
                    )
                {
                    if (m_startSnap.m_axis.normalized == l_endSnap.m_axis.normalized || m_startSnap.m_axis.normalized == -l_endSnap.m_axis.normalized)
                    {
                        // Projects the start point onto the line through the end point along the
                        // end axis. Example: start (1,0,0), end (0,5,0), axis (0,1,0) gives offset
                        // point (0,0,0).
                        Vector3 l_offsetPoint = ProjectPointOnLine(l_endSnap.m_point, l_endSnap.m_axis, m_startSnap.m_point);

                        // If the start lies at least about 1 mm off that axis line, the end point
                        // moves to the offset point. An offset line is drawn from the original end
                        // to it, and the measure then spans the perpendicular gap (1 in the
                        // example).
                        if (Mathf.Round(Vector3.Distance(m_startSnap.m_point, l_offsetPoint) * 1000) > 0)
                        {
                            m_currentOffsetMeasure.m_isOffset = true;
                            m_currentOffsetMeasure.m_startOffset.SetActive(true);
                            m_currentOffsetMeasure.m_startOffsetLine.SetPosition(0, l_endSnap.m_point);
                            m_currentOffsetMeasure.m_startOffsetLine.SetPosition(1, l_offsetPoint);

                            l_endSnap.m_point = l_offsetPoint;

                            m_endSnap = l_endSnap;
                        }
                        // When the branch above ran, the end point already equals the offset point
                        // and this test is 0. The end offset line therefore appears only when the
                        // start lay on the end axis line.
                        if (Mathf.Round(Vector3.Distance(l_endSnap.m_point, l_offsetPoint) * 1000) > 0)
                        {
                            m_currentOffsetMeasure.m_endOffsetLine.SetPosition(0, m_startSnap.m_point);
                            m_currentOffsetMeasure.m_endOffsetLine.SetPosition(1, l_offsetPoint);
                            m_currentOffsetMeasure.m_endOffset.SetActive(true);
                        }
                    }
                }
                // The same circle was picked twice at the same point. The click is projected into
                // the plane with normal m_axis, and the end point moves m_radius toward it.
                // Example: point (0,0,0), axis (0,1,0), click (2,0.3,0), radius 0.05 gives end
                // (0.05,0,0), a one-radius measure.
                if (m_startSnap.m_snapType == Snap.SnapType.CIRCLE && l_endSnap?.m_shapeId == m_startSnap.m_shapeId && Vector3.Distance(m_startSnap.m_point, l_endSnap.m_point) < float.Epsilon)
                {
                    Vector3 l_dir = ProjectPointOnPlane(m_startSnap.m_axis, m_startSnap.m_point, l_hit.m_point) - l_endSnap.m_point;
                    Vector3 l_point = l_dir.normalized * l_endSnap.m_radius;
                    l_endSnap.m_point = l_endSnap.m_point + l_point;
                }
                m_endSnap = l_endSnap;
                m_currentOffsetMeasure.m_end = l_endSnap;
            }
            // Order matters: old measures are deleted first, so the new label is named Value_0.
            // Labels and offset lines use m_currentOffsetMeasure, so both run before it is stored
            // and set to null.
            if (FinishLine())
            {
                DeleteAllMeasures();

                AddValueTextToCurrentMeasure();

                UpdateMeasureOffsetLines();

                m_measures.Add(m_currentOffsetMeasure);
                m_currentOffsetMeasure = null;
                m_previewLine.SetActive(false);

                m_currentHandler = PlaceFirstPoint;
                m_currentUpdater = UpdateFirstPoint;
                m_currentCanceler = () => { };
            }
            else
            {
                m_currentOffsetMeasure.Destroy();

                m_currentHandler = PlaceFirstPoint;
                m_currentUpdater = UpdateFirstPoint;
                m_currentCanceler = () => { };
            }
        }

        /// <summary>
        /// Hover handling while the second point is pending. The sphere moves to the snapped
        /// position and the preview line is stretched from the start point to it, with its width
        /// reset to LineSize every call.
        /// </summary>
        public void UpdateSecondPoint(UniversalRaycastHit? p_hit)
        {
            if (p_hit == null)
            {
                m_previewSnap.SetActive(false);
            }
            m_previewSnap.SetActive(true);

            if (p_hit?.m_transform)
            {
                UniversalRaycastHit l_hit = (UniversalRaycastHit)p_hit;
                Snap.SnapPoint l_endSnap = Snap.GetSnapPoint(l_hit, m_startSnap, m_mainCam, Snap.SnapType.ALL);
                m_previewSnap.GetComponent<MeshRenderer>().sharedMaterial.color = l_endSnap != null && l_endSnap.m_snapType == Snap.SnapType.CIRCLE ? Color.blue : Color.yellow;
                SetSnapPreviewPosition(l_endSnap != null ? l_endSnap.m_point : l_hit.m_point);

                UpdateOutline(l_hit);
            }

            LineRenderer l_previewRenderer = m_previewLine.GetComponent<LineRenderer>();

            m_previewLine.SetActive(true);
            if (m_startSnap != null)
            {
                l_previewRenderer.SetPosition(0, m_startSnap.m_point);
                l_previewRenderer.SetPosition(1, m_previewSnap.transform.position);
            }

            l_previewRenderer.startWidth = m_desktopMeasureTool.LineSize;
            l_previewRenderer.endWidth = m_desktopMeasureTool.LineSize;
        }

        /// <summary>
        /// Discards the pending measure and returns to idle; m_startSnap is kept and is passed to
        /// later GetSnapPoint calls.
        /// </summary>
        public void CancelMeasureSecondPoint()
        {
            m_currentOffsetMeasure.Destroy();
            m_previewLine.SetActive(false);

            m_currentHandler = PlaceFirstPoint;
            m_currentUpdater = UpdateFirstPoint;
            m_currentCanceler = () => { };
        }

        /// <summary>
        /// Places a holder object at the midpoint of the two snaps, with a TextMesh child showing
        /// the rounded distance in millimetres. Example: a length of 0.1234 gives 123.4, rounded to
        /// "123 mm". InvariantCulture keeps the number format independent of locale.
        /// </summary>
        private void AddValueTextToCurrentMeasure()
        {
            Vector3 l_start = m_startSnap.m_point;
            Vector3 l_end = m_endSnap.m_point;
            GameObject m_value = new GameObject { name = "Value_" + m_measures.Count.ToString(), transform = { parent = m_currentOffsetMeasure.m_offset.transform, position = new Vector3((l_start.x + l_end.x) / 2, (l_start.y + l_end.y) / 2, (l_start.z + l_end.z) / 2) } };
            GameObject l_valueGo = new GameObject { name = "AbsoluteValue", transform = { parent = m_value.transform, localPosition = Vector3.zero, rotation = Quaternion.identity, localRotation = Quaternion.identity } };

            // Uses the same clamped camera-distance scale as UpdateMeasureLabels, so the label
            // does not jump on its first frame.
            float l_scale = Mathf.Clamp(Vector3.Distance(l_valueGo.transform.position, m_mainCam.transform.position), 0f, 10f);
            l_valueGo.transform.localScale = new Vector3(l_scale, l_scale, l_scale);
            TextMesh l_textMesh = l_valueGo.AddComponent<TextMesh>();
            l_textMesh.anchor = TextAnchor.UpperCenter;
            l_textMesh.text = (Mathf.Round(Vector3.Distance(l_start, l_end) * 1000)).ToString(System.Globalization.CultureInfo.InvariantCulture) + " mm";
            l_textMesh.color = Color.black;
            l_textMesh.fontSize = m_desktopMeasureTool.TextSize;
            l_textMesh.characterSize = 0.01f;

            // The holder, not the TextMesh child, becomes the current label.
            m_currentLabel = m_value;
        }

        /// <summary>
        /// Fails if either snap is missing. Otherwise it hides the preview line and rejects only
        /// two VERTEX snaps at the same point; Unity's Vector3 == treats points closer than about
        /// 1e-5 as equal.
        /// </summary>
        private bool FinishLine()
        {
            if (m_startSnap == null || m_endSnap == null) return false;
            m_previewLine.SetActive(false);

            return !(m_startSnap.m_snapType == Snap.SnapType.VERTEX && m_endSnap.m_snapType == Snap.SnapType.VERTEX && m_startSnap.m_point == m_endSnap.m_point);
        }

        /// <summary>
        /// A click with any hit ends label editing, leaving the label where the last hover placed
        /// it; a null hit is ignored.
        /// </summary>
        private void EditLabelPosition(UniversalRaycastHit? p_hit)
        {
            if (p_hit == null)
                return;

            m_currentHandler = PlaceFirstPoint;
            m_currentUpdater = UpdateFirstPoint;
            m_currentCanceler = () => { };
        }

        /// <summary>
        /// While a label is moved, the sphere is hidden and each hover repositions the label and
        /// refreshes the offset lines.
        /// </summary>
        private void UpdateLabelPosition(UniversalRaycastHit? p_hit)
        {
            m_previewSnap.SetActive(false);

            if (p_hit != null)
            {
                UpdateLabeling((UniversalRaycastHit)p_hit);
            }
        }

        //Global functions
        private static bool ClosestPointsOnTwoLines(out Vector3 p_closestPointLine1, out Vector3 p_closestPointLine2, Vector3 p_linePoint1, Vector3 p_lineVec1, Vector3 p_linePoint2, Vector3 p_lineVec2)
        {
            p_closestPointLine1 = Vector3.zero;
            p_closestPointLine2 = Vector3.zero;

            // Solves for the two line parameters that minimise the distance between the lines. A
            // zero denominator means parallel lines; it returns false with both outputs left at
            // zero.
            float l_constA = Vector3.Dot(p_lineVec1, p_lineVec1);
            float l_constB = Vector3.Dot(p_lineVec1, p_lineVec2);
            float l_constC = Vector3.Dot(p_lineVec2, p_lineVec2);

            float l_constDen = l_constA * l_constC - l_constB * l_constB;
            if (l_constDen == 0)
            {
                return false;
            }

            Vector3 l_lineDifference = p_linePoint1 - p_linePoint2;
            float l_e = Vector3.Dot(p_lineVec1, l_lineDifference);
            float l_f = Vector3.Dot(p_lineVec2, l_lineDifference);
            float l_varX = (l_constB * l_f - l_e * l_constC) / l_constDen;
            float l_varY = (l_constA * l_f - l_e * l_constB) / l_constDen;

            p_closestPointLine1 = p_linePoint1 + (p_lineVec1 * l_varX);
            p_closestPointLine2 = p_linePoint2 + (p_lineVec2 * l_varY);

            return true;
        }
        /// <summary>
        /// Positive on the side the normal points to; the value is scaled by the normal's length if
        /// that is not 1.
        /// </summary>
        private static float SignedDistancePlanePoint(Vector3 p_planeNormal, Vector3 p_planePoint, Vector3 p_point)
        {
            return Vector3.Dot(p_planeNormal, p_point - p_planePoint);
        }
        /// <summary>
        /// Projects a point onto a plane
        /// </summary>
        private static Vector3 ProjectPointOnPlane(Vector3 p_planeNormal, Vector3 p_planePoint, Vector3 p_point)
        {
            // The distance uses the raw normal but the offset uses the normalized one, so the
            // projection is exact only for a unit normal.
            float l_s = SignedDistancePlanePoint(p_planeNormal, p_planePoint, p_point);
            l_s *= -1;
            Vector3 l_vecS = p_planeNormal.normalized * l_s;
            return p_point + l_vecS;
        }
        /// <summary>
        /// Clamps a point between two endpoints at a desired position
        /// </summary>
        private Vector3 ClampDistBetweenTwoPoints(Vector3 p_min, Vector3 p_max, Vector3 p_point)
        {
            // Keeps a point on the segment: if it is farther from p_max than the segment length it
            // snaps to p_min, else if farther from p_min it snaps to p_max. Example with
            // (0,0,0)–(1,0,0): (-0.5,0,0) gives the min, and (1.2,0,0) gives the max.
            float l_distEndPoints = Vector3.Distance(p_min, p_max);
            if (Vector3.Distance(p_max, p_point) > l_distEndPoints)
            {
                p_point = p_min;
            }
            else
            if (Vector3.Distance(p_min, p_point) > l_distEndPoints)
            {
                p_point = p_max;
            }
            return p_point;
        }

        private void CalcLabelTransform(UniversalRaycastHit p_hit, GameObject p_label, Vector3 p_start, Vector3 p_end)
        {
            Vector3 l_pointOnLine;
            // The second output is the point on the measure line closest to the pointer ray, which
            // sets where along the line the label goes. The returned bool is ignored.
            ClosestPointsOnTwoLines(out _, out l_pointOnLine, p_hit.m_origin, p_hit.m_direction, p_start, (p_start - p_end).normalized);

            Vector3 l_dir = p_hit.m_normal;
            Vector3 l_lineDir = (p_end - p_start).normalized;

            if (m_startSnap.m_snapType == Snap.SnapType.CIRCLE)
            {
                // For circle starts, the label normal is built from the axis component
                // perpendicular to the line; its sign is corrected just below.
                l_dir = Vector3.Cross(Vector3.Cross(m_startSnap.m_axis, l_lineDir), l_lineDir);
            }

            //Calc Camera and normal position
            Vector3 l_mainCamDir = (m_startSnap.m_point - m_mainCam.transform.position).normalized;
            float l_oldAngle = Vector3.Dot(l_mainCamDir, l_dir);
            // Flips the normal when it points more away from the camera than toward it, so the
            // label faces the viewer.
            if (Vector3.Dot(l_mainCamDir, -l_dir) < l_oldAngle)
            {
                l_dir *= -1;
            }

            Vector3 l_ortho = Vector3.Cross(l_lineDir, l_dir).normalized;
            Vector3 l_linePoint = p_hit.m_point;
            Vector3 l_lineVec = (m_mainCam.transform.position - p_hit.m_point).normalized;

            // Intersects the ray from the hit toward the camera with the plane through p_start;
            // that point decides on which side the label's up vector should point.
            LinePlaneIntersection(out Vector3 l_orthoCamNormalPoint, l_linePoint, l_lineVec, l_dir, p_start);

            if (Vector3.Dot((l_orthoCamNormalPoint - p_end).normalized, l_ortho.normalized) > 0)
            {
                l_ortho *= -1;
            }

            Vector3 l_newPos = ClampDistBetweenTwoPoints(p_start, p_end, l_pointOnLine);

            // The 0.001 offset along the normal lifts the label slightly off the surface.
            l_newPos += l_dir * 0.001f;

            p_label.transform.position = l_newPos;
            // The label looks away from the normal, so it reads from the camera side, with l_ortho
            // as its up vector.
            p_label.transform.LookAt(l_newPos - l_dir, l_ortho);
        }

        /// <summary>
        /// Uses the drawn offset line's endpoints rather than the snaps, so the label follows the
        /// line actually shown.
        /// </summary>
        private void UpdateLineLabelPosition(UniversalRaycastHit p_hit)
        {
            LineRenderer l_measureRenderer = m_currentOffsetMeasure.m_offsetLine;
            Vector3 l_start = l_measureRenderer.GetPosition(0);
            Vector3 l_end = l_measureRenderer.GetPosition(1);
            CalcLabelTransform(p_hit, m_currentLabel, l_start, l_end);
        }

        private void UpdateLabeling(UniversalRaycastHit p_hit)
        {
            UpdateLineLabelPosition(p_hit);
            UpdateMeasureOffsetLines();
        }

        /// <summary>
        /// A zero vector normalizes to zero, so the result is also zero.
        /// </summary>
        private static Vector3 SetVectorLength(Vector3 p_vector, float p_size)
        {
            //normalize the vector
            Vector3 l_vectorNormalized = Vector3.Normalize(p_vector);

            //scale the vector
            return l_vectorNormalized * p_size;
        }

        /// <summary>
        /// Computes t = dot(planePoint − linePoint, n) / dot(v, n). Because SetVectorLength
        /// normalizes v, the result is exact for a unit v. Example: line (0,0,0) along (0,0,1),
        /// plane through (0,0,5) with normal (0,0,1), gives (0,0,5). Returns false with a zero
        /// output when the line is parallel to the plane.
        /// </summary>
        private static bool LinePlaneIntersection(out Vector3 p_intersection, Vector3 p_linePoint, Vector3 p_lineVec, Vector3 p_planeNormal, Vector3 p_planePoint)
        {
            p_intersection = Vector3.zero;

            float l_length = Vector3.Dot(p_planePoint - p_linePoint, p_planeNormal);
            float l_dot = Vector3.Dot(p_lineVec, p_planeNormal);

            if (l_dot != 0)
            {
                float l_t = l_length / l_dot;
                Vector3 l_vecS = SetVectorLength(p_lineVec, l_t);
                p_intersection = p_linePoint + l_vecS;

                return true;
            }

            return false;
        }

        /// <summary>
        /// Casts the mouse ray against the two planes normal to the measure through each endpoint.
        /// If both intersect, the measure is shown and its offset line spans start to end. A ray
        /// parallel to the planes hides the measure.
        /// </summary>
        private void UpdateMeasureOffsetLines()
        {
            if (m_startSnap == null || m_endSnap == null)
                return;
            Vector3 l_start = m_startSnap.m_point;
            Vector3 l_end = m_endSnap.m_point;
            Ray l_mainCamRay = m_mainCam.ScreenPointToRay(Input.mousePosition);

            Vector3 l_normal = l_start - l_end;

            bool l_isIntersecting1 = LinePlaneIntersection(out Vector3 l_intersection1, l_mainCamRay.origin, l_mainCamRay.direction, l_normal, m_endSnap.m_point);

            bool l_isIntersecting2 = LinePlaneIntersection(out Vector3 l_intersection2, l_mainCamRay.origin, l_mainCamRay.direction, l_normal, m_startSnap.m_point);

            if (l_isIntersecting1 && l_isIntersecting2)
            {
                float l_d1 = Vector3.Distance(m_startSnap.m_point, l_intersection1);
                float l_ds = Vector3.Distance(m_endSnap.m_point, l_intersection2);

                if (l_d1 / 2 < l_ds)
                {
                    m_currentOffsetMeasure.SetActive(true);
                    m_currentOffsetMeasure.m_offsetLine.SetPosition(0, l_start);
                    m_currentOffsetMeasure.m_offsetLine.SetPosition(1, l_end);
                }
                else
                {
                    m_currentOffsetMeasure.SetActive(true);
                    m_currentOffsetMeasure.m_offsetLine.SetPosition(0, l_start);
                    m_currentOffsetMeasure.m_offsetLine.SetPosition(1, l_end);
                }
            }
            else
            {
                m_currentOffsetMeasure.SetActive(false);
            }
        }

        /// <summary>
        /// Canceling a label move calls Destroy on the measure whose label was grabbed, then
        /// returns to idle.
        /// </summary>
        private void CancelMeasureLabelPosition()
        {
            m_currentOffsetMeasure.Destroy();
            m_currentOffsetMeasure = null;

            m_currentHandler = PlaceFirstPoint;
            m_currentUpdater = UpdateFirstPoint;
            m_currentCanceler = () => { };
        }

        /// <summary>
        /// The sphere is scaled to 1% of its camera distance, so it is 0.03 at 3 units and looks
        /// the same size at any range.
        /// </summary>
        private void SetSnapPreviewPosition(Vector3 p_pos)
        {
            m_previewSnap.transform.position = p_pos;
            float l_scale = Vector3.Distance(m_mainCam.transform.position, m_previewSnap.transform.position) * 0.01f;
            m_previewSnap.transform.localScale = new Vector3(l_scale, l_scale, l_scale);
        }
    }
}
