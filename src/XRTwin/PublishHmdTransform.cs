using UnityEngine;

// This class is used by publish the hmd target transform to Head Mount Viewer
// Notes: Local transform which is under any parent is not able to presentable transform so,
// this class need to publish only global positions and orientation.

namespace XRTwin
{
    /// <summary>
    /// Copies world-space position and rotation from each publisher to its subscriber every frame,
    /// so the subscribers follow regardless of their parents.
    /// </summary>
    public class PublishHmdTransform : MonoBehaviour
    {
        private enum ControllerType {
            HTC_VIVE = 0,
            OCULUS_TOUCH = 1
        }
        [SerializeField]
        private Transform m_headPublisher;

        [SerializeField]
        private Transform m_headSubscriber;

        [SerializeField]
        private Transform m_rightControllerPublisher;

        [SerializeField]
        private Transform m_rightControllerSubscriber;

        [SerializeField]
        private Transform m_leftControllerPublisher;

        [SerializeField]
        private Transform m_leftControllerSubscriber;

        private ControllerType m_controllerType = ControllerType.HTC_VIVE;

        [SerializeField]
        public Transform HeadSubscriber => m_headSubscriber;

        // Start is called before the first frame update
        void Start()
        {
 
        }

        // Update is called once per frame
        public void Update()
        {
            // World position and rotation are used rather than local ones so differing parent
            // hierarchies do not offset the copy.
            m_headSubscriber.position = m_headPublisher.position;
            m_headSubscriber.rotation = m_headPublisher.rotation;

            m_rightControllerSubscriber.position = m_rightControllerPublisher.position;
            m_rightControllerSubscriber.rotation = m_rightControllerPublisher.rotation;

            m_leftControllerSubscriber.position = m_leftControllerPublisher.position;
            m_leftControllerSubscriber.rotation = m_leftControllerPublisher.rotation;
        }
    }
}
