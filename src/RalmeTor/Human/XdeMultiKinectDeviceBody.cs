/*
 * Scene component for one body within a multi-Kinect setup. It holds the body id and the
 * multi-Kinect device the body belongs to, and its component reads both in Configure.
 */
using UnityEngine;
using RalmeTor.Core;
using Zenject;

namespace RalmeTor.Human
{
    [AddComponentMenu("XDE/Human/MultiKinect Device Body")]
    public class XdeMultiKinectDeviceBody : XdeSkeletonDevice
    {
        /**************** FIELDS ***************/
        [Inject]
        Component.UCMultiKinectDeviceBody m_kinect;

        public Component.UCMultiKinectDeviceBody KinectComponent
        {
            get
            {
                return m_kinect;
            }
        }

        public int bodyId;
        /// <summary>
        /// Must be set before configuration, because Configure dereferences it to reach the
        /// device's client component.
        /// </summary>
        public XdeMultiKinectSkeletonDevice multiKinect;

        /**************** INJECTION ***************/
        [Inject]
        void Register()
        {
            if (EnabledInHierarchy(this))
            {
                m_kinect.RegisterBehaviour(this);
            }
            m_component = m_kinect;
        }
    }
}
