using System.Collections.Generic;
using System.Globalization;
using GARTATRO.RuntimeEditor;
using TMPro;
using UnityEngine;
using UnityEngine.Rendering;
using XRTwin.Data;

namespace XRTwin
{
    /// <summary>
    /// A distance measured between two anchors, each attached to a scene object, an entity or one of
    /// its detected shapes. The line is drawn every frame into the command buffer of each camera handed
    /// in; the label, with the distance and in detail its X, Y and Z parts, is refreshed by
    /// UpdateLineLabel. The anchors become draggable once the measure is set up, and the measure hides
    /// while an object it is attached to is hidden.
    /// </summary>
    public class MeasureLine : MonoBehaviour
    {
        [SerializeField] private MeasureAnchor m_pointStart;
        [SerializeField] private MeasureAnchor m_pointEnd;
        [SerializeField] private MeasureDeleter m_measureDeleter;
        [SerializeField] private TMP_Text m_label;
        [SerializeField] private GameObject m_detail;
        [SerializeField] private TMP_Text m_detailLabel;
        [SerializeField] private Material m_lineMaterial;

        private readonly Dictionary<Camera, CommandBuffer> m_cameras = new Dictionary<Camera, CommandBuffer>();
        private Mesh m_lineMesh;
        private SceneObjectController m_sceneController;
        private bool m_isHovered;
        private bool m_showDetail;

        public MeasureAnchor PointStart => m_pointStart;
        public MeasureAnchor PointEnd => m_pointEnd;
        public MeasureDeleter MeasureDeleter => m_measureDeleter;
        public Camera ActiveCamera { get; set; }
        public bool IsEditing { get; set; }
        public bool IsHoveringDelete => m_measureDeleter != null && m_measureDeleter.IsHovering;
        public Vector3 Center => (m_pointStart.Position + m_pointEnd.Position) / 2f;
        public float Distance => Vector3.Distance(m_pointStart.Position, m_pointEnd.Position);
        public bool HideMeasure => IsHidden(m_pointStart) || IsHidden(m_pointEnd);

        /// <summary>Both anchors snapped on the same detected shape.</summary>
        public bool MeasureSameShape => m_pointStart.Shape != null && m_pointStart.Shape == m_pointEnd.Shape;

        private void Awake()
        {
            m_lineMesh = new Mesh { name = "MeasureLine" };
            // The anchors take no raycast while the measure is placed, so they never catch the cursor.
            m_pointStart.gameObject.SetActive(false);
            m_pointEnd.gameObject.SetActive(false);
            if (m_measureDeleter != null) m_measureDeleter.gameObject.SetActive(false);
        }

        private void OnDestroy()
        {
            SetHandlesListening(false);
        }

        private void LateUpdate()
        {
            bool l_hidden = HideMeasure;
            if (m_label != null) m_label.gameObject.SetActive(!l_hidden);
            if (m_detail != null) m_detail.SetActive(!l_hidden && m_showDetail);
            if (l_hidden) return;

            m_lineMesh.vertices = new[] { m_pointStart.Position, m_pointEnd.Position };
            m_lineMesh.SetIndices(new[] { 0, 1 }, MeshTopology.Lines, 0);
            foreach (CommandBuffer l_buffer in m_cameras.Values)
            {
                l_buffer.DrawMesh(m_lineMesh, Matrix4x4.identity, m_lineMaterial, 0);
            }
            if (m_label != null) m_label.transform.position = Center;
        }

        public void SetStartAnchorGameObject(GameObject p_object, Vector3 p_localPosition) => SetAnchor(m_pointStart, p_object, null, null, p_localPosition);
        public void SetEndAnchorGameObject(GameObject p_object, Vector3 p_localPosition) => SetAnchor(m_pointEnd, p_object, null, null, p_localPosition);
        public void SetStartAnchorEntity(SceneEntity p_entity, Vector3 p_localPosition) => SetAnchor(m_pointStart, p_entity?.ScenePart, p_entity, null, p_localPosition);
        public void SetEndAnchorEntity(SceneEntity p_entity, Vector3 p_localPosition) => SetAnchor(m_pointEnd, p_entity?.ScenePart, p_entity, null, p_localPosition);
        public void SetStartAnchorShape(SceneEntity p_entity, Shape p_shape) => SetAnchorShape(m_pointStart, p_entity, p_shape);
        public void SetEndAnchorShape(SceneEntity p_entity, Shape p_shape) => SetAnchorShape(m_pointEnd, p_entity, p_shape);

        /// <summary>
        /// A snapped anchor sits on its shape's center; when both anchors snap on the same quadrilateral
        /// (a plane outlined by five points), the line runs along its first side instead.
        /// </summary>
        private void SetAnchorShape(MeasureAnchor p_anchor, SceneEntity p_entity, Shape p_shape)
        {
            SetAnchor(p_anchor, p_entity?.ScenePart, p_entity, p_shape, p_shape.center);
            if (MeasureSameShape && p_shape.type == Shape.Type.PLANE && p_shape.lines != null && p_shape.lines.Length == 5)
            {
                m_pointStart.LocalPosition = p_shape.lines[0];
                m_pointEnd.LocalPosition = p_shape.lines[1];
            }
        }

        private static void SetAnchor(MeasureAnchor p_anchor, GameObject p_object, SceneEntity p_entity, Shape p_shape, Vector3 p_localPosition)
        {
            p_anchor.AttachedGO = p_object;
            p_anchor.Entity = p_entity;
            p_anchor.Shape = p_shape;
            p_anchor.LocalPosition = p_localPosition;
        }

        /// <summary>Makes the anchors draggable, once both ends are placed.</summary>
        public void SetupAnchor()
        {
            m_pointStart.gameObject.SetActive(true);
            m_pointEnd.gameObject.SetActive(true);
        }

        public void UpdateLineLabel()
        {
            Vector3 l_delta = m_pointEnd.Position - m_pointStart.Position;
            if (m_label != null)
            {
                m_label.text = FormatLength(l_delta.magnitude);
                m_label.transform.position = Center;
            }
            if (m_detailLabel != null)
            {
                m_detailLabel.text = "X " + FormatLength(Mathf.Abs(l_delta.x)) + "\nY " + FormatLength(Mathf.Abs(l_delta.y)) + "\nZ " + FormatLength(Mathf.Abs(l_delta.z));
            }
        }

        public void ShowMeasureDetail(bool p_show)
        {
            m_showDetail = p_show;
            if (m_detail != null) m_detail.SetActive(p_show && !HideMeasure);
        }

        /// <summary>The delete button shows while the cursor is over the placed measure.</summary>
        public void OnHover(UniversalRaycastHit[] p_hits)
        {
            m_isHovered = false;
            foreach (UniversalRaycastHit l_hit in p_hits)
            {
                m_isHovered |= l_hit.transform != null && l_hit.transform.IsChildOf(transform);
            }
            if (m_measureDeleter != null) m_measureDeleter.gameObject.SetActive(m_isHovered && !IsEditing && !HideMeasure);
        }

        /// <summary>The label follows the objects that the scene's transform handles move.</summary>
        public void SetRuntimeSceneComponent(SceneObjectController p_sceneController)
        {
            SetHandlesListening(false);
            m_sceneController = p_sceneController;
            SetHandlesListening(true);
        }

        private void SetHandlesListening(bool p_listen)
        {
            ObjectHandlesController l_handles = m_sceneController != null ? m_sceneController.ObjectHandlesController : null;
            if (l_handles == null) return;
            foreach (Battlehub.RTHandles.BaseHandle l_handle in new Battlehub.RTHandles.BaseHandle[] { l_handles.PositionHandle, l_handles.RotationHandle, l_handles.ScaleHandle })
            {
                if (l_handle == null) continue;
                if (p_listen) l_handle.Drop.AddListener(OnHandleDrop);
                else l_handle.Drop.RemoveListener(OnHandleDrop);
            }
        }

        private void OnHandleDrop(Battlehub.RTHandles.BaseHandle p_handle)
        {
            UpdateLineLabel();
        }

        public void AddCamera(Camera p_camera, CommandBuffer p_buffer)
        {
            m_cameras[p_camera] = p_buffer;
        }

        public void RemoveCamera(Camera p_camera, CommandBuffer p_buffer)
        {
            if (m_cameras.TryGetValue(p_camera, out CommandBuffer l_buffer) && l_buffer == p_buffer)
            {
                m_cameras.Remove(p_camera);
            }
        }

        public void RemoveAllCamera()
        {
            m_cameras.Clear();
        }

        private static bool IsHidden(MeasureAnchor p_anchor)
        {
            return p_anchor.AttachedGO != null && !p_anchor.AttachedGO.activeInHierarchy;
        }

        private static string FormatLength(float p_meters)
        {
            return p_meters.ToString("0.000", CultureInfo.InvariantCulture) + " m";
        }
    }
}
