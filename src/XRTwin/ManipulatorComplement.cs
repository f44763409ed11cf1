/*
 * Holds the per-manipulator settings that sit beside a DeviceController: the camera choice, the
 * claw close and open angles, and the button and trigger indices, which move in and out as one
 * block through SetButtons and GetButtons. The constructors that take a scene subscribe to its
 * simulation-state event. Each time the simulation turns ACTIVE, the controller's observation
 * frame is set to the camera picked by m_cameraType and m_cameraFrame. ClearManipulator removes
 * that subscription and releases the scene.
 */
using UnityEngine;
using RalmeTor.Core;

namespace XRTwin 
{

public class ManipulatorComplement 
{
    public enum CameraType
    {
        PLAYER_CAMERA,
        ADDITIONAL_CAMERA
    }
    public enum CameraFrame
    {
        BASE_FRAME,
        EYE_FRAME,
        EYE_2D_FRAME
    }

    /// <summary>
    /// Defaults to EYE_FRAME, and only the five-argument constructor overrides it.
    /// </summary>
    public CameraFrame m_cameraFrame = CameraFrame.EYE_FRAME;

    private DeviceController m_deviceController;
    private XdeScene m_scene;

    public RalmeTor.Studio.XdeRobotConfiguration m_robotConfiguration;
    public DeviceController.ManipulatorType m_type;
    public CameraType m_cameraType;
    public int m_cameraIndex;

    public string m_description;
    private float m_closeAngle;
    private float m_openAngle;
    public int m_positiveRotationButton;
    public int m_negativeRotationButton;
    public int m_triggerSource;
    public int m_triggerIndex;

    #region Public Methods
    /// <summary>
    /// This form is attached to no scene or controller, so it never receives state events. The
    /// button indices start at -1 and the trigger values at 0.
    /// </summary>
    public ManipulatorComplement() 
    {
        m_closeAngle = 1.0f;
        m_openAngle = 0.0f;
        m_positiveRotationButton = -1;
        m_negativeRotationButton = -1;
        m_triggerSource = 0;
        m_triggerIndex = 0;
    }
    public ManipulatorComplement(DeviceController.ManipulatorType p_type, XdeScene p_scene, DeviceController p_controller)
    {
        m_type = p_type;
        m_scene = p_scene;
        // From here on the scene holds a handler on this object until ClearManipulator
        // unsubscribes it.
        m_scene.SimulationStateChangedEvent += OnSimulationStateChangedEvent;
        // Assigned through the write-only property, which only stores the reference.
        DeviceController = p_controller;

        m_closeAngle = 1.0f;
        m_openAngle = 0.0f;
        m_positiveRotationButton = -1;
        m_negativeRotationButton = -1;
        m_triggerSource = 0;
        m_triggerIndex = 0;
    }
    /// <summary>
    /// Chains to the three-argument constructor first, so the scene subscription already exists
    /// when the camera frame and index are set.
    /// </summary>
    public ManipulatorComplement(DeviceController.ManipulatorType p_type, XdeScene p_scene, DeviceController p_controller, 
        CameraFrame p_cameraFrame, int p_cameraIndex) : this(p_type, p_scene, p_controller)
    {
        m_cameraFrame = p_cameraFrame;
        m_cameraIndex = p_cameraIndex;
        m_closeAngle = 1.0f;
        m_openAngle = 0.0f;
        m_positiveRotationButton = -1;
        m_negativeRotationButton = -1;
        m_triggerSource = 0;
        m_triggerIndex = 0;
    }

    public void SetButtons(float p_closeAngle, float p_openAngle, int p_positiveRotationButton, int p_negativeRotationButton, int p_triggerSource, int p_triggerIndex)
    {
        m_closeAngle =p_closeAngle;
        m_openAngle = p_openAngle;
        m_positiveRotationButton = p_positiveRotationButton;
        m_negativeRotationButton = p_negativeRotationButton;
        m_triggerSource = p_triggerSource;
        m_triggerIndex = p_triggerIndex;
    }
    
    public void GetButtons(out float p_closeAngle, out float p_openAngle, out int p_positiveRotationButton, out int p_negativeRotationButton, out int p_triggerSource, out int p_triggerIndex)
    {
        p_closeAngle = m_closeAngle;
        p_openAngle = m_openAngle;
        p_positiveRotationButton = m_positiveRotationButton;
        p_negativeRotationButton = m_negativeRotationButton;
        p_triggerSource = m_triggerSource;
        p_triggerIndex = m_triggerIndex;
    }

    /// <summary>
    /// Reads the camera fields at the moment of activation, so changes made while the simulation is
    /// not active take effect on the next activation. Every state other than ACTIVE is ignored.
    /// </summary>
    private void OnSimulationStateChangedEvent(SIMULATION_STATE p_state) {
        if (p_state == SIMULATION_STATE.ACTIVE)
        {
            m_deviceController.SetObservationFrame(m_deviceController.GetCamera(m_cameraType, m_cameraFrame));
        }
    }
    public void ClearManipulator() {
        m_scene.SimulationStateChangedEvent -= OnSimulationStateChangedEvent;
        m_scene = null;
    }

    #endregion

    /// <summary>
    /// Write-only. Swapping the controller after construction means the next ACTIVE transition uses
    /// the new one.
    /// </summary>
    public DeviceController DeviceController
    {
        set {
            m_deviceController = value;            
        }
    }
}
}
