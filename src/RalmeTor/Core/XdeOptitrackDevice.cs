/*
 * Wraps an injected Optitrack component as both its Unity and position-device component,
 * registering with it on injection. The component's id is read through DeviceId.
 */
#pragma warning disable 1591

using System;
using UnityEngine;
using RalmeTor.Core;
using Zenject;
using RalmeTor.Core.Component;
using xde.unity.math;

namespace RalmeTor.Core
{
    /// <summary>
    /// Optitrack device wrapper
    /// </summary>
    [AddComponentMenu("XDE/Device/Xde Optitrack Device")]
    public class XdeOptitrackDevice : XdePositionDevice 
    {
        [Inject]
        private UCOptitrackDevice m_optitrack;

        /// <summary>
        /// Defaults to 1.
        /// </summary>
        public int bodyId = 1;

        public override IUnityComponent UnityComponent
        {
            get { return m_optitrack; }
        }

        public override IPositionDeviceComponent DeviceComponent
        {
            get { return m_optitrack; }
        }

        public override Int64 DeviceId
        {
            get { return m_optitrack.GetDeviceId(); }
        }

        /// <summary>
        /// Registration is unconditional, unlike the displacement devices that check whether they
        /// are enabled in the hierarchy.
        /// </summary>
        [Inject]
        void Register()
        {
            m_optitrack.RegisterBehaviour(this);
        }
    }
}
#pragma warning restore 1591
