/*
 * Serves as the shared base for input devices. It declares the device, joystick and button-state
 * enums and the handler delegate types. Button and axes changes go out through static events, so
 * one subscription hears every device instance; OnButtonChanged and OnAxesChanged raise those
 * events for subclasses. Each subclass must provide DeviceId.
 */
#pragma warning disable 1591
using System;
using UnityEngine;
using UnityEngine.UI;
using RalmeTor.Core;
using RalmeTor.Core.UI;
using Zenject;

namespace RalmeTor.Core
{
    [AddComponentMenu("")]
    public abstract class XdeDevice : XdeBehaviour
    {
        public enum ButtonState
        {
            Down = 0,
            Pressed,
            Up,
            Released,
            /// <summary>
            /// The explicit 4 matches the implicit numbering: Down 0, Pressed 1, Up 2, Released 3.
            /// </summary>
            Error = 4
        }

        public delegate void DeviceReadyHandler(DeviceType type, UInt32 deviceId);
        public delegate void DeviceChangedHandler(DeviceType type, UInt32 deviceId);
        public delegate void ButtonHandler(DeviceType type, int deviceId, int button, ButtonState state);
        public delegate void AxesHandler(JoystickType type, int deviceId, float AxesX, float AxesY);

        /// <summary>
        /// These events are static, so subscribers receive notifications from all devices and must
        /// tell sources apart by the type and deviceId arguments.
        /// </summary>
        public static event ButtonHandler ButtonChanged;
        public static event AxesHandler AxesChanged;

        /// <summary>
        /// Marked serializable so Unity stores instances inside inspector-edited fields, pairing a
        /// MethodCaller with a button code and the state that should trigger it.
        /// </summary>
        [Serializable]
        public class XdeDeviceCallback
        {
            [SerializeField]
            public MethodCaller caller;
            public int buttonCode;
            public ButtonState eventCode;
        }


        public virtual event DeviceReadyHandler DeviceReady;
        public virtual event DeviceChangedHandler DeviceChanged;

        public enum DeviceType
        {
            ART = 0,
            KINECT,
            LEAPMOTION,
            MYO,
            NATURALPOINT,
            RAZERHYDRA,
            SENSO,
            SPACEMOUSE,
            VIRTUOSE,
            ZSPACE
        } // 10 codes

        /// <summary>
        /// Numbered independently of DeviceType, so for example SENSO is 1 here but 6 in
        /// DeviceType; values cannot be cast between the two enums.
        /// </summary>
        public enum JoystickType
        {
            ART = 0,
            SENSO,
            RAZERHYDRA,
        }

        public abstract Int64 DeviceId { get; }

        public virtual void OnAxesChanged(XdeDevice.JoystickType type, int deviceId, float axesX, float axesY)
        {
            // Raising an event with no subscribers would throw, hence the null check.
            if (AxesChanged != null)
                AxesChanged(type, deviceId, axesX, axesY);
        }

        public virtual void OnButtonChanged(XdeDevice.DeviceType type, int deviceId, int buttonIndex, XdeDevice.ButtonState state)
        {
            if (ButtonChanged != null)
                ButtonChanged(type, deviceId, buttonIndex, state);
        }

    }
}
#pragma warning restore 1591
