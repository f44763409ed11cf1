/*
 * Scene component for an OpenVR skeleton device. It holds the user id and the tracker-ordering
 * flag, and hands itself to the injected component when enabled.
 */
using UnityEngine;
using RalmeTor.Core;
using Zenject;

namespace RalmeTor.Human
{
    [AddComponentMenu("XDE/OpenVR/OpenVR Skeleton Device")]
    public class XdeOpenVRSkeletonDevice : XdeSkeletonDevice
    {
        /**************** FIELDS ***************/
        [Inject]
        Component.UCOpenVRSkeletonDevice m_openvr;

        [Tooltip("Id of the user (related to the OpenVR server id)")]
        public int userId;
        [Tooltip("If not checked, trackers will be used in the order they were launched. If checked, trackers will be used in the order of their roles.")]
        public bool useTrackerRoles;

        /**************** INJECTION ***************/
        [Inject]
        void Register()
        {
            if (EnabledInHierarchy(this))
            {
                m_openvr.RegisterBehaviour(this);
            }
            // m_component is set even when the object is disabled and the component was not told
            // about it.
            m_component = m_openvr;
        }
    }
}
