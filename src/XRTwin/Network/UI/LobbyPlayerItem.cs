using System;
using GARTATRO.RuntimeEditor;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace XRTwin.Network.UI
{
    /// <summary>
    /// One user of the lobby list: name, colour and display device. Only the local user's item can
    /// open the player menu, through its toggle.
    /// </summary>
    public class LobbyPlayerItem : UIBehaviour
    {
        [Header("References")]
        [SerializeField]
        private TextMeshProUGUI m_nameText = default;
        [SerializeField]
        private Image m_colorImage = default;
        [SerializeField]
        private Image m_deviceImage = default;
        [SerializeField]
        private GameObject m_ownerMarker = default;
        [SerializeField]
        private Toggle m_menuToggle = default;
        [SerializeField]
        private ClosableDeadZone m_toggleDeadZone = default;

        public event Action<bool, LobbyPlayerItem> OpenPlayerMenu;
        public event Action<LobbyPlayerItem> Destroyed;

        public ClosableDeadZone ToggleDeadZone => m_toggleDeadZone;

        public bool IsOwner
        {
            set
            {
                m_ownerMarker.SetActive(value);
                m_menuToggle.interactable = value;
            }
        }

        public string Name { set => m_nameText.text = value; }
        public Color Color { set => m_colorImage.color = value; }
        public Sprite DeviceSprite { set => m_deviceImage.sprite = value; }

        protected override void Awake()
        {
            base.Awake();
            m_menuToggle.onValueChanged.AddListener(p_isOn => OpenPlayerMenu?.Invoke(p_isOn, this));
        }

        /// <summary>
        /// The toggle shows whether the player menu panel is open.
        /// </summary>
        public void SetToggleWithoutNotify(ClosablePanel p_panel)
        {
            m_menuToggle.SetIsOnWithoutNotify(p_panel.gameObject.activeSelf);
        }

        protected override void OnDestroy()
        {
            Destroyed?.Invoke(this);
            base.OnDestroy();
        }
    }
}
