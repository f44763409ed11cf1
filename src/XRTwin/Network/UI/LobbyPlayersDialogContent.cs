/*
 * A lobby roster places the host in its own area and everyone else under viewers, rebuilding every
 * item whenever the client registry changes. The local player can change display device and color
 * through one shared popup menu. Changes are not written here: a modified copy of the current
 * client data is passed to TryUpdateSelfClientData. The menu's selections are then refreshed from
 * the registry after each update. Start must create the menu before drawing players, because the
 * local player's item registers with the menu panel. The start, close-session and close buttons
 * are exposed through the Attach methods.
 */
using System;
using System.Linq;
using GARTATRO.RuntimeEditor;
using TMPro;
using Unity.Netcode;
using UnityEngine;
using UnityEngine.UI;
using XRTwin.Utilities;

namespace XRTwin.Network.UI
{
    public class LobbyPlayersDialogContent : DialogContent, IDialogConfirmable, IDialogCloseable, IDialogCancelable
    {
        /// <summary>
        /// Invoked without a null check by the device and color handlers, so it must be assigned
        /// before the menu is used.
        /// </summary>
        public Action<ClientData> TryUpdateSelfClientData;
        
        [Header("Prefabs references")]
        [SerializeField] private LobbyPlayerItem m_playerItemPrefab;
        [SerializeField] private LobbyPlayerMenu m_playerMenuPrefab;
        
        [Header("Objects references")]
        [SerializeField] private XRApplication m_application;
        [SerializeField] private TMP_Text m_subTitleText;
        [SerializeField] private Button m_startSessionButton;
        [SerializeField] private Button m_closeSessionButton;
        [SerializeField] private Button m_closeButton;
        
        [SerializeField] private Transform m_hostParent;
        [SerializeField] private Transform m_viewersParent;

        [SerializeField] private Sprite m_desktopSprite;
        [SerializeField] private Sprite m_vrSprite;
        [SerializeField] private Transform m_playerMenuParent;
        private LobbyPlayerMenu m_playerMenu;
        private ClosablePanel m_playerMenuPanel;

        /// <summary>
        /// Start session is the confirm action, close session the cancel action, and the close
        /// button the close action. Each call adds another listener, so attaching twice runs the
        /// action twice.
        /// </summary>
        public void AttachConfirmationAction(Action p_action)
        {
            m_startSessionButton.onClick.AddListener(p_action.Invoke);
        }
        public void AttachCloseAction(Action p_action)
        {
            m_closeButton.onClick.AddListener(p_action.Invoke);
        }
        public void AttachCancelAction(Action p_action)
        {
            m_closeSessionButton.onClick.AddListener(p_action.Invoke);
        }

        /// <summary>
        /// The order matters here. The menu panel must exist before DrawPlayers hooks the local
        /// item to it, and ApplyMenuCurrentValues needs the menu instance.
        /// </summary>
        protected override void Start()
        {
            base.Start();
            CreatePlayerMenu();
            InitLobbyDialog(m_application.CurrentNetworkMode == NetworkMode.HOST);
            DrawPlayers(m_application.NetworkDataModel.ReadOnlyClientRegistry);
            ApplyMenuCurrentValues();
        }

        private void OnEnable()
        {
            // Only later registry changes arrive through this event, which is why Start draws once
            // itself.
            m_application.NetworkDataModel.ReadOnlyClientRegistry.ClientRegistryUpdated += OnRegisteryUpdate;
        }

        private void OnDisable()
        {
            m_application.NetworkDataModel.ReadOnlyClientRegistry.ClientRegistryUpdated -= OnRegisteryUpdate;
        }

        private void OnRegisteryUpdate(IReadOnlyClientRegistry p_clientRegistery)
        {
            DrawPlayers(p_clientRegistery);
            ApplyMenuCurrentValues();
        }

        private void DrawPlayers(IReadOnlyClientRegistry p_clientRegistery)
        {
            // Every item is destroyed and rebuilt on each update rather than diffed.
            DestroyChildren(m_hostParent);
            DestroyChildren(m_viewersParent);
            foreach (var clientData in p_clientRegistery)
            {
                LobbyPlayerItem playerItem;
                
                // The host is identified by the registry key matching
                // NetworkManager.ServerClientId; every other client goes under viewers.
                if (clientData.Key != NetworkManager.ServerClientId)
                    playerItem = Instantiate(m_playerItemPrefab, m_viewersParent);
                else
                    playerItem = Instantiate(m_playerItemPrefab, m_hostParent);

                m_application.ApplyUiAppearance(playerItem.transform);
                bool isLocal = clientData.Key == m_application.NetworkDataModel.CurrentClientId;
                playerItem.IsOwner = isLocal;
                playerItem.Name = clientData.Value.name;
                playerItem.Color = m_application.NetworkDataModel.ColorProvider.GetColorInfo(clientData.Value.color).Value;
                // Any device value other than DESKTOP gets the VR sprite.
                playerItem.DeviceSprite = clientData.Value.displayDevice == (byte)PlayerDevice.DisplayDevice.DESKTOP ? m_desktopSprite : m_vrSprite;
                playerItem.OpenPlayerMenu += OpenPlayerMenu;
                
                // Only the local player's item is tied to the shared menu panel. Its toggle is
                // reset when the panel hides, and its toggle area is registered as a dead zone. On
                // destruction the handler undoes both registrations, so items removed by a redraw
                // do not stay hooked. The null check covers a panel already destroyed first.
                if (isLocal)
                {
                    playerItem.SetToggleWithoutNotify(m_playerMenuPanel);
                    m_playerMenuPanel.PanelHidden += playerItem.SetToggleWithoutNotify;
                    m_playerMenuPanel.AddDeadZone(playerItem.ToggleDeadZone);
                    playerItem.Destroyed += p_lobbyPlayerItem =>
                    {
                        if (m_playerMenuPanel != null)
                        {
                            m_playerMenuPanel.RemoveDeadZone(p_lobbyPlayerItem.ToggleDeadZone);
                            m_playerMenuPanel.PanelHidden -= p_lobbyPlayerItem.SetToggleWithoutNotify;
                        }
                    };
                }
            }
        }

        private void InitLobbyDialog(bool p_isHost)
        {
            string subText = p_isHost 
                ? "Some people have arrived..." 
                : "Some people have arrived...\nPlease wait until the host starts the session.";
            m_subTitleText.text = subText;

            // The start and close-session buttons appear only for the host. The content fitter is
            // refreshed because the dialog's size may change.
            m_startSessionButton.gameObject.SetActive(p_isHost);
            m_closeSessionButton.gameObject.SetActive(p_isHost);
            UiUtils.RefreshContentFitter(GetComponent<RectTransform>());
        }

        private void DestroyChildren(Transform p_parentTransform)
        {
            // Children are walked from last to first because detaching removes them from the
            // parent's list. Detaching before Destroy matters because Destroy is deferred to the
            // end of the frame, so old items would otherwise still sit beside the new ones until
            // then.
            for (int i = p_parentTransform.childCount - 1; i >= 0; i--)
            {
                Transform child = p_parentTransform.GetChild(i);
                
                child.parent = null;
                Destroy(child.gameObject);
            }
        }
        
        private void CreatePlayerMenu()
        {
            // Instantiate copies the active state, so deactivating the source first makes the menu
            // start hidden until OpenPlayerMenu shows it.
            m_playerMenuPrefab.gameObject.SetActive(false);
            m_playerMenu = Instantiate(m_playerMenuPrefab, m_playerMenuParent);
            m_playerMenuPanel = m_playerMenu.GetComponent<ClosablePanel>();

            m_playerMenu.OnDeviceChanged += OnDeviceChanged;
            m_playerMenu.Devices = GetDeviceDatas();

            m_playerMenu.OnColorChanged += OnColorChanged;
            m_playerMenu.Colors = GetColorDatas();
            
            m_application.ApplyUiAppearance(m_playerMenu.transform);
        }

        private void ApplyMenuCurrentValues()
        {
            // Reads back the current client's confirmed device and color, so the menu reflects the
            // registry rather than the last click.
            m_playerMenu.SelectedDevice = (PlayerDevice.DisplayDevice)m_application.NetworkDataModel.CurrentClient.displayDevice;
            m_playerMenu.SelectedColor = m_application.NetworkDataModel.ColorProvider.GetColorInfo(m_application.NetworkDataModel.CurrentClient.color);
        }

        private void OpenPlayerMenu(bool p_value, LobbyPlayerItem p_player)
        {
            // The menu is repositioned next to the clicked item before it is shown or hidden.
            m_playerMenu.GetComponent<RectTransform>().localPosition = GetPlayerMenuPosition(p_player);
            m_playerMenu.gameObject.SetActive(p_value);
        }

        private Vector2 GetPlayerMenuPosition(LobbyPlayerItem p_player)
        {
            Vector2 localPoint;
            // The null camera means screen-space overlay coordinates. The item's world position
            // becomes a screen point, then a local point in the menu parent. That point is shifted
            // right by the item's width plus 4. For example, x=100 with a width of 200 gives
            // x=304.
            Vector2 screenPoint = RectTransformUtility.WorldToScreenPoint(null, p_player.transform.position);
            RectTransformUtility.ScreenPointToLocalPointInRectangle(m_playerMenuParent.transform as RectTransform, screenPoint,
                null, out localPoint);
               
            localPoint = new Vector2(localPoint.x + p_player.gameObject.GetComponent<RectTransform>().sizeDelta.x + 4f,
                localPoint.y);
            return localPoint;
        }

        private Tuple<PlayerDevice.DisplayDevice, string>[] GetDeviceDatas()
        {
            var deviceDatas = new System.Collections.Generic.List<Tuple<PlayerDevice.DisplayDevice, string>>();
            foreach (var deviceType in Enum.GetValues(typeof(PlayerDevice.DisplayDevice)))
            {
                string deviceName = deviceType.ToString();
                // Names longer than two characters become capitalized words, so DESKTOP becomes
                // "Desktop", while VR keeps its two capitals.
                if (deviceName.Length > 2)
                {
                    deviceName = deviceName.ToLower();
                    deviceName = deviceName[0].ToString().ToUpper() + deviceName.Substring(1);
                }
                
                deviceDatas.Add(new Tuple<PlayerDevice.DisplayDevice, string>((PlayerDevice.DisplayDevice)deviceType, deviceName));
            }
            
            return deviceDatas.ToArray();
        }

        private void OnDeviceChanged(bool p_isOn, PlayerDevice.DisplayDevice p_value)
        {
            if (p_isOn)
            {
                ClientData clientData = m_application.NetworkDataModel.CurrentClient;
                clientData.displayDevice = (byte)p_value;
                // Only the switch-on event proposes a change. The menu's selection is corrected
                // later by ApplyMenuCurrentValues once a registry update arrives.
                TryUpdateSelfClientData(clientData);
            }
        }
        
        private ColorInfo[] GetColorDatas()
        {
            var colorDatas = new System.Collections.Generic.List<ColorInfo>();
            m_application.NetworkDataModel.ColorProvider.GetAllAvailable();
            // The menu offers every entry of Pallet, in palette order.
            foreach (var colorInfo in m_application.NetworkDataModel.ColorProvider.Pallet)
            {
                colorDatas.Add(colorInfo);
            }
            
            return colorDatas.ToArray();
        }
        
        private void OnColorChanged(bool p_isOn, ColorInfo p_value)
        {
            if (p_isOn)
            {
                ClientData clientData = m_application.NetworkDataModel.CurrentClient;
                // The color is stored as the palette entry's Ref, the same value GetColorInfo
                // resolves back when items are drawn.
                clientData.color = p_value.Ref;
                TryUpdateSelfClientData(clientData);
            }
        }
    }
}
