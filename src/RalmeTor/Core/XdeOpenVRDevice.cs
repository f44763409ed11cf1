/*
 * Selects an OpenVR tracked device by user id and device type; trackerId or trackerRole refine the
 * choice for trackers. Its injected UCOpenVRDevice serves as both its Unity component and its
 * position-device component. It registers with that component on injection regardless of hierarchy
 * state, and DeviceId is read from the component.
 */
#pragma warning disable 1591

using System;
using UnityEngine;

using xde.unity.math;
using RalmeTor.Core;
using Zenject;
using RalmeTor.Core.Component;

namespace RalmeTor.Core
{
    /// <summary>
    /// OpenVR device wrapper
    /// </summary>
    [AddComponentMenu("XDE/Device/Xde OpenVR Device")]
    public class XdeOpenVRDevice : XdePositionDevice 
    {
        [Tooltip("Id of the user (related to the OpenVR server id)")]
        public int userId;

        [Tooltip("Device type (hmd, controller, tracker)")]
        public xde_types.openvr_device type;
        [Tooltip("Tracker id (id-th launched tracker). Used when type is set to 'tracker_id'. Starts at 0.")]
        [HideInInspector]
        public int trackerId;

        [Tooltip("Tracker role defined in SteamVR. Used when type is set to 'tracker_role'.")]
        [HideInInspector]
        public xde_types.openvr_role trackerRole;

        [Inject]
        private UCOpenVRDevice m_openvr;

        public override IUnityComponent UnityComponent
        {
            get { return m_openvr; }
        }

        public override IPositionDeviceComponent DeviceComponent
        {
            get { return m_openvr; }
        }

        /// <summary>
        /// Reads m_openvr each time, so it needs injection to have happened first.
        /// </summary>
        public override Int64 DeviceId
        {
            get { return m_openvr.GetDeviceId(); }
        }

        /// <summary>
        /// Zenject runs this after injecting m_openvr, so the component is available for
        /// registration.
        /// </summary>
        [Inject]
        void Register()
        {
            m_openvr.RegisterBehaviour(this);
        }
    }
}
#pragma warning restore 1591
