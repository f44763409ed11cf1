/*
 * Acts as the base for skeleton devices, deriving from XdeBehaviour rather than XdeDevice. It
 * therefore has its own DeviceId and does not take part in the static button or axes events.
 * UnityComponent, DeviceComponent and DeviceId all read m_component.
 */
#pragma warning disable 1591

using System;
using UnityEngine;
using RalmeTor.Core;
using Zenject;
using xde.unity.math;
using RalmeTor.Core.Component;

namespace RalmeTor.Core
{
    /// <summary>
    /// Base class for all XDE skeleton devices
    /// </summary>
    public abstract class XdeSkeletonDevice : XdeBehaviour
    {
        public enum SkeletonDeviceType { 
            ART,
            OPTITRACK,
            KINECT,
            LEAP,
            CUSTOM,
            OPENVR,
            STEAMVR,
            IGS,
            ZOOMIERS,
            PRIME,
            CONTROLLER
        }

        /// <summary>
        /// Null until a subclass assigns it; the displacement and fusion skeleton subclasses do so
        /// in their [Inject] Register, even when they skip registration.
        /// </summary>
        protected UCSkeletonDeviceComponent m_component;

        public override IUnityComponent UnityComponent
        {
            get { return m_component; }
        }

        public UCSkeletonDeviceComponent DeviceComponent
        {
            get { return m_component; }
        }

        /// <summary>
        /// Throws if read before a subclass has set m_component.
        /// </summary>
        public Int64 DeviceId
        {
            get { return m_component.GetDeviceId(); }
        }
    }
}
#pragma warning restore 1591
