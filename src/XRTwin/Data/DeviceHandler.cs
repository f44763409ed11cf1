/*
 * Wraps one manipulator device object and routes its settings to the DeviceController and to a
 * per-type handler. The constructor picks a SpaceMouse or Virtuose handler from the complement's
 * type and leaves the other null, so each member that uses a handler only works for the matching
 * type. The stored index is what the controller uses to find this device's data and camera
 * settings. InitVirtuose applies a whole Virtuose configuration in a fixed order, and assigning
 * FileName marks the settings as loaded.
 */
using Unity.Netcode;
using UnityEngine;
using UnityEngine.SceneManagement;
using XRTwin;
using XRTwin.Data;
using RalmeTor.Core;
using RalmeTor.Studio;

namespace XRTwin.Data
{
    public class DeviceHandler
    {
        /// <summary>
        /// Set by the ManipulatorType setter but overwritten from the complement's type on every
        /// get.
        /// </summary>
        private string m_jointType;
        private string m_fileName;
        private int m_index;
        private DeviceController m_deviceController;
        private DeviceController.ManipulatorType m_manipulatorType;

        private readonly ITransformHandler m_transformHandler;
        private readonly VirtuoseHandler m_virtuoseHandler;
        private readonly SpaceMouseHandler m_spaceMouseHandler;
        private readonly ManipulatorComplement m_manipulatorComplement;
        private readonly GameObject m_device;

        public ManipulatorComplement ManipulatorComplement => m_manipulatorComplement;
        public VirtuoseHandler VirtuoseHandler => m_virtuoseHandler;
        public SpaceMouseHandler SpaceMouseHandler => m_spaceMouseHandler;
        public VirtuoseController.VirtuoseConfig m_virtuoseConfig { get; private set; }
        /// <summary>
        /// False until FileName is assigned, and nothing here sets it back.
        /// </summary>
        public bool IsSettingLoaded { get; private set; }
        public bool IsSettingApplied { get; set; }
        public bool IsTargetAccordingToScenario
        {
            get
            {
                // Looks up this device's data by the current index, and a missing entry reads as
                // false.
                UserBehaviour.Device l_deviceData = m_deviceController.GetDeviceDatas(m_index);
                if (l_deviceData == null)
                {
                    return false;
                }
                return l_deviceData.m_syncToScenarioTarget;
            }
            set
            {
                // The setter only acts when the device object carries an
                // XdeVelocityBasedManipulator. Without one, the assignment is dropped.
                XdeVelocityBasedManipulator l_manipulator = m_device.GetComponent<XdeVelocityBasedManipulator>();
                if (l_manipulator)
                {
                    m_deviceController.SyncManipulatorToScenarioTarget(m_device, m_index, l_manipulator, value);
                }
            }
        }



        public DeviceHandler(int p_index, DeviceController p_deviceController, ManipulatorComplement p_manipulatorComplement, GameObject p_device)
        {
            m_index = p_index;
            m_deviceController = p_deviceController;
            m_manipulatorComplement = p_manipulatorComplement;
            m_device = p_device;
            m_manipulatorType = p_manipulatorComplement.m_type;

            // At most one handler is created: SPACEMOUSE gets a SpaceMouseHandler and VIRTUOSE
            // gets a VirtuoseHandler. Every other type leaves both null.
            switch (m_manipulatorType)
            {
                case DeviceController.ManipulatorType.SPACEMOUSE: m_spaceMouseHandler = new SpaceMouseHandler(p_device); break;
                case DeviceController.ManipulatorType.VIRTUOSE: m_virtuoseHandler = new VirtuoseHandler(p_device); break;
                default:
                    break;
            }

            IsSettingLoaded = false;
            IsSettingApplied = false;
        }

        /// <summary>
        /// IsTargetAccordingToScenario and SetCurrentCamera pass this index to the controller, so
        /// it must follow any change in the controller's device indexing.
        /// </summary>
        public void UpdateIndex(int l_newIndex)
        {
            m_index = l_newIndex;
        }

        public void ClearHandler()
        {
            m_manipulatorComplement.ClearManipulator();
        }



        #region Interface getters and setters methods that are taken
        public DeviceController.ManipulatorType Type => m_manipulatorComplement.m_type;

        public string ManipulatorType
        {
            get
            {
                m_jointType = m_manipulatorComplement.m_type.ToString();
                return m_jointType;
            }
            set
            {
                m_jointType = value;
            }
        }

        public string CameraFrame
        {
            get
            {
                return GetCameraName();
            }
            set
            {
                // Reads the current camera type and index from the controller, keeps them, and
                // replaces only the frame with the one parsed from the value. The value must be a
                // CameraFrame member name such as EYE_FRAME, because Enum.Parse throws for other
                // text. The getter returns a readable label instead.
                m_deviceController.GetObservationFrameInfo(ManipulatorComplement, out ManipulatorComplement.CameraType l_cameraType, out int l_cameraIndex, out ManipulatorComplement.CameraFrame l_cameraFrameType);
                l_cameraFrameType = (ManipulatorComplement.CameraFrame)System.Enum.Parse(typeof(ManipulatorComplement.CameraFrame), value);
                SetCurrentCamera(l_cameraType, l_cameraIndex, l_cameraFrameType);
            }
        }

        public ManipulatorComplement.CameraFrame TypeCameraFrame => m_manipulatorComplement.m_cameraFrame;

        /// <summary>
        /// Maps the complement's frame to a display label. Any frame other than the three listed
        /// gives an empty string.
        /// </summary>
        private string GetCameraName()
        {
            string l_name = string.Empty;

            switch (m_manipulatorComplement.m_cameraFrame)
            {
                case ManipulatorComplement.CameraFrame.EYE_FRAME:
                    l_name = "User viewpoint";
                    break;
                case ManipulatorComplement.CameraFrame.BASE_FRAME:
                    l_name = "User Standpoint";
                    break;
                case ManipulatorComplement.CameraFrame.EYE_2D_FRAME:
                    l_name = "User viewpoint on a horizontal plan";
                    break;
                default:
                    break;
            }

            return l_name;
        }

        public string FileName
        {
            get
            {
                return m_fileName;
            }
            set
            {
                // Assigning any file name, even null, flags the settings as loaded.
                m_fileName = value;
                IsSettingLoaded = true;
            }
        }

        public Transform ManipulatedObject
        {
            get
            {

                // Returns the transform of the manipulator's target rigid body. It returns null
                // when there is no target or when the type is neither SPACEMOUSE nor VIRTUOSE.
                switch (m_manipulatorType)
                {
                    case DeviceController.ManipulatorType.SPACEMOUSE:
                        return m_spaceMouseHandler.XdeManipulator.TargetRigidBody != null ? m_spaceMouseHandler.XdeManipulator.TargetRigidBody.transform : null;
                    case DeviceController.ManipulatorType.VIRTUOSE:
                        return m_virtuoseHandler.XdeManipulator.TargetRigidBody != null ? m_virtuoseHandler.XdeManipulator.TargetRigidBody.transform : null;
                    default:
                        break;
                }
                return null;
            }
            set
            {
                if (value != null)
                {
                    // A part whose kinematics type is NONE clears the target instead of being
                    // attached. Otherwise the XdeRigidBody found on the object becomes the target,
                    // and that is null if the object has none.
                    XdeRigidBody l_xdeRigidBody = value.GetComponent<XdeRigidBody>();
                    switch (m_manipulatorType)
                    {
                        case DeviceController.ManipulatorType.SPACEMOUSE:
                            m_spaceMouseHandler.XdeManipulator.SetTargetRigidBody(KinematicsManager.GetPartType(value) == KinematicsManager.PartType.NONE ? null : l_xdeRigidBody);
                            break;
                        case DeviceController.ManipulatorType.VIRTUOSE:
                            m_virtuoseHandler.XdeManipulator.SetTargetRigidBody(KinematicsManager.GetPartType(value) == KinematicsManager.PartType.NONE ? null : l_xdeRigidBody);
                            break;
                        default:
                            break;
                    }
                }
                else
                {
                    // A null transform clears the target for either device type.
                    switch (m_manipulatorType)
                    {
                        case DeviceController.ManipulatorType.SPACEMOUSE:
                            m_spaceMouseHandler.XdeManipulator.SetTargetRigidBody(null);
                            break;
                        case DeviceController.ManipulatorType.VIRTUOSE:
                            m_virtuoseHandler.XdeManipulator.SetTargetRigidBody(null);
                            break;
                        default:
                            break;
                    }
                }
            }
        }

        /// <summary>
        /// Only usable for SPACEMOUSE devices. For any other type the SpaceMouse handler is null,
        /// so both speed properties throw NullReferenceException.
        /// </summary>
        public float LinearSpeed
        {
            get
            {
                return m_spaceMouseHandler.GetpacemouseLinearSpeedGain();
            }
            set
            {
                m_spaceMouseHandler.SetSpacemouseLinearSpeedGain(value);
            }
        }

        public float AngularSpeed
        {
            get
            {
                return m_spaceMouseHandler.GetAngularSpeed();
            }
            set
            {
                m_spaceMouseHandler.SetSpacemouseAngularSpeedGain(value);
            }
        }

        /// <summary>
        /// Hands the controller this device's index and complement along with the new camera type,
        /// camera index and frame.
        /// </summary>
        private void SetCurrentCamera(ManipulatorComplement.CameraType p_cameraType, int p_cameraIndex, ManipulatorComplement.CameraFrame p_cameraFrame)
        {
            m_deviceController.SetObservationFrameInfo(m_index, ManipulatorComplement, p_cameraType, p_cameraIndex, p_cameraFrame);
        }

        /// <summary>
        /// Does nothing unless the device is a Virtuose. Address, base frame and button mode are
        /// set first. A button listener is added and registered with the handler only when the
        /// Virtuose object lacks one, so the button setup that follows has a listener to configure.
        /// Speed control values are set before ConfigureSpeedControl applies them, and then the
        /// description and claw settings go to the complement.
        /// </summary>
        public void InitVirtuose(VirtuoseController.VirtuoseConfig p_virtuoseConfig)
        {
            if (m_manipulatorType == DeviceController.ManipulatorType.VIRTUOSE)
            {
                m_virtuoseConfig = p_virtuoseConfig;
                m_virtuoseHandler.SetVirtuoseAddress(p_virtuoseConfig.address);
                m_virtuoseHandler.SetVirtuoseBaseFrame(p_virtuoseConfig.baseFrame);
                m_virtuoseHandler.SetVirtuoseButtonMode(p_virtuoseConfig.buttonMode);

                if (!m_virtuoseHandler.XdeVirtuose.TryGetComponent(out XdeVirtuoseButtonListener l_buttonListener))
                {
                    l_buttonListener = m_virtuoseHandler.XdeVirtuose.gameObject.AddComponent<XdeVirtuoseButtonListener>();
                    m_virtuoseHandler.SetXdeVirtuoseButtonListener(l_buttonListener);
                }
                m_virtuoseHandler.InitXdeVirtuoseButtonListener(p_virtuoseConfig.attachButton, p_virtuoseConfig.detachButton, p_virtuoseConfig.lockButton);
                m_virtuoseHandler.SetVirtuoseSpeedControl(1, p_virtuoseConfig.controlTranslationActive, p_virtuoseConfig.controlRadius, p_virtuoseConfig.controlRotationActive, p_virtuoseConfig.controlAngle);
                m_virtuoseHandler.XdeVirtuose.ConfigureSpeedControl();
                SetManipulatorDescription(p_virtuoseConfig.description);
                SetVirtuoseClawConfiguration(p_virtuoseConfig.clawMin, p_virtuoseConfig.clawMax, p_virtuoseConfig.clawPlusButton, p_virtuoseConfig.clawMinusButton, p_virtuoseConfig.triggerSource, p_virtuoseConfig.triggerIndex);
            }
        }

        private void SetManipulatorDescription(string p_description)
        {
            m_manipulatorComplement.m_description = p_description;
        }

        /// <summary>
        /// The min and max claw values from the config arrive here as close and open angles. They
        /// go to the complement's buttons and, when the device object has an XdeRobotConfiguration,
        /// to that robot through RobotManager as well.
        /// </summary>
        private void SetVirtuoseClawConfiguration(float p_closeAngle, float p_openAngle, int p_positiveRotationButton, int p_negativeRotationButton, int p_triggerSource, int p_triggerIndex)
        {
            m_manipulatorComplement.SetButtons(p_closeAngle, p_openAngle, p_positiveRotationButton, p_negativeRotationButton, p_triggerSource, p_triggerIndex);

            if (m_device.TryGetComponent(out XdeRobotConfiguration l_xdeRobot))
            {
                RobotManager.ApplyConfiguration(l_xdeRobot.transform, p_closeAngle, p_openAngle, p_positiveRotationButton, p_negativeRotationButton, p_triggerSource, p_triggerIndex);
            }
        }

        public void SetObservationFrame(Transform p_frame)
        {
            // NONE and MANNEQUIN devices ignore the frame, and so do any unlisted types.
            switch (m_manipulatorType)
            {
                case DeviceController.ManipulatorType.NONE:
                    break;
                case DeviceController.ManipulatorType.MANNEQUIN:
                    break;
                case DeviceController.ManipulatorType.SPACEMOUSE:

                    SpaceMouseHandler.SetObservationFrame(p_frame);
                    break;
                case DeviceController.ManipulatorType.VIRTUOSE:
                    m_virtuoseHandler.SetObservationFrame(p_frame);
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// Destroys the device's GameObject through Unity, which takes effect at the end of the
        /// frame. This handler still holds its reference afterwards.
        /// </summary>
        public void RemoveDevice()
        {
            GameObject.Destroy(m_device.gameObject);
        }

        #endregion
    }
}
