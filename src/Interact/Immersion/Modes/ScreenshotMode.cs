/*
 * Takes a screenshot from a dedicated camera, with a flash effect, each time the active hand
 * presses the screenshot input. The Screener from InteractPhysicsManager does the capture. This
 * mode only routes input, shows or hides the controller tracker's game object on resume and pause,
 * and makes sure a Screenshots folder exists under the application data path.
 */
using System.IO;
using Interact.RuntimeTools;
using Interact.Simulation;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.Serialization;

namespace Interact.Immersion.Modes {

    /// <summary>
    /// Mode which allow taking screenshots in the VR scene.
    /// </summary>
    public class ScreenshotMode : Mode {
        /// <summary>
        /// Name of the associated input map.
        /// </summary>
        public override string InputMapName { get; protected set; } = "Screenshot";

        /// <summary>
        /// Camera used for taking screenshots.
        /// </summary>
        [SerializeField]
        private Camera m_camera = null;
        /// <summary>
        /// Prefab to display a camera flash when the screenshot is taken.
        /// </summary>
        [SerializeField]
        private CameraFlash m_flash = null;
        [SerializeField]
        private ActiveControllerTracker m_controllerTracker = null;

        [Header("Inputs")]
        [SerializeField]
        private InputActionReference m_takeScreenshotLeftInput = null;
        [SerializeField]
        private InputActionReference m_takeScreenshotRightInput = null;

        /// <summary>
        /// Subscribes to started, so one press takes one screenshot; the tracker is shown and set
        /// to the hand passed to ResumeMode.
        /// </summary>
        protected override void OnResume() {
            base.OnResume();
            m_takeScreenshotLeftInput.action.started += TakeScreenshotLeft;
            m_takeScreenshotRightInput.action.started += TakeScreenshotRight;
            m_controllerTracker.gameObject.SetActive(true);
            m_controllerTracker.ActiveControllerType = m_activeHand;
        }

        /// <summary>
        /// Mirrors OnResume, removing the same handlers so presses made while paused do nothing.
        /// </summary>
        protected override void OnPause() {
            base.OnPause();
            m_takeScreenshotLeftInput.action.started -= TakeScreenshotLeft;
            m_takeScreenshotRightInput.action.started -= TakeScreenshotRight;
            m_controllerTracker.gameObject.SetActive(false);
        }

        /// <summary>
        /// Creates the folder once at load; Directory.CreateDirectory also creates any missing
        /// parent folders.
        /// </summary>
        private void Awake() {
            if (!Directory.Exists(Path.Combine(Application.dataPath, "Screenshots"))) {
                Directory.CreateDirectory(Path.Combine(Application.dataPath, "Screenshots"));
            }
        }

        private void TakeScreenshotLeft(InputAction.CallbackContext p_callbackContext) {
            // Only the active hand's input triggers a capture; a press from the other hand is
            // ignored.
            if (m_controllerTracker.ActiveControllerType == ActiveControllerTracker.Controller.LEFT) {
                InteractPhysicsManager.Instance.Screener.TakeScreenshot(m_camera, m_flash, "");
            }
        }

        private void TakeScreenshotRight(InputAction.CallbackContext p_callbackContext) {
            if (m_controllerTracker.ActiveControllerType == ActiveControllerTracker.Controller.RIGHT) {
                InteractPhysicsManager.Instance.Screener.TakeScreenshot(m_camera, m_flash, "");
            }
        }
    }
}
