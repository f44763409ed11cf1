using UnityEngine;

namespace RalmeTor.Studio
{
    /// <summary>
    /// Sits beside a Studio manipulator: its type, the robot whose gripper it drives and the claw
    /// settings, the camera whose frame its motions are read in, and a description.
    /// </summary>
    public class XdeManipulatorComplement : MonoBehaviour
    {
        public enum CAMERA_TYPE { MAIN_CAMERA, PLAYER_CAMERA, ADDITIONAL_CAMERA }
        public enum CAMERA_FRAME { EYE_FRAME, ZERO_FRAME, EYE_2D_FRAME }

        public ManipulatorManager.MANIPULATOR_TYPE type = ManipulatorManager.MANIPULATOR_TYPE.NONE;
        public string description = "";
        public CAMERA_TYPE cameraType = CAMERA_TYPE.MAIN_CAMERA;
        public int cameraIndex = 0;
        public CAMERA_FRAME cameraFrame = CAMERA_FRAME.EYE_FRAME;

        public Transform robotConfiguration;
        public float closeAngle = 0.0f;
        public float openAngle = 1.0f;
        public int positiveRotationButton = -1;
        public int negativeRotationButton = -1;
        public int triggerSource = 0;
        public int triggerIndex = 0;
    }
}
