/*
 * Runs inspector-configured callbacks when a button on one space mouse changes: it listens to the
 * static XdeDevice.ButtonChanged event only while enabled, ignores other device types and indices,
 * and calls every callback whose button and state both match.
 */
using UnityEngine;
using System;

namespace RalmeTor.Core
{
    [UnityEngine.AddComponentMenu("XDE/UI/Xde Space Mouse Matcher")]
    public class XdeSpaceMouseMatcher : MonoBehaviour
    {
        [Serializable]
        public class XdeSpaceMouseCallback : XdeDevice.XdeDeviceCallback
        {
        }

        public XdeSpaceMouse device;

        [SerializeField]
        public XdeSpaceMouseCallback[] callbacks = new XdeSpaceMouseCallback[0];

        private void OnEnable()
        {
            XdeDevice.ButtonChanged += ButtonChanged;
        }

        private void OnDisable()
        {
            XdeDevice.ButtonChanged -= ButtonChanged;
        }

        private void ButtonChanged(XdeDevice.DeviceType type, int deviceId, int button, XdeDevice.ButtonState state)
        {
            if (device == null)
                return;

            // Matches on DeviceIndex, which is -1 while the device is not connected.
            if (type != XdeDevice.DeviceType.SPACEMOUSE || deviceId != device.DeviceIndex)
                return;

            for (int i = 0; i < callbacks.Length; ++i)
            {
                XdeSpaceMouseCallback cb = callbacks[i];
                if (cb.buttonCode == button && cb.eventCode == state)
                    cb.caller.Call();
            }
        }
    }
}
