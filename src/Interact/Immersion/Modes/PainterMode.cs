/*
 * Draws lines in the scene by following a crosshair. Pressing the paint input on the active hand
 * starts a line at the crosshair, each frame adds the crosshair position while painting, and
 * releasing the input ends the line. The Painter comes from InteractPhysicsManager when the mode
 * is enabled. Input listeners are added on resume and removed on pause, and pausing also ends any
 * line in progress so it is not left open without a release listener.
 */
using Interact.Immersion.Tools;
using Interact.Immersion.VRMenu;
using Interact.RuntimeTools;
using Interact.Simulation;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.Serialization;

namespace Interact.Immersion.Modes {

    /// <summary>
    /// Mode for drawing lines in the VR environment, along 3D meshes.
    /// </summary>
    public class PainterMode : Mode {

        /// <summary>
        /// Name of the associated input map.
        /// </summary>
        public override string InputMapName { get; protected set; } = "Painter";

        /// <summary>
        /// Controller for the VR menu, to block it when drawing.
        /// </summary>
        [SerializeField]
        private MenuController m_menuController = null;
        [SerializeField]
        private Transform m_crossHair = null;
        [SerializeField]
        private ActiveControllerTracker m_controllerTracker = null;

        [Header("Inputs")]
        [SerializeField]
        private InputActionReference m_paintLeftInput = null;
        [SerializeField]
        private InputActionReference m_paintRightInput = null;

        /// <summary>
        /// Shared line drawer, set in OnEnableMode; Update relies on it.
        /// </summary>
        private Painter m_painter;

        /// <summary>
        /// Adds one point per frame, so line density depends on frame rate and hand speed.
        /// </summary>
        private void Update() {
            if (m_painter.IsPainting) {
                m_painter.AddToLine(m_crossHair.position);
            }
        }

        protected override void OnEnableMode() {
            InteractPhysicsManager.TryGetInstance(out _);
            m_painter = InteractPhysicsManager.Instance.Painter;
        }

        /// <summary>
        /// Listens to started and canceled so a line lasts exactly as long as the input is held.
        /// </summary>
        protected override void OnResume() {
            m_paintLeftInput.action.started += StartPaintLeft;
            m_paintRightInput.action.started += StartPaintRight;
            m_paintLeftInput.action.canceled += StopPaintLeft;
            m_paintRightInput.action.canceled += StopPaintRight;
            m_controllerTracker.ActiveControllerType = m_activeHand;
            m_crossHair.gameObject.SetActive(true);
        }

        protected override void OnPause() {
            m_paintLeftInput.action.started -= StartPaintLeft;
            m_paintRightInput.action.started -= StartPaintRight;
            m_paintLeftInput.action.canceled -= StopPaintLeft;
            m_paintRightInput.action.canceled -= StopPaintRight;
            m_crossHair.gameObject.SetActive(false);
            // Ends a line still being drawn, since its release event can no longer arrive once the
            // listeners are removed.
            if (m_painter.IsPainting) {
                StopPaint();
            }
        }

        private void StartPaintLeft(InputAction.CallbackContext p_callbackContext) {
            if (m_controllerTracker.ActiveControllerType == ActiveControllerTracker.Controller.LEFT) {
                StartPaint();
            }
        }

        private void StartPaintRight(InputAction.CallbackContext p_callbackContext) {
            if (m_controllerTracker.ActiveControllerType == ActiveControllerTracker.Controller.RIGHT) {
                StartPaint();
            }
        }

        /// <summary>
        /// Called to start drawing
        /// </summary>
        private void StartPaint() {
            // A second start while painting is ignored, so no extra line begins.
            if (m_painter.IsPainting) {
                return;
            }
            m_painter.CreateLine(m_crossHair.position);
            // Hiding the menu pointer and locking the active hand keep that hand fixed for the
            // whole stroke; StopPaint clears both.
            m_menuController.ForcePointerInactive = true;
            m_controllerTracker.LockActiveController = true;
        }

        private void StopPaintLeft(InputAction.CallbackContext p_callbackContext) {
            if (m_controllerTracker.ActiveControllerType == ActiveControllerTracker.Controller.LEFT) {
                StopPaint();
            }
        }

        private void StopPaintRight(InputAction.CallbackContext p_callbackContext) {
            if (m_controllerTracker.ActiveControllerType == ActiveControllerTracker.Controller.RIGHT) {
                StopPaint();
            }
        }

        /// <summary>
        /// Called to stop drawing
        /// </summary>
        private void StopPaint() {
            // Returning when idle stops a release without a matching start from unlocking the
            // controller or the menu pointer.
            if (!m_painter.IsPainting) {
                return;
            }
            m_painter.EndLine();
            m_menuController.ForcePointerInactive = false;
            m_controllerTracker.LockActiveController = false;
        }
    }
}
