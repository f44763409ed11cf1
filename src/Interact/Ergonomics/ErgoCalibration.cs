using System.Threading.Tasks;
using Interact.Simulation;
using UnityEngine;
using RalmeTor.Core;
using RalmeTor.Human;
using System.Collections.Generic;
using XdeNetwork;
using UnityEngine.InputSystem;
using UnityEngine.Serialization;



namespace Interact.Ergonomics
{
    /// <summary>
    /// The class that links all calibration related aspects like the transforms, the manikin manager,
    /// the xdefullbody.
    /// </summary>
    public class ErgoCalibration : MonoBehaviour
    {
        [SerializeField]
        private XdeHumanManager m_humanManager;
        [SerializeField]
        private ManikinManager m_manikinManager;
        
        [Header("Calibration")]
        [SerializeField]
        private InputActionReference m_calibrationEvent;

        [SerializeField]
        private GameObject m_avatar;
        [FormerlySerializedAs("m_eyeTransform")]
        [SerializeField]
        private Transform m_eye; //represents the eye of the player
        [SerializeField]
        private XdeFullBody m_body;
        [SerializeField]
        private Transform m_calibBaseFrame; //represents the baseframe of the calibrator.
        [SerializeField]
        private Transform m_leftController;
        [SerializeField]
        private Transform m_rightController;

        [Header("Models")]
        [SerializeField]
        private MeshRenderer[] m_models;

        [Header("InputActions")]
        [SerializeField]
        private List<InputActionReference> m_trackingStates;
        
        private IXdePermissionFilter m_permissionFilter;
        private XdeScene m_xdeScene;
        private bool m_isCalibrating;
        public delegate void OnCalibrationFinishedDelegate();
        public event OnCalibrationFinishedDelegate OnCalibrationFinished;
        public delegate void OnCalibrationResetDelegated();
        public event OnCalibrationResetDelegated OnCalibrationReset;
        CalibrationStateProps CalibrationStateProps => new CalibrationStateProps
        {
            m_ergoCalibration = this,
            m_manikinManager = m_manikinManager,
            m_humanManager = m_humanManager,
            m_eye = m_eye,
            m_body = m_body,
            m_avatar = m_avatar,
            m_onCalibrationFinished = () =>
            {
                OnCalibrationFinished?.Invoke();
            },
            m_onCalibrationReset = () =>
            {
                OnCalibrationReset?.Invoke();
            },
            m_models = m_models,
            m_handLeft = m_leftController,
            m_handRight = m_rightController,
            m_trackingStates = m_trackingStates
        };
        #region Unity messages

        /// <summary>
        /// Subscribes to the server connection so calibration starts once the collaborator
        /// connects, and chains EndCalibrate onto the finish event. The permission filter is read
        /// here first so that CalibrationInitialization can check it.
        /// </summary>
        void Awake()
        {
            m_xdeScene = FindFirstObjectByType<XdeScene>();
            m_xdeScene.OnServerConnection += CalibrationInitialization;
            OnCalibrationFinished += EndCalibrate;
            UpdatePermission();
        }
        

        /// <summary>
        /// Only a collaborator whose permission filter grants it starts calibrating automatically
        /// on connection. Others wait for UpdatePermission and the input action.
        /// </summary>
        private async Task CalibrationInitialization()
        {
            if (CheckPermission())
                await StartCalibration();
        }

        /// <summary>
        /// Method that checks if the collaborator has the permission to perform calibration.
        /// </summary>
        /// <returns> True if permission exists and is valid, false otherwise.</returns>
        public bool CheckPermission()
        {
            // With no filter component on this object the answer is false, so a missing filter
            // disables calibration instead of allowing it.
            bool hasPermission = false;

            if (m_permissionFilter != null)
            {
                hasPermission = m_permissionFilter.HasPermission();
            }

            return hasPermission;
        }

        /// <summary>
        /// Method that updates the given player's calibration permission.
        /// This function should be called after a permission ask.
        /// </summary>
        public void UpdatePermission()
        {
            // Reads the filter again from this GameObject. Call it after permissions change,
            // because CheckPermission only consults the cached reference.
            m_permissionFilter = GetComponent<IXdePermissionFilter>();
        }

        void Update()
        {
            if (!CheckPermission())
                return;

            // The base frame follows the eye only while the simulation is stepping and a
            // calibration is running.
            if (m_xdeScene.SimulationState != SIMULATION_STATE.ACTIVE)
                return;
            
            if (m_isCalibrating)
            {
                // transform the unity position of the avatars head to the x and z coordinates of the avatars eyes
                m_calibBaseFrame.transform.position = new Vector3(m_eye.position.x, 0, m_eye.position.z);

                // The forward vector is flattened onto the ground plane so head pitch and roll do
                // not tilt the base frame. Only the yaw is kept.
                m_calibBaseFrame.LookAt(m_calibBaseFrame.position + new Vector3(m_eye.forward.x, 0 ,m_eye.forward.z),
                    Vector3.up);

                // The extra -90 degrees about up turns the eye's forward direction into the axis
                // the calibrator frame expects as its own forward.
                m_calibBaseFrame.Rotate(Vector3.up, -90f, Space.Self);
            }
        }

        #endregion

        /// <summary>
        /// This function listens to the calibration input to start a calibration routine,
        /// binds all transformations from the VR hardware to a chosen avatar via the and calibrates the avatar to best
        /// represent the real human body proportions.
        /// </summary>
        public async Task StartCalibration()
        {
            // Removing before adding keeps at most one subscription, so repeated StartCalibration
            // calls never fire the handler twice per press.
            ListenToCalibrationEvent(true, OnStartCalibration);
            
            // 1. wait for event
            m_isCalibrating = true;
            // m_isCalibrating must be reset if Calibrate throws, or Update keeps moving the base
            // frame. Only MissingTrackerException is caught, and it is rethrown to the caller.
            try
            {
                await Calibrate();
            }
            catch (MissingTrackerException)
            {
                m_isCalibrating = false;
                throw;
            }
            m_isCalibrating = false;
        }

        /// <summary>
        /// async void, because the input system needs a void callback. Exceptions here are not
        /// returned to any caller.
        /// </summary>
        public virtual async void OnStartCalibration(InputAction.CallbackContext callbackContext)
        {
            await StartCalibration();
        }

        private async Task Calibrate()
        {
            // The first call builds the state machine from the current props. Later calls move the
            // existing process on to its next step.
            if (!CalibrationManager.CalibrationStarted)
            {
                await CalibrationManager.StartCalibrationProcess(this.CalibrationStateProps);
            }
            else
            {
                await CalibrationManager.Calibrate();
            }
        }

        private void EndCalibrate()
        {
            // Stops listening to the calibration input once calibration has finished, then turns
            // the culling servers on.
            ListenToCalibrationEvent(false, OnStartCalibration);
            // Activate all the Culling servers.
            InteractPhysicsManager.Instance.StartServers.ActivateCullers();
        }

        public void ListenToCalibrationEvent(bool p_listen, System.Action<InputAction.CallbackContext> p_calibrateEvent)
        {
            if (p_listen)
            {
                m_calibrationEvent.action.performed -= p_calibrateEvent;
                m_calibrationEvent.action.performed += p_calibrateEvent;
            }
            else
            {
                m_calibrationEvent.action.performed -= p_calibrateEvent;
            }
        }
    }
}
