/*
 * Scene viewport window that turns Unity pointer events into IViewport events, detects double
 * clicks, tracks hover and activation, and switches between a desktop camera and a tablet view
 * shown through a copy camera. Pointer down, click and up count only for left-button presses that
 * began on this object while no dialog is open. Start resolves MainWindow, which those checks
 * need, and registers the selection controller with the data model. OnDestroyOverride clears it
 * again.
 */
using Battlehub.RTCommon;
using GARTATRO.RuntimeEditor;
using System;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using XRTwin.AppLogic.Scene.Cameras;

namespace XRTwin.UI.Scene
{
    public class XRSceneView : LSRuntimeCameraWindow, IPointerUpHandler, IPointerClickHandler, IPointerDownHandler, IDragHandler, IPointerMoveHandler, ISceneView, IViewport
    {
        [SerializeField] private XRApplication m_application;
        [SerializeField] private SelectionController m_selectionController;
        [SerializeField] private ObjectHandlesController m_handlesController;
        [SerializeField] private Image m_outlineRecord;
        [SerializeField] private RawImage m_output;
        [SerializeField] private NavigationGizmo m_navigationGizmo;
        [SerializeField] private CopyCamera m_copyCamera;
        [SerializeField] private WidgetToggle m_TransformWidget;
        [SerializeField] private WidgetToggle m_POVWidget;

        private MainWindow m_mainWindow;
        private bool m_isPointerHover;
        private float m_lastClickTime;
        /// <summary>
        /// Maximum seconds between a registered click and the release of the second press for it to
        /// count as a double click.
        /// </summary>
        private readonly float m_doubleClickThreshold = 0.3f;

        /// <summary>
        /// Starts as DESKTOP. SetCamera compares against it so the copy camera is switched only
        /// when the type changes.
        /// </summary>
        private ViewType m_currentViewType;

        #region IViewport Public
        /// <summary>
        /// Explicit implementation that forwards subscriptions to the inherited CameraResized
        /// event.
        /// </summary>
        event Action IViewport.CameraResized
        {
            add => CameraResized += value;
            remove => CameraResized -= value;
        }
        public bool IsPointerHover => m_isPointerHover;
        public event IViewport.PointerStateChanged PointerInView;
        public event Action<bool> ActiveStateChanged;
        public event IViewport.PointerEvent PointerHover;
        public event IViewport.PointerEvent PointerRelease;
        public event IViewport.PointerEvent PointerClick;
        public event IViewport.PointerEvent PointerDrag;
        public NavigationGizmo NavigationGizmo => m_navigationGizmo;
        public ObjectHandlesController HandlesController => m_handlesController;
        public SelectionController SelectionController => m_selectionController;
        public WidgetToggle POVWidget => m_POVWidget;
        public WidgetToggle TransformWidget => m_TransformWidget;
        public Action<PointerEventData> OnDoubleClick { get; set; }
        public ViewType CurrentViewType => m_currentViewType;
        /// <summary>
        /// In TABLET view the texture comes from the copy camera's raw image and the size arguments
        /// are unused. Otherwise it comes from m_camera at the requested size.
        /// </summary>
        public Texture2D GetTexture(int p_width, int p_height)
        {
            return m_currentViewType == ViewType.TABLET
                ? Texture2DUtils.GetRawImageTexture(m_copyCamera.Image)
                : Texture2DUtils.GetCameraTexture(m_camera, p_width, p_height, false);
        }
        #endregion

        #region LSRuntimeWindow Override
        protected override void AwakeOverride()
        {
            m_currentViewType = ViewType.DESKTOP;
            // Set before calling the base so they are already in place when it runs.
            ActivateOnAnyKey = true;
            WindowType = RuntimeWindowType.Scene;
            base.AwakeOverride();
            // Outside the standard render pipeline the RTEGraphicsLayer component is removed at
            // once rather than at the end of the frame.
            if (RenderPipelineInfo.Type != RPType.Standard) DestroyImmediate(GetComponent<RTEGraphicsLayer>());
        }
        #endregion

        #region MonoBehaviour Override
        protected void Start()
        {
            m_mainWindow = IOC.Resolve<MainWindow>();
            // Both start hidden. The output is shown again only when SetCamera switches to a
            // non-desktop view.
            m_output.enabled = false;
            m_outlineRecord.enabled = false;

            m_application.DataModel.SelectionController = m_selectionController;
        }

        protected override void OnDestroyOverride()
        {
            base.OnDestroyOverride();
            m_application.DataModel.SelectionController = null;
        }

        protected override void OnPointerEnterOverride(PointerEventData p_eventData)
        {
            base.OnPointerEnterOverride(p_eventData);
            m_isPointerHover = true;
            PointerInView?.Invoke(p_eventData, m_isPointerHover);
            // Entering with the pointer makes this the active window, which raises
            // ActiveStateChanged through OnActivated.
            Editor.ActivateWindow(this);
        }

        protected override void OnPointerExitOverride(PointerEventData p_eventData)
        {
            base.OnPointerExitOverride(p_eventData);
            m_isPointerHover = false;
            PointerInView?.Invoke(p_eventData, m_isPointerHover);
        }

        protected override void OnActivated()
        {
            base.OnActivated();
            ActiveStateChanged?.Invoke(true);
        }

        protected override void OnDeactivated()
        {
            base.OnDeactivated();
            ActiveStateChanged?.Invoke(false);
        }
        #endregion

        #region Button Interactions
        public void OnPointerUp(PointerEventData p_eventData)
        {
            // Unity calls OnPointerUp before OnPointerClick on the same release, so
            // m_lastClickTime still holds the first click here. E.g. a click at 10.00 s and a
            // second release at 10.25 s gives 0.25 < 0.3, so OnDoubleClick fires.
            if (p_eventData.clickCount != 2) return;
            if (IsPointerClickValid(p_eventData) && Time.time - m_lastClickTime < m_doubleClickThreshold)
            {
                OnDoubleClick?.Invoke(p_eventData);
            }
        }

        public void OnPointerClick(PointerEventData p_eventData)
        {
            if (IsPointerClickValid(p_eventData))
            {
                // PointerRelease is raised from the click callback, which Unity sends only after a
                // press and release on the same object.
                PointerRelease?.Invoke(p_eventData);
                m_lastClickTime = Time.time;
            }
        }

        public void OnPointerDown(PointerEventData p_eventData)
        {
            if (IsPointerClickValid(p_eventData))
            {
                // PointerClick is raised on press, before any release.
                PointerClick?.Invoke(p_eventData);
            }
        }

        public void OnDrag(PointerEventData p_eventData)
        {
            // Drag is not filtered, so any button counts, even while a dialog is open.
            PointerDrag?.Invoke(p_eventData);
        }

        public void OnPointerMove(PointerEventData eventData)
        {
            // Moves are forwarded only between pointer enter and exit.
            if (m_isPointerHover)
            {
                PointerHover?.Invoke(eventData);
            }
        }

        private bool IsPointerClickValid(PointerEventData p_eventData)
        {
            // pointerPressRaycast is the hit recorded at press time, so a press that began on a
            // child or another object is ignored.
            return p_eventData.pointerPressRaycast.gameObject == gameObject
                && !m_mainWindow.ActiveWorkspace.DialogManager.IsDialogOpened
                && p_eventData.button == PointerEventData.InputButton.Left;
        }
        #endregion

        /// <summary>
        /// Switching from TABLET to DESKTOP hides the output and stops the copy camera's command
        /// buffer before the new camera is assigned and the window is resized. Switching from
        /// DESKTOP to TABLET shows the output, starts the command buffer and clears Camera. A call
        /// with the same type as before skips the copy camera step.
        /// </summary>
        public void SetCamera(Camera p_camera, ViewType p_type)
        {
            if (p_type == ViewType.DESKTOP)
            {
                if (m_currentViewType == ViewType.TABLET)
                {
                    Debug.Log("[" + GetType().Name + "] Disable CopyCamera");
                    m_output.enabled = false;
                    m_copyCamera.DisableCommandBuffer();
                }
                
                Camera = p_camera;
                HandleResize();
            }
            else
            {
                if (m_currentViewType == ViewType.DESKTOP)
                {
                    Debug.Log("[" + GetType().Name + "] Enable CopyCamera");
                    m_output.enabled = true;
                    m_copyCamera.EnableCommandBuffer(m_output);
                }
                
                Camera = null;
            }
            // Updated last so the checks above compare against the previous type.
            m_currentViewType = p_type;
        }

        public void EnableOutineRecord(bool p_enabled)
        {
            m_outlineRecord.enabled = p_enabled;
        }
    }
}
