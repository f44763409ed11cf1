/*
 * Drives a dialog where the user picks a player profile and enters server connection details.
 * Assigning PlayerInfos builds one User per info and spawns a toggle item for each. Selecting an
 * item records its user, and OnValidatePlayer packs the form into UserConnectionSettings and
 * raises onPlayerSelected. CnxModeChanged fills in defaults for the chosen mode, and PingServer
 * checks reachability with an ICMP ping, falling back to an HTTP GET when the socket layer fails.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using Interact.Server;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.UI;

namespace Interact.UserManagement
{
    /// <summary>
    /// Holds the raw form values; Port stays the unparsed text of the port field.
    /// </summary>
    public class UserConnectionSettings
    {
        /// <summary> Can be an ip address => "127.0.0.1" or domain name => "server-one.example" </summary>
        public string Host { get; set; }
        public string Path { get; set; }
        public string Realm { get; set; }
        public string Port { get; set; }
        public bool UseSecure { get; set; }
        public NetworkMode NetworkMode { get; set; }
    }
    
    public class UserSelector : MonoBehaviour
    {
        public delegate void OnPlayerSelectedDelegate(User p_user, UserConnectionSettings p_settings);

        [SerializeField] private RectTransform m_dialog;
        [SerializeField] private GameObject m_itemPrefab;
        [SerializeField] private ToggleGroup m_toggleGroup;
        [SerializeField] private Button m_validateButton;
        [SerializeField] private Dropdown m_cnxMode;

        [SerializeField] private InputField m_serverAddress;
        [SerializeField] private InputField m_serverPort;
        [SerializeField] private InputField m_serverRealm;
        [SerializeField] private InputField m_serverLocation;
        [SerializeField] private Toggle m_serverWss;
        
        public StartServers ServerManager { get; set; }
        
        [SerializeField] private Button m_pingBtn;
        private Text m_pingBtnTxt;
        private Image m_pingBtnColor;

        private PlayerInfo[] m_playerInfos;
        private User[] m_userList;
        private User m_currentUser;

        public event OnPlayerSelectedDelegate onPlayerSelected;

        /// <summary>
        /// Each info becomes a default User, overwritten with the info's label text, id, display
        /// device and tracking settings; items are then spawned for the whole list.
        /// </summary>
        public PlayerInfo[] PlayerInfos
        {
            set
            {
                m_playerInfos = value;
                m_userList = m_playerInfos.Select(p_info =>
                {
                    User user = User.CreateDefault();
                    user.name = p_info.PlayerLabel.Text;
                    user.Identifier = p_info.PlayerId;
                    user.Display = p_info.DisplayDevice;
                    user.PhysicalHand = p_info.HandTracking;
                    user.Body = p_info.BodyTracking;
                    return user;
                }).ToArray();
                RefreshList();
            }
        }

        /// <summary>
        /// Caches the ping button's label and image; GetComponentInChildren searches the button
        /// object itself before its children. CnxModeChanged then fills the fields for the
        /// dropdown's initial mode.
        /// </summary>
        void Start()
        {
            m_currentUser = null;
            
            m_pingBtnTxt = m_pingBtn.GetComponentInChildren<Text>();
            m_pingBtnColor = m_pingBtn.GetComponentInChildren<Image>();
            
            CnxModeChanged();
        }

        private void RefreshList()
        {
            // Items are created in name order under the toggle group, and each one reports its
            // selection to ItemSelected.
            foreach (User value in m_userList.OrderBy(p_user => p_user.name))
            {
                UserItem item = Instantiate(m_itemPrefab, m_toggleGroup.transform).GetComponent<UserItem>();
                item.User = value;
                item.SetGroup(m_toggleGroup);
                item.OnUserSelected += ItemSelected;
            }
        }

        /// <summary>
        /// Validation is enabled only while some toggle in the group is on; OnGUI can run several
        /// times per frame, so this is re-evaluated continually.
        /// </summary>
        void OnGUI()
        {
            m_validateButton.interactable = m_toggleGroup.ActiveToggles().Count() != 0;
        }

        public void OnValidatePlayer()
        {
            NetworkMode networkMode;
            // Dropdown index 0 is host and 1 is client; any other index throws.
            switch (m_cnxMode.value)
            {
                case 0: networkMode = NetworkMode.HOST;
                    break;
                case 1: networkMode = NetworkMode.CLIENT;
                    break;
                default: throw new ArgumentOutOfRangeException();
            }

            var settings = new UserConnectionSettings
            {
                Realm = m_serverRealm.text,
                Host = m_serverAddress.text,
                Port = m_serverPort.text,
                NetworkMode = networkMode,
                Path = m_serverLocation.text,
                UseSecure = m_serverWss.isOn
            };
            
            // m_currentUser stays null until an item reports a selection.
            onPlayerSelected?.Invoke(m_currentUser, settings);
        }

        private void ItemSelected(object p_item, User p_user)
        {
            m_currentUser = p_user;
        }

        /// <summary>
        /// Expand and collapse change only the dialog height and keep its width.
        /// </summary>
        public void ExpandPopUp()
        {
            m_dialog.sizeDelta = new Vector2(m_dialog.sizeDelta.x, 650f);
        }

        public void CollapsePopUp()
        {
            m_dialog.sizeDelta = new Vector2(m_dialog.sizeDelta.x, 520f);
        }

        /// <summary>
        /// Lists this machine's IPv4 addresses through a synchronous DNS lookup of its own host
        /// name. Host mode shows the first address and the port field and hides the secure toggle,
        /// so it needs at least one IPv4 address. Client mode fills in a fixed demo host and realm,
        /// hides the port and shows the secure toggle. Switching to host mode leaves the realm as
        /// it is.
        /// </summary>
        public void CnxModeChanged()
        {
            var localIp = new List<string>();
            foreach (IPAddress ip in Dns.GetHostEntry(Dns.GetHostName()).AddressList)
            {
                if (ip.AddressFamily == AddressFamily.InterNetwork)
                {
                    localIp.Add(ip.ToString());
                }
            }

            if (m_cnxMode.value == 0)
            {
                m_serverAddress.text = localIp[0];
                m_serverPort.gameObject.SetActive(true);
                m_serverWss.gameObject.SetActive(false);
            }

            if (m_cnxMode.value == 1)
            {
                m_serverAddress.text = "demo.interactserver.example";
                m_serverRealm.text = "demo1";
                m_serverPort.gameObject.SetActive(false);
                m_serverWss.gameObject.SetActive(true);
            }
        }

        public void PingServer()
        {
            // The label changes at once; the coroutine runs the ping after a short wait.
            m_pingBtnTxt.text = "Pinging server";
            StartCoroutine(PingBtnUpdate());
        }
        
        private IEnumerator GetRequest(string p_uri)
        {
            using (UnityWebRequest l_webRequest = UnityWebRequest.Get(p_uri))
            {
                // Request and wait for the desired page.
                yield return l_webRequest.SendWebRequest();

                string[] l_pages = p_uri.Split('/');
                int l_page = l_pages.Length - 1;

                if (l_webRequest.result == UnityWebRequest.Result.ConnectionError
                    || l_webRequest.result == UnityWebRequest.Result.ProtocolError)
                {
                    m_pingBtnTxt.text = "Invalid address";
                    m_pingBtnColor.color = Color.red;
                    Debug.LogError(l_pages[l_page] + ": Error: " + l_webRequest.error);
                }
                else
                {
                    m_pingBtnTxt.text = "Successful";
                    m_pingBtnColor.color = Color.green;
                    Debug.Log(l_pages[l_page] + ":\nReceived: " + l_webRequest.downloadHandler.text);
                }
            }
        }
        
        

        /// <summary>
        /// Waits about a millisecond so the "Pinging server" label can be drawn, then pings
        /// synchronously, which blocks the main thread until a reply arrives or the timeout passes.
        /// After two seconds the button returns to its neutral label and color.
        /// </summary>
        private IEnumerator PingBtnUpdate()
        {
            // Ping.Send takes this as a timeout in milliseconds, so the ping waits at most one
            // second.
            const int portPing = 1000;
            var waitForOneMili = new WaitForSeconds(0.001f);
            var ping = new System.Net.NetworkInformation.Ping();
            yield return waitForOneMili;
            try
            {
                PingReply pingReply = ping.Send(m_serverAddress.text, portPing);
                // A null reply, or any status other than Success, counts as a failure.
                if (pingReply?.Status == IPStatus.Success)
                {
                    m_pingBtnTxt.text = "Successful";
                    m_pingBtnColor.color = Color.green;
                }
                else
                {
                    m_pingBtnTxt.text = "Failed";
                    m_pingBtnColor.color = Color.red;
                }
            }
            catch (PingException e)
            {
                Debug.Log("Error : " + e.Message);
                m_pingBtnTxt.text = "Failed";
                m_pingBtnColor.color = Color.red;
            }
            catch (SocketException e)
            {
                // On a socket failure the HTTP check runs as a separate coroutine; if it finishes
                // after the two-second reset, its result overwrites the neutral label.
                Debug.Log("Error : " + e.Message);
                // Ping has an issue, try with web request.
                StartCoroutine(GetRequest($"{"http://"}{m_serverAddress.text}"));
            }
            ping.Dispose();

            yield return new WaitForSeconds(2f);
            m_pingBtnTxt.text = "Test connection";
            m_pingBtnColor.color = Color.white;
        }
        
    }
}
