/*
 * Runs the controller-driven VR menu. A toggle input opens the menu in front of the pointer or
 * closes it. While open, the menu faces the head every frame and can be dragged by its grab
 * handle. The laser pointer shows only while its ray hits the menu background. Entering the menu
 * pauses the ModeController's active mode, and leaving resumes it for the active controller. The
 * highlight follows the active mode's button, and the Menu and Calibrate action maps follow the
 * simulation state when the permission check passes.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using UnityEngine.InputSystem;
using UnityEngine.InputSystem.XR;
using UnityEngine.XR.OpenXR.Input;
using RalmeTor.Core;
using Interact.Immersion.Tools;
using Interact.Simulation;
using Interact.XdeExtension;
using Interact.Immersion.Modes;

namespace Interact.Immersion.VRMenu
{
    public class MenuController : XdePermissionUser
    {
        [SerializeField]
        private Transform m_menuHolder;
        [SerializeField]
        private Collider m_background;
        [SerializeField]
        private LaserPointer m_pointer;
        [SerializeField]
        private ToggleGroup m_headerToggleGroup;
        [SerializeField]
        private Toggle m_startingHeaderToggle;

        [Header("Player")]
        [SerializeField]
        private Transform m_head;
        [SerializeField]
        private Camera m_camera;
        [SerializeField]
        private ModeController m_modeController;
        [SerializeField]
        private RectTransform m_activeHighlight;

        [Header("Inputs")]
        [SerializeField]
        private InputActionAsset m_menuInputs;
        [SerializeField]
        private InputActionReference m_toggleMenuInput;
        [SerializeField]
        private InputActionReference m_leftHapticAction;
        [SerializeField]
        private InputActionReference m_rightHapticAction;

        [SerializeField]
        private float m_amplitude = 0.1f;
        [SerializeField]
        private float m_duration = 0.1f;

        [Header("Menu Spawn")]
        [SerializeField]
        private float m_menuSpawnDistance = 0.9f;

        [Header("Buttons")]
        [SerializeField]
        private GrabMenuButton m_grabButton;

        private bool m_isOpen;
        private bool m_isGrabbed;
        /// <summary>
        /// Grab offset from the grab point to the menu centre, kept in the grab follower's local
        /// space.
        /// </summary>
        private Vector3 m_moveOffset = Vector3.zero;

        private Transform m_pointerTransform;
        /// <summary>
        /// Temporary child of the pointer, created in GrabMenu and destroyed in ReleaseMenu, that
        /// the menu follows while grabbed.
        /// </summary>
        private Transform m_pointToFollow;

        public bool IsOpen
        {
            get { return m_isOpen; }
        }

        public bool ForcePointerInactive { get; set; }

        /// <summary>
        /// Sends a haptic impulse of m_amplitude for m_duration to the left hand when
        /// ModeController reports LEFT as active; any other value goes to the right hand.
        /// </summary>
        public void OnPointerHover(BaseEventData data)
        {
            if(m_modeController.ActiveController == ActiveControllerTracker.Controller.LEFT)
            {
                OpenXRInput.SendHapticImpulse(m_leftHapticAction, m_amplitude, m_duration, XRController.leftHand);
            }
            else
            {
                OpenXRInput.SendHapticImpulse(m_rightHapticAction, m_amplitude, m_duration, XRController.rightHand);
            }
        }

        protected override void Awake()
        {
            base.Awake();
            // Needs InteractPhysicsManager.Instance and its XdeScene to exist by the time this
            // Awake runs.
            InteractPhysicsManager.Instance.XdeScene.SimulationStateChangedEvent += OnSimulationStateChanged;
            m_pointerTransform = m_pointer.transform;
            m_isOpen = false;
            m_menuHolder.gameObject.SetActive(false);
            // The true argument lets this find a Canvas even under the inactive menu holder hidden
            // just above.
            GetComponentInChildren<Canvas>(true).worldCamera = m_camera;
            // Forwards every active-controller change from the pointer's tracker to the
            // ModeController.
            m_pointer.GetComponent<ActiveControllerTracker>().OnActiveControllerChanged += p_controller => m_modeController.ActiveController = p_controller;

            m_startingHeaderToggle.isOn = true;
            UpdateToggleColors();
        }

        void OnEnable()
        {
            m_grabButton.OnBeginGrab += GrabMenu;
            m_grabButton.OnEndGrab += ReleaseMenu;
            // The toggle is bound to the canceled phase, so it fires when the action ends, not
            // when it starts.
            m_toggleMenuInput.action.canceled += ToggleMenu;
            m_modeController.ModeChanged += SetHighlightPosition;
        }

        void OnDisable()
        {
            m_grabButton.OnBeginGrab -= GrabMenu;
            m_grabButton.OnEndGrab -= ReleaseMenu;
            m_toggleMenuInput.action.canceled -= ToggleMenu;
            m_modeController.ModeChanged -= SetHighlightPosition;
        }

        // Update is called once per frame
        void Update()
        {
            if (!IsOpen)
                return;
            // Runs every open frame, so the menu faces the head even while it is being dragged.
            m_menuHolder.transform.LookAt(m_head);
            if (m_isGrabbed)
            {
                // Zeroes the follower's roll each frame, so twisting the controller does not swing
                // the offset sideways.
                m_pointToFollow.rotation = Quaternion.Euler(m_pointToFollow.eulerAngles.x, m_pointToFollow.eulerAngles.y, 0f);
                m_menuHolder.transform.position = m_pointToFollow.position + m_pointToFollow.transform.TransformDirection(m_moveOffset);
            }
            // A forced-off pointer first resumes the mode if the pointer was showing, then stays
            // hidden and skips the hit test.
            if (ForcePointerInactive)
            {
                if (m_pointer.IsActive)
                {
                    OnPointerExited();
                }
                m_pointer.SetActive(false);
                return;
            }
            CheckPointerOnMenu();
        }

        /// <summary>
        /// ColorBlock is a struct, so each toggle's colors are copied, changed and assigned back.
        /// The normal color becomes selectedColor when the toggle is on and disabledColor when it
        /// is off.
        /// </summary>
        public void UpdateToggleColors()
        {
            foreach (Toggle toggle in m_headerToggleGroup.GetComponentsInChildren<Toggle>())
            {
                ColorBlock tempColors = toggle.colors;
                tempColors.normalColor = toggle.isOn ? tempColors.selectedColor : tempColors.disabledColor;
                toggle.colors = tempColors;
            }
        }

        #region Menu Methods

        public void CloseMenu()
        {
            m_isOpen = false;
            m_menuHolder.gameObject.SetActive(false);
            // The mode is resumed only if the pointer was active, because only then had hovering
            // paused it.
            if (m_pointer.IsActive)
            {
                m_pointer.SetActive(false);
                OnPointerExited();
            }
        }

        public void OpenMenu()
        {
            m_isOpen = true;
            m_menuHolder.gameObject.SetActive(true);
            // Spawns the menu m_menuSpawnDistance (0.9 by default) along the pointer's forward and
            // gives it the pointer's pitch and yaw with no roll.
            m_menuHolder.position = m_pointerTransform.position + m_pointerTransform.forward * m_menuSpawnDistance;
            m_menuHolder.LookAt(m_head);
            m_menuHolder.rotation = Quaternion.Euler(m_pointerTransform.eulerAngles.x, m_pointerTransform.eulerAngles.y, 0f);
            SetHighlightPosition(m_modeController.ActiveMode);
        }

        #endregion

        /// <summary>
        /// Tests only the background collider, up to 10 units along the pointer's forward. Pause
        /// and resume are called on state changes only, before the pointer's visibility is set to
        /// the hit result.
        /// </summary>
        private void CheckPointerOnMenu()
        {
            Vector3 p0 = m_pointerTransform.position;
            bool isHit = m_background.Raycast(new Ray(p0, m_pointerTransform.forward), out _, 10.0f);
            if (isHit && !m_pointer.IsActive)
            {
                OnPointerEntered();
            }
            else if (!isHit && m_pointer.IsActive)
            {
                OnPointerExited();
            }
            m_pointer.SetActive(isHit);
        }

        private void OnPointerEntered()
        {
            m_modeController.PauseMode();
        }

        private void OnPointerExited()
        {
            m_modeController.ResumeMode(m_modeController.ActiveController);
        }

        private void OnDrawGizmos()
        {
            if (!Application.isPlaying)
                return;
            Vector3 p0 = m_pointerTransform.position;
            Gizmos.color = Color.red;
            Gizmos.DrawLine(p0,
                p0 + m_pointerTransform.forward * 10.0f);
        }

        private void ToggleMenu(InputAction.CallbackContext p_callbackContext)
        {
            if (!m_isOpen)
            {
                OpenMenu();
            }
            else
            {
                CloseMenu();
            }
        }

        /// <summary>
        /// Places a follower at the grab button with the menu's rotation and stores the menu's
        /// offset in the follower's local space. For example, with the button at (0, 1.3, 2), the
        /// menu at (0, 1, 2) and no rotation, the offset is (0, -0.3, 0), so the menu keeps hanging
        /// 0.3 below the grab point as the pointer moves.
        /// </summary>
        private void GrabMenu()
        {
            m_isGrabbed = true;
            m_pointToFollow = new GameObject().transform;
            m_pointToFollow.parent = m_pointerTransform;
            m_pointToFollow.rotation = m_menuHolder.transform.rotation;
            Vector3 buttonPosition = m_grabButton.transform.position;
            m_pointToFollow.position = buttonPosition;
            m_moveOffset = m_pointToFollow.transform.InverseTransformDirection(m_menuHolder.transform.position - buttonPosition);
        }

        private void ReleaseMenu()
        {
            m_isGrabbed = false;
            Destroy(m_pointToFollow.gameObject);
        }

        /// <summary>
        /// Reparents the highlight under the mode's button without keeping its world pose, then
        /// snaps it to the button's position.
        /// </summary>
        private void SetHighlightPosition(Mode p_mode)
        {
            Transform activeTransform = p_mode.Button.transform;
            m_activeHighlight.transform.SetParent(activeTransform, false);
            m_activeHighlight.position = activeTransform.position;
        }

        #region Simulation Interaction

        /// <summary>
        /// Leaves the maps unchanged when CheckPermission fails or the state is neither ACTIVE nor
        /// STOPPED.
        /// </summary>
        private void OnSimulationStateChanged(SIMULATION_STATE p_state)
        {
            if (!CheckPermission())
                return;
            if (p_state == SIMULATION_STATE.ACTIVE)
            {
                m_menuInputs.FindActionMap("Menu").Enable();
                m_menuInputs.FindActionMap("Calibrate").Enable();
            }
            else if (p_state == SIMULATION_STATE.STOPPED)
            {
                m_menuInputs.FindActionMap("Menu").Disable();
                m_menuInputs.FindActionMap("Calibrate").Disable();
            }
        }

        #endregion
    }
}
