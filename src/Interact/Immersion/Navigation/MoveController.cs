using UnityEngine;
using UnityEngine.InputSystem;

namespace Interact.Immersion.Navigation
{
    /// <summary>
    /// The class <c>MoveController</c> is an abstract class which handles new
    /// user position according to current user orientation. User orientation can
    /// be taken considering gaze orientation (<c>DestkopGazeController</c>) or
    /// joystick orientation (<c>MoveController</c>).
    /// </summary>
    public abstract class MoveController : MonoBehaviour
    {
        /// <value>Class property <c>m_arrow</c> represents arrow used to see user
        /// orientation.</value>
        [SerializeField]
        protected NormalizedArrow m_arrow;


        [Header("User")]
        /// <value>Class property <c>m_user</c> represents root transform of the
        /// user (parent of the head and body).</value>
        [SerializeField]
        protected Transform m_user;

        [Header("Head position")]
        /// <value>Class property <c>m_head</c> represents transform of the head
        /// of the user.This is important for defining gaze direction.</value>
        [SerializeField]
        protected Transform m_head;

        [Header("Inputs")]
        /// <value>Class property <c>m_activeController</c> represents transform
        /// which orients the head when the user is not wearing an HMD.</value>
        [SerializeField]
        protected Transform m_activeController;

        /// <value>Class property <c>m_moveLeftInput</c> represents action from
        /// an input device associated to the left hand of the user (if
        /// available).</value>
        [SerializeField]
        protected InputActionReference m_moveLeftInput;

        /// <value>Class property <c>m_moveRightInput</c> represents action from
        /// an input device associated to the right hand of the user (if
        /// available).</value>
        [SerializeField]
        protected InputActionReference m_moveRightInput;

        private bool m_isUsingWinMR = false;

        /// <value>Class property <c>m_flyWinMRRightInput</c> represents action
        /// allowing to fly when the HMD is Windows MR and right trigger pushed.
        /// Triggerred only once to know user is using Windows MR.</value>
        [SerializeField]
        private InputActionReference m_flyWinMRRightInput;

        /// <value>Class property <c>m_flyWinMRLeftInput</c> represents action
        /// allowing to fly when the HMD is Windows MR and left trigger pushed.
        /// Triggerred only once to know user is using Windows MR.</value>
        [SerializeField]
        private InputActionReference m_flyWinMRLeftInput;

        /// <value>Class property <c>m_threshold</c> represents threshold used
        /// for joystick inputs.</value>
        [Header("Settings")]
        [SerializeField]
        protected float m_threshold= 0.5f;

        /// <value>Class property <c>m_velocity</c> is the velocity applied
        /// when a move action is trigerred.</value>
        [SerializeField]
        private float m_velocity = 1.0f;

        /// <value>Class property <c>m_control</c> is a ratio defining if the
        /// user is moving forward (value > 0), backward (value < 0) or is
        /// stopped (value == 0).</value>
        private float m_control;

        /// <value>Class property <c>m_isMoving</c> allows to know if
        /// the user is currently moving.</value>
        private bool m_isMoving;

        // Method

        /// <summary>
        /// The method <c>Move</c> is used to define in which direction the user
        /// is moving, and at which rate.
        /// </summary>
        /// <param name="p_direction">The direction towards which the user is
        /// moving.</param>
        /// <param name="p_rate">The rate of the movement.</param>
        protected abstract void Move(Vector3 p_direction, float p_rate);

        /// <value>Class property <c>IsMoving</c> is a
        /// <see cref="System.Boolean"/> value associated to the field m_isMoving.
        /// The arrow is displayed or hidden each time this property is changed.</value>
        public bool IsMoving
        {
            get
            {
                return m_isMoving;
            }
            private set
            {
                m_isMoving = value;
                if (m_arrow != null)
                {
                    m_arrow.Display = m_isMoving;
                }
            }
        }

        /// <value>Class property <c>Velocity</c> is a
        /// <see cref="System.Single"/> value associated to the field m_velocity.
        /// </value>
        public float Velocity
        {
            get
            {
                return m_velocity;
            }
            set
            {
                m_velocity = value;
            }
        }


        // Function

        /// <summary>
        /// The function <c>Awake</c> initializes the class.
        /// </summary>
        protected void Awake()
        {
            if (m_user == null)
            {
                PlayerInfo playerInfo = GetComponentInParent<PlayerInfo>();
                m_user = playerInfo?.transform;
            }
        }

        /// <summary>
        /// The function <c>OnEnable</c> is called when the object becomes
        /// enabled and active.
        ///</summary>
        private void OnEnable()
        {
            // Each handler added here is removed again in OnDisable, so the two lists must stay
            // paired or a disabled controller would keep reacting to input.
            m_moveLeftInput.action.performed += LeftMoveForward;
            m_moveLeftInput.action.canceled += LeftStopMoving;
            m_moveRightInput.action.performed += RightMoveForward;
            m_moveRightInput.action.canceled += RightStopMoving;
            // Both triggers share one handler, since either of them is enough to set the Windows
            // MR flag.
            m_flyWinMRRightInput.action.performed += OnWinMRActionPerformed;
            m_flyWinMRLeftInput.action.performed += OnWinMRActionPerformed;
            // Hiding the arrow here means enabling never starts a move from a stale control value.
            IsMoving = false;
        }

        /// <summary>
        /// The function <c>OnWinMRActionPerformed</c> is called when the right or
        /// left trigger are pushed.
        ///</summary>
        private void OnWinMRActionPerformed(InputAction.CallbackContext p_callbackContext)
        {
            // The flag is only ever set and never cleared, so once a trigger has been seen, small
            // joystick values stop movement for the rest of the session.
            m_isUsingWinMR = true;
        }

        /// <summary>
        /// The function <c>OnDisable</c> is called when the object becomes
        /// disabled or inactive.
        ///</summary>
        private void OnDisable()
        {
            m_moveLeftInput.action.performed -= LeftMoveForward;
            m_moveLeftInput.action.canceled -= LeftStopMoving;
            m_moveRightInput.action.performed -= RightMoveForward;
            m_moveRightInput.action.canceled -= RightStopMoving;
            m_flyWinMRRightInput.action.performed -= OnWinMRActionPerformed;
            m_flyWinMRLeftInput.action.performed -= OnWinMRActionPerformed;
            // Resetting here hides the arrow, so it does not stay shown after the controller is
            // disabled while moving.
            IsMoving = false;
        }

        /// <summary>
        /// The function <c>Update</c> called at each frame.
        /// </summary>
        private void Update()
        {
            RefreshPosition();
        }

        /// <summary>
        /// The function <c>RefreshPosition</c> computes the new user's position.
        /// </summary>
        private void RefreshPosition()
        {
            // When not moving, Move is not called at all, so subclasses never see a rate of zero.
            if (!IsMoving)
            {
                return;
            }

            Vector3 direction = ComputeDirection();

            // A zero m_control falls into the back branch, but IsMoving is false whenever
            // m_control is below 0.01 in magnitude, so that case does not reach Move.
            if (m_control > 0) // forward
            {
                if (m_arrow != null)
                {
                    // The arrow direction is given in its local space as plain forward or back;
                    // the world direction goes only to Move.
                    m_arrow.Direction = Vector3.forward;
                }
                Move(direction, m_control * Velocity);
            }
            else // back
            {
                if (m_arrow != null)
                {
                    m_arrow.Direction = Vector3.back;
                }
                // The direction is flipped and the rate kept positive, so Move always receives a
                // non-negative rate. For example, control -0.8 with velocity 2 gives a rate of 1.6
                // along the reversed forward.
                Move(-1 * direction, Mathf.Abs(m_control * Velocity));
            }
        }

        /// <summary>
        /// The function <c>ComputeDirection</c> returns the forward direction of
        /// the active controller.
        /// </summary>
        private Vector3 ComputeDirection()
        {
            // Movement follows the active controller's forward, not the head, so looking around
            // does not steer unless that transform turns.
            return m_activeController.forward;
        }

        /// <summary>
        /// The function <c>RightMoveForward</c> is called when the right joystick
        /// of the user is pushed. It allows to know the direction of the user.
        /// </summary>
        private void RightMoveForward(InputAction.CallbackContext p_callbackContext)
        {
            Vector2 value = p_callbackContext.ReadValue<Vector2>();
            // Values under the threshold are ignored. With the default 0.5, a y of 0.3 neither
            // starts nor changes a move, and it only stops one once Windows MR has been detected.
            if (Mathf.Abs(value.y) < m_threshold)
            {
                if (m_isUsingWinMR)
                {
                    RightStopMoving(p_callbackContext);
                }
                return;
            }
            // The hand passed here is not used by StartMoving; only value.y matters.
            StartMoving(UnityEngine.InputSystem.XR.XRController.rightHand, value.y);
        }

        /// <summary>
        /// The function <c>LeftMoveForward</c> is called when the left joystick of
        /// the user is pushed. It allows to know the direction of the user.
        /// </summary>
        private void LeftMoveForward(InputAction.CallbackContext p_callbackContext)
        {
            Vector2 value = p_callbackContext.ReadValue<Vector2>();
            if (Mathf.Abs(value.y) < m_threshold)
            {
                if (m_isUsingWinMR)
                {
                    LeftStopMoving(p_callbackContext);
                }
                return;
            }
            StartMoving(UnityEngine.InputSystem.XR.XRController.leftHand, value.y);
        }

        /// <summary>
        /// The function <c>StartMoving</c> allows to update the control to start
        /// the movement of the user.
        /// </summary>
        /// <param name="p_source">The hand performing the move action.</param>
        /// <param name="p_fwd">The forward-backward value of the move action.
        /// </param>
        private void StartMoving(UnityEngine.InputSystem.XR.XRController p_source,
            float p_fwd)
        {
            m_control = p_fwd;
            // The 0.01 dead zone is always below the caller's threshold, so it matters only if
            // m_threshold is set near zero.
            IsMoving = Mathf.Abs(p_fwd) >= 0.01f;
        }

        /// <summary>
        /// The function <c>LeftStopMoving</c> is called when the left joystick is
        /// released.
        ///</summary>
        private void LeftStopMoving(InputAction.CallbackContext p_callbackContext)
        {
            m_control = 0.0f;
            IsMoving = false;
        }

        /// <summary>
        /// The function <c>RightStopMoving</c> is called when the right joystick
        /// is released.
        ///</summary>
        private void RightStopMoving(InputAction.CallbackContext p_callbackContext)
        {
            m_control = 0.0f;
            IsMoving = false;
        }
    }
}
