/*
 * Lets the user take distance measures with a laser. One press on a hit point starts a measure, a
 * second press on another hit point finishes it, and the shared Ruler draws them. Update keeps the
 * open measure following the laser every frame while the mode is not paused. Press listeners are
 * added on resume and removed on pause. A press counts only when it comes from the active hand and
 * the previous press came from that same hand.
 */
using Interact.RuntimeTools;
using Interact.Simulation;
using Interact.Immersion.Tools;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.Serialization;

namespace Interact.Immersion.Modes {

    /// <summary>
    /// Mode for the measure tool, allows using the measure lasers.
    /// </summary>
    public class MeasureMode : Mode {
        /// <summary>
        /// Name of the associated input map.
        /// </summary>
        public override string InputMapName { get; protected set; } = "Measure";

        /// <summary>
        /// Immersive laser pointer used for measuring.
        /// </summary>
        [SerializeField]
        private LaserPointer m_laser = null;
        /// <summary>
        /// Maximal length of the laser, in meters
        /// </summary>
        [SerializeField]
        private float m_laserLength = 10.0f;

        /// <summary>
        /// First point of the current measure, or null if no measure in
        /// progress.
        /// </summary>
        private Vector3? m_firstMeasurePoint;

        [Header("Inputs")]
        [SerializeField]
        private ActiveControllerTracker m_activeController = null;
        [SerializeField]
        private InputActionReference m_measureLeftInput = null;
        [SerializeField]
        private InputActionReference m_measureRightInput = null;

        /// <summary>
        /// Hand of the previous measure press, seeded with the active hand in OnEnableMode.
        /// </summary>
        private ActiveControllerTracker.Controller m_lastUsedController;

        private Ruler m_ruler;

        /// <summary>
        /// Starts disabled so Update does not run until OnEnableMode enables the component; the
        /// Ruler is shared through InteractPhysicsManager.
        /// </summary>
        private void Awake() {
            enabled = false;
            m_ruler = InteractPhysicsManager.Instance.Ruler;
        }

        private void Update() {
            if (IsPaused) {
                return;
            }
            // With no surface hit, the open measure follows the laser's end point instead.
            if (m_laser != null && m_laser.enabled) {
                if (m_laser.HasHit) {
                    m_ruler.UpdateCurrentMeasure(m_laser.CurrentHit.m_point);
                } else {
                    m_ruler.UpdateCurrentMeasure(m_laser.EndPoint);
                }
            }
            m_ruler.UpdateAllMeasures();
        }

        protected override void OnEnableMode() {
            m_lastUsedController = m_activeController.ActiveControllerType;
            m_laser.MaxLength = m_laserLength;
            enabled = true;
        }

        /// <summary>
        /// Removes every drawn measure and any half-finished one, so enabling the mode again starts
        /// clean.
        /// </summary>
        protected override void OnDisableMode() {
            m_ruler.DeleteAllMeasures();
            m_laser.FirstSnapPoint = null;
            m_firstMeasurePoint = null;
            enabled = false;
        }

        protected override void OnPause() {
            m_laser?.SetActive(false);
            m_measureLeftInput.action.performed -= TakeMeasureLeft;
            m_measureRightInput.action.performed -= TakeMeasureRight;
        }

        protected override void OnResume() {
            m_laser?.SetActive(true);
            m_measureLeftInput.action.performed += TakeMeasureLeft;
            m_measureRightInput.action.performed += TakeMeasureRight;
            m_activeController.ActiveControllerType = m_activeHand;
        }

        /// <summary>
        /// Called to start or end a measure.
        /// </summary>
        private void TakeMeasure() {
            // Presses while the laser hits nothing are ignored.
            if (m_laser.HasHit) {
                if (!m_firstMeasurePoint.HasValue) {
                    m_laser.FirstSnapPoint = m_laser.CurrentSnapPoint; // Store first snapping point for back magnet effect
                    m_firstMeasurePoint = m_laser.CurrentHit.m_point;
                    m_ruler.BeginMeasure(m_firstMeasurePoint.Value);
                } else {
                    //do not continue the measure if it would be with the same point as the first one.
                    if (Vector3.Distance(m_firstMeasurePoint.Value, m_laser.CurrentHit.m_point) >= 0.001f) {
                        // Distances are in meters, so the threshold is 1 mm; a press within it
                        // keeps the first point and leaves the measure open.
                        m_ruler.EndMeasure(m_laser.CurrentHit.m_point);
                        m_laser.FirstSnapPoint = null;
                        m_firstMeasurePoint = null;
                    }
                }
            }
        }

        private void TakeMeasureLeft(InputAction.CallbackContext p_callbackContext) {
            if (m_activeController.ActiveControllerType == ActiveControllerTracker.Controller.LEFT) {
                // A press from the active hand measures only if the previous press came from the
                // same hand. Example: with LEFT active and m_lastUsedController at RIGHT, the
                // first left press measures nothing but records LEFT, and the next left press
                // measures.
                if (m_lastUsedController == m_activeController.ActiveControllerType) {
                    TakeMeasure();
                }
            }
            // Recorded on every left press, even when the right hand is active.
            m_lastUsedController = ActiveControllerTracker.Controller.LEFT;
        }

        private void TakeMeasureRight(InputAction.CallbackContext p_callbackContext) {
            if (m_activeController.ActiveControllerType == ActiveControllerTracker.Controller.RIGHT) {
                if (m_lastUsedController == m_activeController.ActiveControllerType) {
                    TakeMeasure();
                }
            }
            m_lastUsedController = ActiveControllerTracker.Controller.RIGHT;
        }

        private void OnDestroy() {
            m_ruler.DeleteAllMeasures();
        }

    }
}
