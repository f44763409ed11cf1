using RalmeTor.Core;

/// <summary>
/// What a player's manipulation device holds beside the device itself: the frame its motions are
/// read in (a camera of the player, its root or its camera projected on the floor, or an
/// additional camera) and the buttons and angles of a gripper claw.
/// </summary>
public class ManipulatorComplement
{
    public enum CameraType { MAIN_CAMERA, PLAYER_CAMERA, ADDITIONAL_CAMERA }
    public enum CameraFrame { EYE_FRAME, BASE_FRAME, EYE_2D_FRAME }

    public readonly DeviceController.ManipulatorType m_type;
    public readonly XdeScene m_scene;
    public readonly DeviceController m_deviceController;
    public CameraType m_cameraType = CameraType.PLAYER_CAMERA;
    public CameraFrame m_cameraFrame;
    public int m_cameraIndex;

    public float m_closeAngle = 1.0f;
    public float m_openAngle;
    public int m_positiveRotationButton = -1;
    public int m_negativeRotationButton = -1;
    public int m_triggerSource;
    public int m_triggerIndex;

    public ManipulatorComplement(DeviceController.ManipulatorType p_type, XdeScene p_scene, DeviceController p_deviceController, CameraFrame p_cameraFrame, int p_cameraIndex)
    {
        m_type = p_type;
        m_scene = p_scene;
        m_deviceController = p_deviceController;
        m_cameraFrame = p_cameraFrame;
        m_cameraIndex = p_cameraIndex;
    }

    public void SetButtons(float p_closeAngle, float p_openAngle, int p_positiveRotationButton, int p_negativeRotationButton, int p_triggerSource, int p_triggerIndex)
    {
        m_closeAngle = p_closeAngle;
        m_openAngle = p_openAngle;
        m_positiveRotationButton = p_positiveRotationButton;
        m_negativeRotationButton = p_negativeRotationButton;
        m_triggerSource = p_triggerSource;
        m_triggerIndex = p_triggerIndex;
    }
}
