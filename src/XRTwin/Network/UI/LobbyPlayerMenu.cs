/*
 * Builds the lobby player menu's toggles from data. Setting Devices or Colors destroys the old
 * toggles and instantiates one per entry, keyed by device or colour ref. The Selected setters tick
 * the matching toggle without raising events, while a user click raises OnDeviceChanged or
 * OnColorChanged with that entry's value.
 */
using System;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace XRTwin.Network.UI
{
    /// <summary>
    /// The local user's menu in the lobby: one toggle per display device and one per palette
    /// colour, each raising its change with the value it stands for.
    /// </summary>
    public class LobbyPlayerMenu : MonoBehaviour
    {
        [SerializeField] private Toggle m_deviceTogglePrefab;
        [SerializeField] private Transform m_deviceParent;
        [SerializeField] private Toggle m_colorTogglePrefab;
        [SerializeField] private Transform m_colorParent;

        /// <summary>
        /// SelectedDevice looks up toggles here to tick the one matching device.
        /// </summary>
        private readonly Dictionary<PlayerDevice.DisplayDevice, Toggle> m_deviceToggles = new Dictionary<PlayerDevice.DisplayDevice, Toggle>();
        /// <summary>
        /// Keyed by ColorInfo.Ref, the same key SelectedColor compares against.
        /// </summary>
        private readonly Dictionary<string, Toggle> m_colorToggles = new Dictionary<string, Toggle>();

        public event Action<bool, PlayerDevice.DisplayDevice> OnDeviceChanged;
        public event Action<bool, ColorInfo> OnColorChanged;

        public Tuple<PlayerDevice.DisplayDevice, string>[] Devices
        {
            set
            {
                Clear(m_deviceToggles.Values);
                m_deviceToggles.Clear();
                foreach (var device in value)
                {
                    Toggle toggle = Instantiate(m_deviceTogglePrefab, m_deviceParent);
                    TMP_Text label = toggle.GetComponentInChildren<TMP_Text>();
                    if (label != null) label.text = device.Item2;
                    // The lambda captures this iteration's device, so each toggle reports its own
                    // entry, both when it turns on and when it turns off.
                    toggle.onValueChanged.AddListener(p_isOn => OnDeviceChanged?.Invoke(p_isOn, device.Item1));
                    m_deviceToggles[device.Item1] = toggle;
                }
            }
        }

        public ColorInfo[] Colors
        {
            set
            {
                Clear(m_colorToggles.Values);
                m_colorToggles.Clear();
                foreach (ColorInfo color in value)
                {
                    Toggle toggle = Instantiate(m_colorTogglePrefab, m_colorParent);
                    // The colour is shown only when the prefab's toggle has a target graphic.
                    if (toggle.targetGraphic != null) toggle.targetGraphic.color = color.Value;
                    toggle.onValueChanged.AddListener(p_isOn => OnColorChanged?.Invoke(p_isOn, color));
                    m_colorToggles[color.Ref] = toggle;
                }
            }
        }

        public PlayerDevice.DisplayDevice SelectedDevice
        {
            set
            {
                // SetIsOnWithoutNotify keeps this update from firing OnDeviceChanged again; a
                // device with no toggle leaves every toggle off.
                foreach (var toggle in m_deviceToggles) toggle.Value.SetIsOnWithoutNotify(toggle.Key == value);
            }
        }

        public ColorInfo SelectedColor
        {
            set
            {
                foreach (var toggle in m_colorToggles) toggle.Value.SetIsOnWithoutNotify(toggle.Key == value.Ref);
            }
        }

        /// <summary>
        /// Destroy is deferred to the end of the frame, so the old toggles remain under their
        /// parent for the frame in which the list is rebuilt.
        /// </summary>
        private static void Clear(IEnumerable<Toggle> p_toggles)
        {
            foreach (Toggle toggle in p_toggles) Destroy(toggle.gameObject);
        }
    }
}
