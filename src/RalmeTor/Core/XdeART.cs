/*
 * Exposes an injected ART device component to Unity as both its Unity component and its
 * position-device component, and registers with that component once Zenject injection completes.
 * The ids below select what the component tracks, and DeviceId is read from the component on every
 * access.
 */
#pragma warning disable 1591

using System;
using UnityEngine;
using Zenject;

using RalmeTor.Core;
using RalmeTor.Core.Component;
using xde.unity.math;

namespace RalmeTor.Core
{
    /// <summary>
    /// ART device wrapper
    /// </summary>
    [AddComponentMenu("XDE/Device/Xde ART")]
    public class XdeART : XdePositionDevice
    {
        public xde_types.art_device type;
        [HideInInspector]
        [Tooltip("Body id from Dtrack")]
        public int bodyId = 1;
        [HideInInspector]
        [Tooltip("Hand id from Dtrack")]
        public int handId = 1;
        [HideInInspector]
        [Tooltip("1 = palm, 2-6 = finger tips")]
        public int fingerId = 1;


        [Inject]
        private UCARTDevice m_art;

        public override IUnityComponent UnityComponent
        {
            get { return m_art; }
        }

        public override IPositionDeviceComponent DeviceComponent
        {
            get { return m_art; }
        }

        /// <summary>
        /// Reads m_art on every access, so it only works after injection has filled that field.
        /// </summary>
        public override Int64 DeviceId
        {
            get { return m_art.GetDeviceId(); }
        }


        /// <summary>
        /// Zenject fills injected fields before calling [Inject] methods, so m_art is already set
        /// when this runs.
        /// </summary>
        [Inject]
        void Register()
        {
            m_art.RegisterBehaviour(this);
        }
    }
}
#pragma warning restore 1591
