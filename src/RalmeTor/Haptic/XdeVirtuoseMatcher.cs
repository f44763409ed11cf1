/*
 * Calls configured callbacks when a button on one chosen haptic device changes state. While
 * enabled, it listens to the static ButtonChanged event. Update keeps deviceIndex filled from the
 * device: it retries every frame while the index is -1 and resets it when the device or its
 * component disappears. ButtonChanged ignores other device types and indices.
 */
using System;
using UnityEngine;

namespace RalmeTor.Haptic
{
    [AddComponentMenu("XDE/UI/Xde Virtuose Matcher")]
    public class XdeVirtuoseMatcher : MonoBehaviour
    {
        public XdeVirtuose device;

        private void OnEnable()
        {
            XdeVirtuose.ButtonChanged += ButtonChanged;
        }

        private void OnDisable()
        {
            XdeVirtuose.ButtonChanged -= ButtonChanged;
        }

        [Serializable]
        public class XdeVirtuoseCallback : RalmeTor.Core.XdeDevice.XdeDeviceCallback
        {
        }

        [SerializeField]
        public XdeVirtuoseCallback[] callbacks = new XdeVirtuoseCallback[] { };

        private int deviceIndex = -1;

        /// <summary>
        /// async void: while the index stays -1, several reads can be pending at once, and the last
        /// one to complete sets deviceIndex.
        /// </summary>
        private async void ReadIndex()
        {
            deviceIndex = device != null ? await device.GetDeviceIndexAsync() : -1;
        }

        void Update()
        {
            if(deviceIndex == -1)
            {
                ReadIndex();
            }
            else
            {
                if (device == null || device.Component == null)
                    deviceIndex = -1;
            }
        }

        void ButtonChanged(RalmeTor.Core.XdeDevice.DeviceType type, int deviceId, int button, RalmeTor.Core.XdeDevice.ButtonState state)
        {
            if (device == null || type != RalmeTor.Core.XdeDevice.DeviceType.VIRTUOSE || deviceId != deviceIndex)
                return;

            foreach (var cb in callbacks)
            {
                // Every callback whose button code and state both match is called, in array order.
                if (cb.buttonCode == button && cb.eventCode == state)
                {
                    cb.caller.Call();
                }
            }
        }
    }
}
