/*
 * Moves this object every frame to the pose of the active controller. The pose is read from that
 * side's position and rotation actions and mapped from the origin's local space into world space.
 * OnEnable subscribes each side's activation actions on the phase chosen by the update mode. When
 * an action fires, it switches the active side, raises the before event, reapplies the pose at
 * once, then raises the changed event. OnDisable uses the same phase choice to remove the
 * handlers, and LockActiveController makes the activation handlers ignore input.
 */
using System;
using UnityEngine;
using UnityEngine.InputSystem;

namespace Interact.Immersion
{
    /// <summary>
    /// Track the position and rotation based on the active controler
    /// </summary>
    public class ActiveControllerTracker : MonoBehaviour
    {
        /// <summary>
        /// Tracked poses are treated as local to this transform. Update converts them to world
        /// space through it.
        /// </summary>
        [SerializeField]
        [Tooltip("Origin is the transform parent if not set")]
        private Transform m_origin;


        /// <summary>
        /// Read by both OnEnable and OnDisable to pick started, performed or canceled. If it
        /// changes while enabled, OnDisable looks at a different phase than the one the handlers
        /// were added to.
        /// </summary>
        [SerializeField]
        private UpdateMode m_updateMode = UpdateMode.PERFORMED;

        /// <summary>
        /// Any action in this array that reaches the chosen phase makes the left controller active.
        /// </summary>
        [Header("Active Trigger Inputs")]
        [SerializeField]
        private InputActionReference[] m_leftActiveInputs;

        [SerializeField]
        private InputActionReference[] m_rightActiveInputs;

        [Header("Position Inputs")]
        [SerializeField]
        private InputActionReference m_leftPositionInput;
        [SerializeField]
        private InputActionReference m_rightPositionInput;

        [SerializeField]
        private InputActionReference m_leftRotationInput;
        [SerializeField]
        private InputActionReference m_rightRotationInput;

        [Serializable]
        public enum Controller
        {
            LEFT,
            RIGHT
        }

        [Serializable]
        public enum UpdateMode
        {
            STARTED,
            PERFORMED,
            CANCELED,
        }

        /// <summary>
        /// The current active hand type
        /// </summary>
        private Controller m_activeType;
        /// <summary>
        /// Setting this property changes the side without raising either event. The pose follows on
        /// the next Update.
        /// </summary>
        public Controller ActiveControllerType { get => m_activeType; set => m_activeType = value; }
        /// <summary>
        /// Event called when tracker change his active controller
        /// </summary>
        public event Action<Controller> OnActiveControllerChanged;

        /// <summary>
        /// Event called before tracker change his active controller.
        /// </summary>
        public event Action<Controller> OnBeforeActiveControllerChanged;

        /// <summary>
        /// If true, the active controller cannot be changed.
        /// </summary>
        public bool LockActiveController { get; set; } = false;

        /// <summary>
        /// Awake runs before OnEnable and Update, so the parent fallback is in place before any
        /// pose is applied.
        /// </summary>
        private void Awake()
        {
            if (m_origin == null)
                m_origin = transform.parent;
        }

        private void Update()
        {
            // Only the active side's position action is read. TransformPoint applies the origin's
            // position, rotation and scale, so a local reading of (0, 0, 0.3) under an origin
            // scaled by 2 lands 0.6 units ahead of it.
            Vector3 l_pos = m_activeType == Controller.LEFT ? m_leftPositionInput.action.ReadValue<Vector3>() : m_rightPositionInput.action.ReadValue<Vector3>();
            transform.position = m_origin.TransformPoint(l_pos);

            Quaternion l_rot = m_activeType == Controller.LEFT ? m_leftRotationInput.action.ReadValue<Quaternion>() : m_rightRotationInput.action.ReadValue<Quaternion>();
            // The origin's world rotation is composed with the tracked local rotation, so turning
            // the origin turns the tracker too. Scale plays no part here.
            transform.rotation = m_origin.rotation * l_rot;
        }

        /// <summary>
        /// Exactly one of the three phases is subscribed, matching the enum's three values.
        /// </summary>
        private void OnEnable()
        {
            if (m_updateMode == UpdateMode.CANCELED)
            {
                foreach (var l_input in m_leftActiveInputs) l_input.action.canceled += OnLeftActive;
                foreach (var l_input in m_rightActiveInputs) l_input.action.canceled += OnRightActive;
            }
            else if (m_updateMode == UpdateMode.PERFORMED)
            {
                foreach (var l_input in m_leftActiveInputs) l_input.action.performed += OnLeftActive;
                foreach (var l_input in m_rightActiveInputs) l_input.action.performed += OnRightActive;
            }
            else if (m_updateMode == UpdateMode.STARTED)
            {
                foreach (var l_input in m_leftActiveInputs) l_input.action.started += OnLeftActive;
                foreach (var l_input in m_rightActiveInputs) l_input.action.started += OnRightActive;
            }
        }

        /// <summary>
        /// Must mirror OnEnable branch for branch so that each handler added there is removed here.
        /// </summary>
        private void OnDisable()
        {
            if (m_updateMode == UpdateMode.CANCELED)
            {
                foreach (var l_input in m_leftActiveInputs) l_input.action.canceled -= OnLeftActive;
                foreach (var l_input in m_rightActiveInputs) l_input.action.canceled -= OnRightActive;
            }
            else if (m_updateMode == UpdateMode.PERFORMED)
            {
                foreach (var l_input in m_leftActiveInputs) l_input.action.performed -= OnLeftActive;
                foreach (var l_input in m_rightActiveInputs) l_input.action.performed -= OnRightActive;
            }
            else if (m_updateMode == UpdateMode.STARTED)
            {
                foreach (var l_input in m_leftActiveInputs) l_input.action.started -= OnLeftActive;
                foreach (var l_input in m_rightActiveInputs) l_input.action.started -= OnRightActive;
            }
        }

        private void OnLeftActive(InputAction.CallbackContext p_context)
        {
            if (LockActiveController)
                return;

            // Events fire only on a real change. Pressing the side that is already active does
            // nothing.
            if (m_activeType != Controller.LEFT)
            {
                m_activeType = Controller.LEFT;

                // The before event gets the new side, and m_activeType already holds it. Calling
                // Update here moves the transform to the new controller before the changed event,
                // so listeners read the new pose.
                OnBeforeActiveControllerChanged?.Invoke(m_activeType);
                Update();
                OnActiveControllerChanged?.Invoke(m_activeType);
            }
        }

        private void OnRightActive(InputAction.CallbackContext p_context)
        {
            if (LockActiveController)
                return;

            if (m_activeType != Controller.RIGHT)
            {
                m_activeType = Controller.RIGHT;

                OnBeforeActiveControllerChanged?.Invoke(m_activeType);
                Update();
                OnActiveControllerChanged?.Invoke(m_activeType);
            }
        }
    }
}
