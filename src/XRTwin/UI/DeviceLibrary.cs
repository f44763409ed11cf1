using System.Collections.Generic;
using GARTATRO.XRSuite.UI;
using UnityEngine;

namespace XRTwin.UI
{
    /// <summary>
    /// The device types the add-device dialog offers, in the order of its items.
    /// </summary>
    [CreateAssetMenu(fileName = "DeviceLibrary", menuName = "XRTwin/Library/Device", order = 1)]
    public class DeviceLibrary : Library
    {
        [System.Serializable]
        public struct ControllerItem
        {
            public DeviceController.ManipulatorType m_controllers;
        }

        [SerializeField] List<ControllerItem> m_controllerTypes = new List<ControllerItem>();

        public IEnumerable<ControllerItem> ControllerType => m_controllerTypes;
    }
}
