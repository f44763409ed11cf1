/*
 * Binds the runtime editor's scene-view window to the camera system. After each main-window layout
 * it looks up the window's XRSceneView. A newly found viewport is registered in the inventory and
 * the config-restore list as an EDITOR/DESKTOP/ACTOR camera, and its pointer and active-state
 * events are hooked. When the selector reports a displayed camera, the viewport and the navigation
 * controller are switched to it. Desktop interaction, meaning double-click focus, the navigation
 * gizmo and navigation inputs, is on only while the pointer hovers a viewport that has a camera
 * and shows a DESKTOP view.
 */
using GARTATRO.RuntimeEditor;
using System;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.InputSystem;
using UnityEngine.Rendering;
using XRTwin.Data;
using XRTwin.UI.Scene;

namespace XRTwin.AppLogic.Scene.Cameras
{
	public class ViewportController : MonoBehaviour
	{
        [SerializeField]
        private XRApplication m_application;
        [SerializeField]
        private MainWindow m_mainWindow;
        [SerializeField]
        private DesktopNavigation m_desktopNavigation;

        public event Action<IViewport> ViewportSpawned;
        public event Action ViewportDestroyed;

        /// <summary>
        /// Null until a layout finds an XRSceneView, and null again after a layout that finds none.
        /// </summary>
        private IViewport m_viewport;

        private void OnEnable()
        {
            m_application.SceneCameraManager.CameraSelector.DisplayedCameraChanged += OnDisplayedCameraChanged;
            m_mainWindow.AfterLayout += OnAfterLayout;
        }

        private void OnDisable()
        {
            m_application.SceneCameraManager.CameraSelector.DisplayedCameraChanged -= OnDisplayedCameraChanged;
            m_mainWindow.AfterLayout -= OnAfterLayout;
            // On disable only the viewport handlers are detached. The viewport's camera stays in
            // the inventory.
            if (m_viewport != null)
            {
                CleanViewport(m_viewport);
            }
        }

        private void OnAfterLayout(IWindowManager p_wm)
        {
            Battlehub.RTCommon.RuntimeWindow sceneRuntimeWindow = Battlehub.RTCommon.IOC.Resolve<Battlehub.RTCommon.IRTE>().GetWindow(Battlehub.RTCommon.RuntimeWindowType.SceneView);
            XRSceneView xrSceneView;
            if (sceneRuntimeWindow != null && sceneRuntimeWindow.TryGetComponent(out xrSceneView))
            {
                SetViewport(xrSceneView);

            }
            else
            {
                // Passing null makes SetViewport report a destroyed viewport if one was set.
                SetViewport(null);
                Debug.LogWarning($"<color=#ff0000ff>[{GetType().Name}] OnAfterLayout : IViewport component not found</color>");
            }
        }

        private void SetViewport(IViewport p_viewport)
        {
            // Handles only a non-null viewport that differs from the current one. Setting the same
            // viewport again changes nothing.
            if (p_viewport != null && this.m_viewport != p_viewport)
            {
                m_viewport = p_viewport;
                // m_viewport is assigned first because FireViewportSpawned invokes the event with
                // the field, not with its argument.
                FireViewportSpawned(m_viewport);
                CameraData cameraData = new CameraData(m_viewport.Camera, ViewType.DESKTOP, Mode.EDITOR, Role.ACTOR);
                m_application.NavigationController.Configuration.AddCameraForConfigRestore(new Tuple<Role, Mode, ViewType>(cameraData.Role, cameraData.Mode, cameraData.ViewType));
                this.m_application.SceneCameraManager.CameraInventory.AddCameraData(cameraData);
                ConfigureViewport(this.m_viewport);
            }
            else if (this.m_viewport != null && this.m_viewport != p_viewport)
            {
                // Reached only when p_viewport is null and a viewport was set. The tuple matches
                // the one added for a new viewport.
                m_application.NavigationController.Configuration.RemoveCameraForConfigRestore(new Tuple<Role, Mode, ViewType>(Role.ACTOR, Mode.EDITOR, ViewType.DESKTOP));
                FireViewportDestroyed();
            }
            // The field follows the argument in every case, including null.
            this.m_viewport = p_viewport;
        }

        private void ConfigureViewport(IViewport p_viewport)
        {
            p_viewport.PointerInView += OnHoverViewportChange;
            p_viewport.ActiveStateChanged += OnViewportActivate;
        }

        private void CleanViewport(IViewport p_viewport)
        {
            m_viewport.PointerInView -= OnHoverViewportChange;
            m_viewport.ActiveStateChanged -= OnViewportActivate;
        }

        private void OnDoubleClick(PointerEventData p_eventData)
        {
            // GetComponentInChildren also searches the camera's own GameObject, so the ray can
            // come from the viewport camera itself.
            Ray ray = m_viewport.Camera.GetComponentInChildren<Camera>().ScreenPointToRay(Input.mousePosition);
            // The raycast engine is set to Unity physics on default layers before each
            // double-click raycast.
            m_application.RaycastConfigurator.SetUnityRaycastEngine(UnityEngine.Physics.DefaultRaycastLayers, QueryTriggerInteraction.UseGlobal);
            if (m_application.RaycastController.Raycast(ray, out UniversalRaycastHit hit, Mathf.Infinity))
            {
                Bounds? bounds = Interact.Immersion.DesktopNavigation.Focus.CalculateBounds(new Transform[] { hit.transform });
                m_application.NavigationController.Focus(bounds.Value, 0.1f);
                // The event is marked used only on a hit, so a double-click on empty space passes
                // on.
                p_eventData.Use();
            }
        }
        private void OnDisplayedCameraChanged(CameraData p_cameraData)
        {
            if (m_viewport == null)
            {
                Debug.LogWarning($"<color=#ff0000ff>[{GetType().Name}] OnDisplayedCameraChanged : IViewport component is null</color>");
                return;
            }
            // An invalid camera data is ignored, so the viewport keeps its previous camera.
            if (!p_cameraData.IsValid())
            {
                Debug.LogWarning($"<color=#ff0000ff>[{GetType().Name}] OnDisplayedCameraChanged : CameraData is null</color>");
                return;
            }
            this.m_viewport.SetCamera(p_cameraData.Camera, p_cameraData.ViewType);
            // Interaction is checked again because the new camera may change the viewport's view
            // type.
            EnableDesktopInteraction(AllowDesktopInteractivity());
            m_application.NavigationController.TrySetCamera(p_cameraData);
        }

        private void FireViewportSpawned(IViewport p_viewport)
        {
            m_desktopNavigation.EnableNavigationController();
            ViewportSpawned?.Invoke(this.m_viewport);
        }

        private void FireViewportDestroyed()
        {
            m_application.NavigationController.DisableNavigationController();
            ViewportDestroyed?.Invoke();
        }

        private void OnHoverViewportChange(PointerEventData p_eventData, bool p_isHover)
        {
            EnableDesktopInteraction(AllowDesktopInteractivity());
        }
        private void OnViewportActivate(bool p_isActive)
        {
            // A viewport that becomes inactive always turns interaction off, even while hovered.
            EnableDesktopInteraction(AllowDesktopInteractivity() && p_isActive);
        }

        private bool AllowDesktopInteractivity()
        {
            // All four conditions must hold. For example, a hovered viewport showing a STEREO view
            // returns false.
            return m_viewport != null && m_viewport.IsPointerHover && m_viewport.Camera != null && m_viewport.CurrentViewType == ViewType.DESKTOP;
        }

        private void EnableDesktopInteraction(bool p_isEnabled)
        {
            if (p_isEnabled)
            {
                m_viewport.OnDoubleClick += OnDoubleClick;
                m_viewport.NavigationGizmo.GoTo = m_application.NavigationController.SlerpGoto;
                m_viewport.NavigationGizmo.SetOrthographicMode = (value) => m_application.NavigationController.Orthographic = value;
                // Navigation inputs are left alone while a navigation is in progress, so hovering
                // in or out does not cut it off.
                if (!m_application.NavigationController.IsNavigating)
                {
                    m_application.NavigationController.EnableNavigationInputs();
                }
            }
            else
            {
                m_viewport.OnDoubleClick -= OnDoubleClick;
                m_viewport.NavigationGizmo.GoTo = null;
                m_viewport.NavigationGizmo.SetOrthographicMode = null;
                if (!m_application.NavigationController.IsNavigating)
                {
                    m_application.NavigationController.DisableNavigationInputs();
                }
            }
        }
    }
}
