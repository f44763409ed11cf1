using Interact.Immersion.Tools;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.Serialization;

namespace Interact.Immersion.Modes {

    /// <summary>
    /// Mode which allows using a cross-section tool, to cut the display of the scene in a custom plane.
    /// Also allows selecting parts in the plane, like the desktop navigation mode.
    /// </summary>
    public class CrossSectionMode : Mode {
        /// <summary>
        /// Hysteresis value, in degrees, which prevents snapping back and forth between snap
        /// angles when the plane is near one of the snapping limits.
        /// </summary>
        private float m_hysteresisThreshold = 5.0f;
        /// <summary>
        /// Name of the associated input map.
        /// </summary>
        public override string InputMapName { get; protected set; } = "CrossSection";

        /// <summary>
        /// Custom cutting plane tool used in this mode.
        /// </summary>
        [SerializeField]
        private CuttingPlane m_cutter = null;

        /// <summary>
        /// Increment, in degrees, to snap the plane angles to.
        /// </summary>
        [SerializeField]
        [Range(1f,360f)]
        private float m_snapIncrement = 45f;

        /// <summary>
        /// Values outside the inspector range are not clamped here; zero would make the snap
        /// division produce NaN.
        /// </summary>
        public float SnapIncrement {
            get { return m_snapIncrement; }
            set { m_snapIncrement = value; }
        }

        [Header("Inputs")]
        [SerializeField]
        private InputActionReference m_grabInputLeft = null;
        [SerializeField]
        private InputActionReference m_grabInputRight = null;

        [SerializeField]
        private ActiveControllerTracker m_grabControl = null;

        /// <summary>
        /// Flag set to true when the player is currently holding the plane tool.
        /// </summary>
        private bool m_isCrossSectionGrabbed = false;
        /// <summary>
        /// The last angles to which the plane has snapped to.
        /// </summary>
        private Vector3 m_lastSnappedAngles;

        /// <summary>
        /// Called when the mode is enabled, to instantiate necessary game objects.
        /// </summary>
        protected override void OnEnableMode() {
            // The cutting plane tool need to stay persistent during the whole session once it has been created at least once
            // This enables having it active across simulations and allows to make operations on it while it is "hidden"
            m_cutter.gameObject.SetActive(true);
            // The plane starts at the tool position; Update then keeps it there while held.
            m_cutter.Plane.name = "VR_CuttingPlane";
            m_cutter.Plane.position = m_cutter.transform.position;
            AttachCrossSection();
        }

        /// <summary>
        /// Called when the mode is disabled, to destroy instantiated game objects.
        /// </summary>
        protected override void OnDisableMode() {
            // Reattached before hiding so the tool is in its held state when the mode is next
            // enabled.
            m_cutter.Attach();
            m_cutter.gameObject.SetActive(false);
        }

        private void AttachRight(InputAction.CallbackContext callbackContext) {
            if (m_grabControl.ActiveControllerType == ActiveControllerTracker.Controller.RIGHT)
            AttachCrossSection();
        }

        private void AttachLeft(InputAction.CallbackContext callbackContext) {
            if (m_grabControl.ActiveControllerType == ActiveControllerTracker.Controller.LEFT) {
                AttachCrossSection();
            }

        }

        private void DetachRight(InputAction.CallbackContext callbackContext) {
            if (m_grabControl.ActiveControllerType == ActiveControllerTracker.Controller.RIGHT) {
                DetachCrossSection();
            }
        }

        private void DetachLeft(InputAction.CallbackContext callbackContext) {
            if (m_grabControl.ActiveControllerType == ActiveControllerTracker.Controller.LEFT) {
                DetachCrossSection();
            }
        }

        /// <summary>
        /// Attach the cross-section to the SolidWorks pointer using a property constraint.
        /// </summary>
        public void AttachCrossSection() {
            m_isCrossSectionGrabbed = true;
            // Locking keeps the active controller from switching while the plane is held, so the
            // matching Detach callback still fires for the same hand.
            m_grabControl.LockActiveController = true;
            m_cutter.Attach();
            // Starting the hysteresis from the current tool angles means the first Update never
            // snaps until the hand turns past the threshold.
            m_lastSnappedAngles = m_cutter.transform.eulerAngles;
        }

        /// <summary>
        /// Detach the cross-section tool from the SolidWorks pointer.
        /// </summary>
        public void DetachCrossSection() {
            m_isCrossSectionGrabbed = false;
            m_grabControl.LockActiveController = false;
            m_cutter.Detach();
        }

        /// <summary>
        /// Called on mode pausing (when navigation layer is released).
        /// </summary>
        protected override void OnPause() {
            // IsPaused is already set to true by PauseMode before OnPause runs, so this branch is
            // reached only when OnPause is called directly, as from OnNavigationStart in the base
            // class.
            if (!IsPaused && m_cutter) {
                m_cutter.DisableCutShader();
            }
            // Unsubscribing an absent handler does nothing, so pausing twice is harmless; every +=
            // in OnResume must have a matching -= here or callbacks pile up.
            m_grabInputLeft.action.canceled -= DetachLeft;
            m_grabInputRight.action.canceled -= DetachRight;
            m_grabInputLeft.action.performed -= AttachLeft;
            m_grabInputRight.action.performed -= AttachRight;
        }

        /// <summary>
        /// Called on mode resuming (when navigation layer is grabbed).
        /// </summary>
        protected override void OnResume() {
            // ResumeMode clears IsPaused before calling OnResume, so the shader is enabled here
            // only on a direct call while still paused.
            if (IsPaused && m_cutter) {
                m_cutter.EnableCutShader();
            }
            m_grabInputRight.action.canceled += DetachRight;
            m_grabInputLeft.action.canceled += DetachLeft;
            m_grabInputRight.action.performed += AttachRight;
            m_grabInputLeft.action.performed += AttachLeft;
            // A plane not held on resume is left detached where it is instead of following the
            // hand.
            if (!m_isCrossSectionGrabbed) {
                m_cutter.Detach();
            }
            m_grabControl.ActiveControllerType = m_activeHand;
        }

        /// <summary>
        /// Called on start of navigation with desktop navigation mode.
        /// </summary>
        public override void OnNavigationStart() {
            if (m_cutter) {
                m_cutter.Detach();
            }
        }

        /// <summary>
        /// Called on end of navigation with desktop navigation mode.
        /// </summary>
        public override void OnNavigationStop() {
            // Reattaches only if the plane was held before navigation began, restoring the state
            // OnNavigationStart undid.
            if (m_cutter && m_isCrossSectionGrabbed) {
                m_cutter.Attach();
            }
        }

        private void Update() {
            if (m_cutter && m_isCrossSectionGrabbed) {
                UpdateSnapping();
            }
        }

        /// <summary>
        /// Updated the angles of the cross-section plane to snap them to the snap
        /// increment value.
        /// </summary>
        private void UpdateSnapping() {
            //update plane position
            m_cutter.Plane.position = m_cutter.transform.position;

            //update plane rotation
            Vector3 angles = m_cutter.transform.eulerAngles;
            // The distance is taken per axis with DeltaAngle so that wrap-around counts as near,
            // e.g. 359 and 1 degrees differ by 2, not 358.
            Vector3 angleDelta = new Vector3(
                Mathf.Abs(Mathf.DeltaAngle(angles.x, m_lastSnappedAngles.x)),
                Mathf.Abs(Mathf.DeltaAngle(angles.y, m_lastSnappedAngles.y)),
                Mathf.Abs(Mathf.DeltaAngle(angles.z, m_lastSnappedAngles.z)));
            // An axis keeps its last snapped value until the hand moves more than half an
            // increment plus the hysteresis threshold away from it, so small jitter never flips
            // the plane between two snap angles.
            Vector3 snappedAngles = m_lastSnappedAngles;
            if (angleDelta.x > SnapIncrement * 0.5f + m_hysteresisThreshold) {
                // Rounds to the nearest multiple of the increment, e.g. 52 degrees with a 45
                // increment gives round(1.16) * 45 = 45.
                snappedAngles.x = Mathf.Round(angles.x / SnapIncrement) * SnapIncrement;
            }
            if (angleDelta.y > SnapIncrement * 0.5f + m_hysteresisThreshold) {
                snappedAngles.y = Mathf.Round(angles.y / SnapIncrement) * SnapIncrement;
            }
            if (angleDelta.z > SnapIncrement * 0.5f + m_hysteresisThreshold) {
                snappedAngles.z = Mathf.Round(angles.z / SnapIncrement) * SnapIncrement;
            }
            // Only the plane is rotated to the snapped angles; the tool transform keeps following
            // the hand freely.
            m_cutter.Plane.rotation = Quaternion.Euler(snappedAngles);
            m_lastSnappedAngles = snappedAngles;
        }

    }
}
