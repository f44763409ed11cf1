/*
 * Runs an interactive measuring tool. A first click creates a measure line from a prefab. While
 * measuring, hovering moves that line's end anchor, and a second click fixes it. Click and hover
 * events from the measure tool's mouse interactions go to OnClick and OnMeasureHover, and each
 * line gets its own drag, release, hover and delete handlers on both the measure and selection
 * tools. Each camera gets one CommandBuffer through the render-settings creator and destructor
 * callbacks, and every line is attached to all of them. While m_isMeasuring is true, the last
 * entry of m_measures is the line being built. When snapping is on, detected shapes become
 * anchors, and a five-line plane can spawn a companion measure.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using GARTATRO.RuntimeEditor;
using GARTATRO.XRSuite.UI;
using QFSW.QC;
using UnityEngine;
using UnityEngine.Rendering;
using XRTwin.AppLogic.Scene.Cameras;
using XRTwin.Data;
using XRTwin.Settings;

/// <summary>
/// This class will manage the <see cref="XRTwin.MeasureLine"/> creation and storage.
/// </summary>
namespace XRTwin
{
    /// <summary>
    /// Lives as a component whose enable and disable state decides whether input is handled and
    /// whether measures exist.
    /// </summary>
    public class MeasureController : MonoBehaviour, IInteractiveTool
    {
        [Header("Application references")]

        [SerializeField]
        private XRApplication m_application;
        [SerializeField]
        private SettingsController m_settingsController;
        [SerializeField]
        private ToolsController m_toolsController;
        [SerializeField]
        private SceneObjectController m_sceneController;
        [SerializeField]
        private XRToggle m_measureToogle;

        /// <summary>Color use to draw the gizmo.</summary>
        [SerializeField]
        private Color m_gizmoColor = new Color(0f, 1f, 0f, 0.75f);

        [Header("Configuration")]

        [SerializeField]
        private GameObject m_measurePrefab;
        /// <summary>
        /// Added at runtime by OnDesignEntered or OnSimulationEntered and destroyed when the
        /// launcher mode is entered, so it is null outside those modes and every use checks for
        /// null first.
        /// </summary>
        private GizmoController m_gizmoController;

        /// <summary>
        /// Companion line created by SetTmpMeasureForQuadrilateral; it is not in m_measures until a
        /// validated snap commits it, and UnsetTmpMeasure destroys it otherwise.
        /// </summary>
        private MeasureLine m_tmpMeasure;
        /// <summary>
        /// Lines owned by this controller, all children of its transform; while m_isMeasuring is
        /// set, the last element is the line still being placed.
        /// </summary>
        private List<MeasureLine> m_measures;
        /// <summary>True if a measurement is in progress.</summary>
        private bool m_isMeasuring;
        /// <summary>
        /// Set by an anchor move and consumed by the next attachment change, so a release only
        /// re-resolves the attachment after a real drag.
        /// </summary>
        private bool m_isMovingAnchor;
        /// <value>Commads Buffers for the measure lines rendering.</value>
        private Dictionary<Camera, CommandBuffer> m_cameras;
        /// <value>The active camera of the <see cref="CameraSelector"/>.</value>
        private Camera m_activeCamera;
        /// <summary>
        /// Kept so each line's hover and delete handlers also fire while the selection tool is
        /// active, not only the measure tool.
        /// </summary>
        private MouseInteractions m_selectionInteractions;
        private MouseInteractions m_measureInteractions;
        /// <summary>
        /// Set when simulation is entered and reset only by Clear; while true, Update refreshes
        /// every label each frame.
        /// </summary>
        private bool m_isInSimulation;
        private bool m_showMeasureDetail;

        const string MEASURE_CMD = "measure";

        /// <summary>
        /// Setting the value pushes it to every line already in m_measures; lines created later
        /// receive it in FirstClick.
        /// </summary>
        public bool ShowMeasureDetail
        {
            get { return m_showMeasureDetail; }
            set
            {
                m_showMeasureDetail = value;
                foreach (var measure in m_measures)
                {
                    measure.ShowMeasureDetail(m_showMeasureDetail);
                }
            }
        }

        /// <summary>
        /// When true, hits are passed to the shape detection controller and a detected shape
        /// replaces the raw hit point as the anchor.
        /// </summary>
        public bool SnapMeasure { get; set; }

        public InteractiveTool Tool
        {
            get { return InteractiveTool.MEASURE; }
        }

        /// <summary>
        /// This function instantiate objects.
        /// </summary>
        private void Awake()
        {
            // The collections are created before the command-buffer configuration is registered,
            // because CreateCommandBuffer and DestroyCommandBuffer write to m_cameras and read
            // m_measures.
            m_measures = new List<MeasureLine>();
            m_cameras = new Dictionary<Camera, CommandBuffer>();
            m_isMeasuring = false;
            m_isMovingAnchor = false;
            m_isInSimulation = false;

            // Resgiter for the command buffer for the measure rendering
            m_application.SceneCameraManager.CameraSelector.DisplayedCameraChanged += OnDisplayedCameraChanged;
            // The render settings call the creator for each camera and the destructor when it is
            // torn down; each buffer created is recorded in m_cameras.
            m_application.SceneCameraManager.CameraRenderSettings.AddCommandBufferConfiguration(
                new CameraRenderSettings.CommandBufferConfig()
                {
                    creator = CreateCommandBuffer,
                    destructor = DestroyCommandBuffer
                });
        }

        /// <summary>
        /// Register to the settings, mouse interactions and tool events.
        /// </summary>
        private void OnEnable()
        {
            // Resetting the flags means a re-enabled controller never resumes a half-finished
            // measure or anchor drag.
            m_isMeasuring = false;
            m_isMovingAnchor = false;

            m_settingsController.ProjectSettingsImported += OnProjectSettingsControllerChanged;
            m_settingsController.ProjectSettingsApplied += OnProjectSettingsControllerChanged;

            // Resgiter for the mesure anchors position update
            var toolsController = Battlehub.RTCommon.IOC.Resolve<ToolsController>();
            m_measureInteractions = toolsController.GetMouseInteractions(InteractiveTool.MEASURE);
            m_measureInteractions.Click.RaycastOptions.DetectPcl = true;
            m_measureInteractions.Hover.RaycastOptions.DetectPcl = true;
            m_measureInteractions.Drag.RaycastOptions.DetectPcl = true;
            m_measureInteractions.Click.ActionOnClosestHit += OnClick;
            m_measureInteractions.Hover.ActionOnClosestHit += OnMeasureHover;
            m_selectionInteractions = toolsController.GetMouseInteractions(InteractiveTool.SELECTION);

            m_toolsController.ToolChanged += OnToolChanged;

            m_application.ApplicationModeMachine[XRApplicationMode.LAUNCHER].Entered += OnLauncherEntered;
        }

        /// <summary>
        /// We need to stop the measure process and clear all the measure.
        /// </summary>
        private void OnDisable()
        {
            // Clear runs first, while m_measureInteractions is still set, because RemoveAllMeasure
            // unregisters each line's handlers from it.
            Clear();
            m_isMeasuring = false;
            m_isMovingAnchor = false;

            m_settingsController.ProjectSettingsImported -= OnProjectSettingsControllerChanged;
            m_settingsController.ProjectSettingsApplied -= OnProjectSettingsControllerChanged;

            m_measureInteractions.Click.ActionOnClosestHit -= OnClick;
            m_measureInteractions.Hover.ActionOnClosestHit -= OnMeasureHover;
            m_toolsController.ToolChanged -= OnToolChanged;

            m_application.ApplicationModeMachine[XRApplicationMode.LAUNCHER].Entered -= OnLauncherEntered;
        }

        private void OnDestroy()
        {
            // The camera subscription is paired with Awake rather than OnEnable, so the active
            // camera keeps being tracked while the component is disabled.
            m_application.SceneCameraManager.CameraSelector.DisplayedCameraChanged -= OnDisplayedCameraChanged;
        }

        /// <summary>
        /// This function updates the measure labels during simulation and clears the command buffers.
        /// </summary>
        private void Update()
        {
            if (m_isInSimulation)
            {
                // Labels are refreshed each frame in simulation because anchored objects can move
                // without any mouse event.
                foreach (var measure in m_measures)
                {
                    measure.UpdateLineLabel();
                }
            }

            // Warning: the command buffer doesn't clear by it's self, so we need to clear them every frame.
            foreach (var commandBuffer in m_cameras.Values)
            {
                commandBuffer.Clear();
            }
        }

        /// <summary>
        /// Removes the gizmo component; entering design or simulation adds a fresh one.
        /// </summary>
        private void OnLauncherEntered()
        {
            if (m_gizmoController)
            {
                Destroy(m_gizmoController);
                m_gizmoController = null;
            }
        }

        /// <summary>
        /// Add the <see cref="GizmoController"/> component if missing and set its line color.
        /// </summary>
        public void OnDesignEntered()
        {
            if (m_gizmoController == null)
            {
                m_gizmoController = gameObject.AddComponent<GizmoController>();
                // Only this path sets the line color; OnSimulationEntered adds the component
                // without setting it.
                m_gizmoController.m_lineColor = m_gizmoColor;
            }
        }

        public void OnDesignExited()
        {
        }

        /// <summary>
        /// Add the <see cref="GizmoController"/> component if missing.
        /// </summary>
        public void OnSimulationEntered()
        {
            if (m_gizmoController == null)
            {
                m_gizmoController = gameObject.AddComponent<GizmoController>();
            }

            m_isInSimulation = true;
        }

        public void OnSimulationExited()
        {
        }

        /// <summary>
        /// Update the <see cref="m_activeCamera"/> variable, when the current <see cref="CameraSelector"/> changed.
        /// </summary>
        private void OnDisplayedCameraChanged(CameraData p_cameraData)
        {
            // Stored so lines created later get the same camera in FirstClick and
            // SetTmpMeasureForQuadrilateral, and pushed to existing lines now.
            m_activeCamera = p_cameraData.Camera;
            foreach (var measure in m_measures)
            {
                measure.ActiveCamera = m_activeCamera;
            }
        }

        private CommandBuffer CreateCommandBuffer(Camera p_camera)
        {
            CommandBuffer commandBuffer = new CommandBuffer();
            commandBuffer.name = "MeasureLine";
            // The buffer is drawn at CameraEvent.BeforeImageEffectsOpaque.
            p_camera.AddCommandBuffer(CameraEvent.BeforeImageEffectsOpaque, commandBuffer);
            // Dictionary.Add throws on a duplicate key, so the creator must not run twice for one
            // camera without the destructor running between.
            m_cameras.Add(p_camera, commandBuffer);

            // Existing lines are attached to the new buffer so they also draw in cameras that
            // appear after they were created.
            foreach (var measure in m_measures)
            {
                measure.AddCamera(p_camera, commandBuffer);
            }

            return commandBuffer;
        }

        private void DestroyCommandBuffer(Camera p_camera, CommandBuffer p_buffer)
        {
            // Lines detach from the buffer before the camera drops it and before it leaves
            // m_cameras.
            foreach (var measure in m_measures)
            {
                measure.RemoveCamera(p_camera, p_buffer);
            }

            p_camera.RemoveCommandBuffer(CameraEvent.BeforeImageEffectsOpaque, p_buffer);
            m_cameras.Remove(p_camera);
        }

        private void OnToolChanged(InteractiveTool p_interactiveTool)
        {
            if (p_interactiveTool == InteractiveTool.MEASURE)
            {
                m_application.CursorSkinController.ToolTipText = "1. Select first point";
            }
            else
            {
                // SetOnWithoutNotify unchecks the toggle without raising its change callback, so
                // the tool switch is not triggered again.
                m_measureToogle.SetOnWithoutNotify(false);
                if (m_gizmoController != null)
                {
                    m_gizmoController.RemoveAllGizmos();
                }
                // A line still being placed is abandoned on a tool switch; it is the last in the
                // list.
                if (m_isMeasuring)
                {
                    RemoveMeasure(m_measures.Last());
                    m_isMeasuring = false;
                }
            }
        }

        /// <summary>
        /// Both importing and applying project settings route here, so the two graphics flags
        /// always follow the current settings.
        /// </summary>
        private void OnProjectSettingsControllerChanged(ProjectSettings p_settings)
        {
            ShowMeasureDetail = p_settings.CurrentGraphicsSettings.measureDetail;
            SnapMeasure = p_settings.CurrentGraphicsSettings.snapMeasure;
        }

        /// <summary>
        /// Each line is unregistered before it is destroyed so no interaction event reaches a
        /// destroyed object. The list is cleared after the loop because removing items inside a
        /// foreach over the same List throws.
        /// </summary>
        private void RemoveAllMeasure()
        {
            foreach (var measure in m_measures)
            {
                UnregisterMeasureLineEvents(measure);

                measure.RemoveAllCamera();
                Destroy(measure.gameObject);
            }
            m_measures.Clear();
        }

        /// <summary>
        /// Clear all <see cref="MeasureLine"/> and reset the process of creation.
        /// </summary>
        private void Clear()
        {
            if (m_gizmoController != null)
            {
                m_gizmoController.RemoveAllGizmos();
            }

            m_isInSimulation = false;
            RemoveAllMeasure();
        }

        /// <summary>
        /// Checks run in a fixed order. No hit, or any line hovering its delete control, does
        /// nothing because the deleter handles that click. An anchor forwards the click, and any
        /// other part of an existing line is ignored. Only a hit on some other object starts or
        /// finishes a measure.
        /// </summary>
        private void OnClick(UniversalRaycastHit p_hit)
        {
            if (p_hit.transform == null || m_measures.Find(p_line => p_line.IsHoveringDelete))
            {
                return;
            }

            MeasureAnchor measureAnchor;
            if (p_hit.transform.TryGetComponent<MeasureAnchor>(out measureAnchor))
            {
                measureAnchor.OnClick(p_hit);
            }
            else if (p_hit.transform.GetComponentInParent<MeasureLine>())
            {
                return;
            }
            else if (!m_isMeasuring)
            {
                FirstClick(p_hit);
            }
            else
            {
                SecondClick(p_hit);
            }
        }

        private void OnMeasureHover(UniversalRaycastHit p_hit)
        {
            if (p_hit.transform == null && m_gizmoController != null)
            {
                m_gizmoController.RemoveAllGizmos();
            }

            if (p_hit.transform != null)
            {
                // Hover only acts when the mouse moved this frame, so a still cursor neither
                // redraws gizmos nor moves the end anchor every frame.
                bool mouseMove = Input.GetAxis("Mouse X") != 0f || Input.GetAxis("Mouse Y") != 0f;
                if (mouseMove)
                {
                    if (!m_isMeasuring)
                    {
                        MeasureAnchor measureAnchor;
                        // The tooltip is only changed while not measuring, so the second-point
                        // prompt stays during a measurement.
                        m_application.CursorSkinController.ToolTipText = p_hit.transform.TryGetComponent<MeasureAnchor>(out measureAnchor) ? "Edit measure" : "Select first point";
                    }

                    if (m_gizmoController != null)
                    {
                        m_gizmoController.RemoveAllGizmos();

                        bool hasSnapMeasure = false;
                        if (SnapMeasure)
                        {
                            var shape = m_toolsController.ShapeDetectionController.GetShape(p_hit);
                            if (shape != null)
                            {
                                // Once a shape is found the circle fallback is skipped, even if no
                                // gizmo can be made from the shape.
                                hasSnapMeasure = true;
                                var sphereGizmo = ShapeUtility.GetGizmoFromShape(shape, p_hit.transform, false, false);
                                if (sphereGizmo != null)
                                {
                                    m_gizmoController.DrawGizmo(sphereGizmo);
                                }
                            }
                        }

                        if (!hasSnapMeasure)
                        {
                            // The circle needs a tangent perpendicular to the normal. For normal
                            // (0,0,1) the cross product with up gives (-1,0,0). For normal (0,1,0)
                            // it is zero, so the right axis is used and gives (0,0,-1).
                            Vector3 tangentDirection = Vector3.Cross(p_hit.normal, Vector3.up).normalized;
                            if (tangentDirection == Vector3.zero)
                            {
                                tangentDirection = Vector3.Cross(p_hit.normal, Vector3.right).normalized;
                            }
                            Gizmo planeGizmo = new Gizmo(Gizmo.GizmoTypes.CIRCLE)
                            {
                                Parent = null,
                                Center = p_hit.point,
                                Axis = p_hit.normal,
                                TangentDirection = tangentDirection
                            };

                            m_gizmoController.DrawGizmo(planeGizmo);
                        }
                    }

                    // The end anchor follows the cursor only while measuring, and not when the
                    // cursor is over a measure line, so a line never attaches to itself.
                    if (!m_isMeasuring || p_hit.transform.GetComponentInParent<MeasureLine>())
                    {
                        return;
                    }
                    MoveEndAnchor(m_measures.Last(), p_hit);
                }
            }
        }

        /// <summary>
        /// Wires one line into both tools' hover and delete handling, its anchors into the measure
        /// tool's drag and release, and its anchor and delete events back into this controller.
        /// Delegate removal needs the same handler instances, so UnregisterMeasureLineEvents must
        /// mirror this list exactly.
        /// </summary>
        private void RegisterMeasureLineEvents(MeasureLine p_measure)
        {
            m_measureInteractions.Hover.ActionOnAllHits += p_measure.OnHover;
            m_measureInteractions.Hover.ActionOnAllHits += p_measure.MeasureDeleter.OnHover;
            m_measureInteractions.Click.ActionOnAllHits += p_measure.MeasureDeleter.OnClick;
            m_selectionInteractions.Hover.ActionOnAllHits += p_measure.OnHover;
            m_selectionInteractions.Hover.ActionOnAllHits += p_measure.MeasureDeleter.OnHover;
            m_selectionInteractions.Click.ActionOnAllHits += p_measure.MeasureDeleter.OnClick;
            m_measureInteractions.Drag.ActionOnAllHits += p_measure.PointStart.OnDrag;
            m_measureInteractions.Release.ActionOnAllHits += p_measure.PointStart.OnRelease;
            m_measureInteractions.Drag.ActionOnAllHits += p_measure.PointEnd.OnDrag;
            m_measureInteractions.Release.ActionOnAllHits += p_measure.PointEnd.OnRelease;
            p_measure.PointStart.OnAnchorMoved += OnStartAnchorMoved;
            p_measure.PointStart.OnAnchorChangedAttachment += OnChangedStartAnchor;
            p_measure.PointEnd.OnAnchorMoved += OnEndAnchorMoved;
            p_measure.PointEnd.OnAnchorChangedAttachment += OnChangedEndAnchor;
            p_measure.MeasureDeleter.DeleteMeasure += RemoveMeasure;
        }

        private void UnregisterMeasureLineEvents(MeasureLine p_measure)
        {
            m_measureInteractions.Hover.ActionOnAllHits -= p_measure.OnHover;
            m_measureInteractions.Hover.ActionOnAllHits -= p_measure.MeasureDeleter.OnHover;
            m_measureInteractions.Click.ActionOnAllHits -= p_measure.MeasureDeleter.OnClick;
            m_selectionInteractions.Hover.ActionOnAllHits -= p_measure.OnHover;
            m_selectionInteractions.Hover.ActionOnAllHits -= p_measure.MeasureDeleter.OnHover;
            m_selectionInteractions.Click.ActionOnAllHits -= p_measure.MeasureDeleter.OnClick;
            m_measureInteractions.Drag.ActionOnAllHits -= p_measure.PointStart.OnDrag;
            m_measureInteractions.Release.ActionOnAllHits -= p_measure.PointStart.OnRelease;
            m_measureInteractions.Drag.ActionOnAllHits -= p_measure.PointEnd.OnDrag;
            m_measureInteractions.Release.ActionOnAllHits -= p_measure.PointEnd.OnRelease;
            p_measure.PointStart.OnAnchorMoved -= OnStartAnchorMoved;
            p_measure.PointStart.OnAnchorChangedAttachment -= OnChangedStartAnchor;
            p_measure.PointEnd.OnAnchorMoved -= OnEndAnchorMoved;
            p_measure.PointEnd.OnAnchorChangedAttachment -= OnChangedEndAnchor;
            p_measure.MeasureDeleter.DeleteMeasure -= RemoveMeasure;
        }

        /// <summary>
        /// Map the first click event to the tool. First click of a point.
        /// </summary>
        private void FirstClick(UniversalRaycastHit p_hit)
        {
            // The line is parented under this controller, registered, and given the active camera
            // and all buffers before any anchor is set. The end anchor is placed first because
            // setting the start attachment can reach SetTmpMeasureForQuadrilateral, which reads
            // PointEnd.
            MeasureLine measureLine = Instantiate(m_measurePrefab, transform).GetComponent<MeasureLine>();
            RegisterMeasureLineEvents(measureLine);
            measureLine.ActiveCamera = m_activeCamera;
            measureLine.IsEditing = true;
            SetAllCamera(measureLine);
            // The hit point is stored in the hit object's local space so the anchor stays on the
            // object if it moves. For example, with an unrotated, unscaled transform at (2,0,0), a
            // hit at (3,1,0) is stored as (1,1,0).
            measureLine.SetEndAnchorGameObject(p_hit.transform.gameObject, p_hit.transform.worldToLocalMatrix.MultiplyPoint(p_hit.point));
            ChangeStartAnchorAttachment(measureLine, p_hit);
            measureLine.ShowMeasureDetail(m_showMeasureDetail);
            // The line becomes the last element here, which is what OnMeasureHover and SecondClick
            // rely on while m_isMeasuring is true.
            m_measures.Add(measureLine);
            m_isMeasuring = true;

            measureLine.SetRuntimeSceneComponent(m_sceneController);

            m_application.CursorSkinController.ToolTipText = "2. Select second point";
        }

        /// <summary>
        /// Map the second click event to the tool. Second click of a point.
        /// </summary>
        private void SecondClick(UniversalRaycastHit p_hit)
        {
            // Finishes the last line with the entity-aware attachment, then sets up its anchors
            // and leaves editing mode so it can later be dragged.
            MeasureLine currentMeasureLine = m_measures.Last();
            ChangeEndAnchorAttachment(currentMeasureLine, p_hit);
            currentMeasureLine.SetupAnchor();
            currentMeasureLine.IsEditing = false;

            m_isMeasuring = false;

            m_application.CursorSkinController.ToolTipText = "1. Select first point";
        }

        /// <summary>
        /// Set all available cameras to the <see cref="MeasureLine"/>.
        /// </summary>
        private void SetAllCamera(MeasureLine p_line)
        {
            // The line's cameras are removed first so calling this twice does not attach a buffer
            // twice.
            p_line.RemoveAllCamera();

            foreach (var cameraDataCBuffer in m_cameras)
            {
                p_line.AddCamera(cameraDataCBuffer.Key, cameraDataCBuffer.Value);
            }
        }

        /// <summary>
        /// Also used as the DeleteMeasure handler, so deleting from a line's own delete control
        /// goes through the same unregister and destroy path.
        /// </summary>
        private void RemoveMeasure(MeasureLine p_measureLine)
        {
            UnregisterMeasureLineEvents(p_measureLine);
            p_measureLine.RemoveAllCamera();

            m_measures.Remove(p_measureLine);
            Destroy(p_measureLine.gameObject);
        }

        /// <summary>
        /// The Move variants serve hover and drag updates and attach to a shape or the raw
        /// GameObject without an entity lookup. The ChangeAttachment variants run on click or
        /// release and prefer a SceneEntity anchor when the object maps to one.
        /// </summary>
        private void MoveStartAnchor(MeasureLine p_line, UniversalRaycastHit p_hit)
        {
            if (p_hit.transform == null)
            {
                return;
            }

            Shape shape = null;
            if (SnapMeasure)
            {
                shape = m_toolsController.ShapeDetectionController.GetShape(p_hit);
            }

            if (shape != null)
            {
                p_line.SetStartAnchorShape(m_application.DataModel.GetEntityFromObject(p_hit.transform.gameObject), shape);
                // Called without validation, so the companion quadrilateral measure is only a
                // preview here.
                SetTmpMeasureForQuadrilateral(p_line, shape);
            }
            else
            {
                p_line.SetStartAnchorGameObject(p_hit.transform.gameObject, p_hit.transform.worldToLocalMatrix.MultiplyPoint(p_hit.point));
            }

            // Runs after the shape step; if the line no longer spans one shape, the preview is
            // dropped and shape anchors recentred.
            UnsetTmpMeasure(p_line);
            p_line.UpdateLineLabel();
        }

        private void ChangeStartAnchorAttachment(MeasureLine p_line, UniversalRaycastHit p_hit)
        {
            if (p_hit.transform == null)
            {
                return;
            }

            // Entity lookup and local position are computed once and shared by the entity and
            // GameObject branches.
            SceneEntity localEntity = m_application.DataModel.GetEntityFromObject(p_hit.transform.gameObject);
            Vector3 localPosition = p_hit.transform.worldToLocalMatrix.MultiplyPoint(p_hit.point);

            if (localEntity != null)
            {
                Shape shape = null;
                if (SnapMeasure)
                {
                    shape = m_toolsController.ShapeDetectionController.GetShape(p_hit);
                }

                if (shape != null)
                {
                    p_line.SetStartAnchorShape(localEntity, shape);
                    // Passing true commits the companion measure into m_measures, since this is
                    // the final attachment of the anchor.
                    SetTmpMeasureForQuadrilateral(p_line, shape, true);
                }
                else
                {
                    p_line.SetStartAnchorEntity(localEntity, localPosition);
                }
            }
            else
            {
                p_line.SetStartAnchorGameObject(p_hit.transform.gameObject, localPosition);
            }

            UnsetTmpMeasure(p_line);
            p_line.UpdateLineLabel();
        }

        private void MoveEndAnchor(MeasureLine p_line, UniversalRaycastHit p_hit)
        {
            if (p_hit.transform == null)
            {
                return;
            }

            Shape shape = null;
            if (SnapMeasure)
            {
                shape = m_toolsController.ShapeDetectionController.GetShape(p_hit);
            }

            if (shape != null)
            {
                p_line.SetEndAnchorShape(m_application.DataModel.GetEntityFromObject(p_hit.transform.gameObject), shape);
                SetTmpMeasureForQuadrilateral(p_line, shape);
            }
            else
            {
                p_line.SetEndAnchorGameObject(p_hit.transform.gameObject, p_hit.transform.worldToLocalMatrix.MultiplyPoint(p_hit.point));
            }

            UnsetTmpMeasure(p_line);
            p_line.UpdateLineLabel();
        }

        private void ChangeEndAnchorAttachment(MeasureLine p_line, UniversalRaycastHit p_hit)
        {
            if (p_hit.transform == null)
            {
                return;
            }

            SceneEntity localEntity = m_application.DataModel.GetEntityFromObject(p_hit.transform.gameObject);
            Vector3 localPosition = p_hit.transform.worldToLocalMatrix.MultiplyPoint(p_hit.point);

            if (localEntity != null)
            {
                Shape shape = null;
                if (SnapMeasure)
                {
                    shape = m_toolsController.ShapeDetectionController.GetShape(p_hit);
                }

                if (shape != null)
                {
                    p_line.SetEndAnchorShape(localEntity, shape);
                    // As on the start side, true commits the companion because this attachment is
                    // final.
                    SetTmpMeasureForQuadrilateral(p_line, shape, true);
                }
                else
                {
                    p_line.SetEndAnchorEntity(localEntity, localPosition);
                }
            }
            else
            {
                p_line.SetEndAnchorGameObject(p_hit.transform.gameObject, localPosition);
            }

            UnsetTmpMeasure(p_line);
            p_line.UpdateLineLabel();
        }

        private void OnStartAnchorMoved(MeasureLine p_line, UniversalRaycastHit p_hit)
        {
            // Anchor drags are ignored while a new line is being placed so they cannot disturb it.
            if (m_isMeasuring || p_hit.transform == null)
            {
                return;
            }

            m_isMovingAnchor = true;
            MoveStartAnchor(p_line, p_hit);
        }

        private void OnChangedStartAnchor(MeasureLine p_line, UniversalRaycastHit p_hit)
        {
            // Only acts after a move set m_isMovingAnchor, then clears it, pairing each drag with
            // one attachment change.
            if (m_isMeasuring || !m_isMovingAnchor || p_hit.transform == null)
            {
                return;
            }

            ChangeStartAnchorAttachment(p_line, p_hit);
            m_isMovingAnchor = false;
        }

        private void OnEndAnchorMoved(MeasureLine p_line, UniversalRaycastHit p_hit)
        {
            if (m_isMeasuring || p_hit.transform == null)
            {
                return;
            }

            m_isMovingAnchor = true;
            MoveEndAnchor(p_line, p_hit);
        }

        private void OnChangedEndAnchor(MeasureLine p_line, UniversalRaycastHit p_hit)
        {
            if (m_isMeasuring || !m_isMovingAnchor || p_hit.transform == null)
            {
                return;
            }

            ChangeEndAnchorAttachment(p_line, p_hit);
            m_isMovingAnchor = false;
        }

        private void SetTmpMeasureForQuadrilateral(MeasureLine p_line, Shape p_shape, bool p_validedLine = false)
        {
            // Applies only when both ends lie on the same shape and that shape is a plane with
            // exactly five lines. The companion runs from the point at index 0 to the point at
            // index 3 of the shape's lines, attached to the line's start and end entities.
            if (p_line.MeasureSameShape && p_shape.type == Shape.Type.PLANE && p_shape.lines.Length == 5)
            {
                // Created once and then reused across hover updates until it is committed or
                // destroyed.
                if (m_tmpMeasure == null)
                {
                    m_tmpMeasure = Instantiate(m_measurePrefab, transform).GetComponent<MeasureLine>();
                    RegisterMeasureLineEvents(m_tmpMeasure);
                    m_tmpMeasure.ActiveCamera = m_activeCamera;
                    m_tmpMeasure.IsEditing = true;
                    SetAllCamera(m_tmpMeasure);
                }

                m_tmpMeasure.SetStartAnchorEntity(p_line.PointStart.Entity, p_shape.lines[0]);
                m_tmpMeasure.SetEndAnchorEntity(p_line.PointEnd.Entity, p_shape.lines[3]);
                m_tmpMeasure.UpdateLineLabel();

                if (p_validedLine)
                {
                    m_tmpMeasure.SetupAnchor();
                    m_tmpMeasure.IsEditing = false;
                    // Once committed it is treated like any other line for detail display,
                    // deletion and Clear. Nulling the field makes the next qualifying snap build a
                    // new companion.
                    m_measures.Add(m_tmpMeasure);
                    m_tmpMeasure = null;
                }
            }
        }

        private void UnsetTmpMeasure(MeasureLine p_line)
        {
            // Only acts when a companion exists and the line no longer spans one shape. Each end
            // anchored to a shape is then reset to that shape's centre.
            if (!p_line.MeasureSameShape && m_tmpMeasure != null)
            {
                UnregisterMeasureLineEvents(m_tmpMeasure);
                m_tmpMeasure.RemoveAllCamera();
                Destroy(m_tmpMeasure.gameObject);
                m_tmpMeasure = null;
                if (p_line.PointStart.Shape != null)
                {
                    p_line.PointStart.LocalPosition = p_line.PointStart.Shape.center;
                }
                if (p_line.PointEnd.Shape != null)
                {
                    p_line.PointEnd.LocalPosition = p_line.PointEnd.Shape.center;
                }
            }
        }
    }
}
