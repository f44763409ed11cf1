/*
 * Marks a Unity transform to be driven by one bone of a Leap hand. After injection it registers
 * with the LeapMotionManager if enabled in the hierarchy, and it unregisters on destroy. The
 * manager then writes poses into it each frame and updates quality.
 */
using System;
using UnityEngine;
using Zenject;

namespace RalmeTor.Hand.Device
{
    using Core;

    [AddComponentMenu("XDE/Leap Motion/Leap Motion Transform")]
    public class LeapMotionTransform : MonoBehaviour
    {
        public int deviceId = 0;
        public xde_types.leap_hands handSide = xde_types.leap_hands.leap_righthand;
        public xde_types.leap_bones boneId = xde_types.leap_bones.leap_thumb_metacarp;
        /// <summary>
        /// When true, the pose is applied in world space relative to baseFrame, or to the world
        /// origin when baseFrame is unset; otherwise it is written as a local pose.
        /// </summary>
        public Boolean absolute = false;
        public Transform baseFrame = null;
        [NonSerialized]
        public Boolean quality = false;

        [Inject]
        LeapMotionManager m_manager;
        [Inject]
        private void PostInject()
        {
            if (XdeBehaviour.EnabledInHierarchy(this))
            {
                m_manager.Register(this);
            }
        }

        private void OnDestroy()
        {
            // m_manager stays null when injection never ran, so the check avoids a null
            // dereference.
            if(m_manager != null)
                m_manager.Unregister(this);
        }

    }
}
