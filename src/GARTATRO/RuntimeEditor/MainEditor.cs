/*
 * Runtime editor root. Awake sets up the UI camera and resolves a UI raycaster, first from IOC and
 * otherwise from its children. Each frame, Update raycasts the UI on a mouse press, on a mouse
 * release of button 0, on a Z axis press, or on a key press while no input field is focused. It
 * selects a lone Selectable that was hit, records the hit window manager window, and activates hit
 * runtime windows. Activating a null window while enabled raises OnClickOnOverlay.
 */
using System;
using System.Collections.Generic;
using Battlehub.RTCommon;
using UnityEngine.EventSystems;
using UnityEngine;
using System.Linq;
using UnityEngine.UI;
using System.Reflection;

namespace GARTATRO.RuntimeEditor
{
    public class MainEditor : RTEBase
    {
        public event Action OnClickOnOverlay;
        public event Action<bool> OnSetInteractiveCursor;
        public GameObject ActiveWindowGameobject { get => m_activeWindowGameobject; }
        public virtual IWindowManager WindowManager { get; set; }
        private IUIRaycaster m_uiRaycaster;
        private GameObject m_activeWindowGameobject;

        protected override void Awake()
        {
            Transform uiCameraTransform = transform.Find("UICamera");
            if (uiCameraTransform != null)
            {
                Camera uiCamera = uiCameraTransform.GetComponent<Camera>();
                if (uiCamera != null)
                {
                    // Setting clearFlags to Depth keeps the scene image under the UI, and the mask
                    // limits this camera to the UI layer.
                    uiCamera.clearFlags = CameraClearFlags.Depth;
                    uiCamera.cullingMask = 1 << LayerMask.NameToLayer("UI");
                }
            }

            m_uiRaycaster = IOC.Resolve<IUIRaycaster>();

            if (m_uiRaycaster == null)
            {
                m_uiRaycaster = GetComponentInChildren<IUIRaycaster>();
            }
            // The raycaster is resolved before base.Awake runs.
            base.Awake();
        }
        protected override void Update()
        {
            UpdateCurrentInputField();
            bool selected = false;

            // Selected becomes true only when the rounded absolute Z axis moves away from 0. For
            // example, with m_zAxis at 0 and an axis value of 0.4, CeilToInt gives 1, so selected
            // is true and m_zAxis becomes 1.
            if (m_zAxis != Mathf.CeilToInt(Mathf.Abs(Input.GetAxis(InputAxis.Z))))
            {
                selected = m_zAxis == 0;
                m_zAxis = Mathf.CeilToInt(Mathf.Abs(Input.GetAxis(InputAxis.Z)));
            }

            bool isMouseEvent = Input.GetPointerDown(0) || Input.GetPointerDown(1) || Input.GetPointerDown(2) || Input.GetPointerUp(0);

            if (isMouseEvent || selected || (Input.IsAnyKeyDown() && !IsInputFieldFocused))
            {
                List<RaycastResult> results = new List<RaycastResult>();
                m_uiRaycaster.Raycast(results);
                IEnumerable<Selectable> selection = results.Select(
                    r => r.gameObject.GetComponent<Selectable>()).
                    Where(s => s != null);

                // A Selectable is focused only when exactly one was hit. Overlapping Selectables
                // leave the selection as it is.
                if (selection.Count() == 1)
                {
                    Selectable selectable = selection.First();
                    if (selectable != null)
                    {
                        selectable.Select();
                    }
                }

                foreach (RaycastResult result in results)
                {
                    // When several hits are manager windows, the last one in the results list
                    // becomes the active window game object.
                    if (WindowManager.GetWindows().Contains(result.gameObject.transform))
                    {
                        m_activeWindowGameobject = result.gameObject;
                    }

                    if (m_windows.Contains(result.gameObject))
                    {
                        RuntimeWindow window = result.gameObject.GetComponent<RuntimeWindow>();
                        // A key press or a Z axis press activates a hit window only when its
                        // ActivateOnAnyKey is set. Mouse events always activate it.
                        if (isMouseEvent || window.ActivateOnAnyKey)
                        {
                            ActivateWindow(window);
                        }
                    }
                }
            }
        }

        public override void ActivateWindow(RuntimeWindow p_window)
        {
            base.ActivateWindow(p_window);
            if (p_window != null)
            {
                // The dock panel manager is told as well, so its active window follows the
                // editor's.
                WindowManager.ActivateWindow(p_window.transform);
            }
            else if (isActiveAndEnabled)
            {
                OnClickOnOverlay?.Invoke();
            }
        }
        private IEnumerable<Type> FetchSubinterfaces<TU>(Assembly p_asm)
        {
            // The filter includes any type that lists TU among its interfaces, and that includes
            // interfaces that extend TU. The query is lazy, so GetTypes runs when the result is
            // enumerated.
            return p_asm.
                GetTypes().
                Where(p_t => p_t.
                GetInterfaces().
                Contains(typeof(TU)));
        }

        public void SetInteractiveCursorActive(RuntimeWindow p_window, bool p_isActive)
        {
            // The result is true only when p_isActive and the window's useInteractiveCursor flag
            // are both true; an unknown window counts as a flag of false.
            bool isActive = p_isActive && (WindowManager.ActiveWorkspace.SubWindowDatas.TryGetValue(p_window, out SubWindow subWindow) && subWindow.useInteractiveCursor);
            OnSetInteractiveCursor?.Invoke(isActive);
        }
    }
}
