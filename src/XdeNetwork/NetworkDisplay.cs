using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;
using Zenject;
using System.Threading.Tasks;

namespace XdeNetwork {
    /// <summary>
    /// Informs the user of the connection status
    /// Obsolete
    /// </summary>
    [AddComponentMenu ("")]
    [System.Obsolete ("NetworkDisplay is now obsolete and will removed in the next release")]
    public class NetworkDisplay : MonoBehaviour {

        /// <summary>
        /// Displays "Waiting for connection", then "Connected" when the connection is successful
        /// </summary>
        private Text connectionInfo;

        /// <summary>
        /// When connected, does not display anything, otherwise, displays a reason
        /// </summary>
        private Text connectionStatus;

        /// <summary>
        /// Root of the prefab containing the text
        /// </summary>
        private GameObject m_ui;

        /// <summary>
        /// When no connection, a [Retry] button is showed
        /// </summary>
        private Button retryButton;

        /// <summary>
        /// Menu of the script, activated when the connection cannot be established
        /// </summary>
        private GameObject m_input;

        // Input elements of the network configuration menu
        private InputField serverInput;
        /// <summary>
        /// Despite its name, this field receives the server address in SetInputValues.
        /// </summary>
        private InputField interfaceInput;
        private InputField portInput;

        /// <summary>
        /// Whether the UI is showed when there is no connection. The UI is typically shown when a connection fails
        /// </summary>
        public bool showOnFail = true;

        private Toggle discoveryToggle;

        /// <summary>
        /// UI elements of the script
        /// </summary>
        public GameObject uiTemplate;

        /// <summary>
        /// This is set to private, so the script does not ask for an extra injection at Awake time
        /// </summary>
       [Inject]
        private ClientConfig m_cconfig;

        /// <summary>
        /// Client is injected by zenject
        /// </summary>
       [Inject]
        private XsmClient m_client;
        
        /// <summary>
        /// The time elapsed from the successful server connection
        /// </summary>
        private float successTimer = 0f;

        /// <summary>
        /// for internal use
        /// </summary>
        public float successHideTimer = 3f;
        
        /// <summary>
        /// discovery starts out true for the toggle's initial state but is set to false by
        /// SettingHandlers.
        /// </summary>
        private bool discovery = true;
        private bool connected = false;

        /// <summary>
        /// Creates the user interface from a prefab
        /// </summary>
        private void GettingDisplay () {
            
            // If the prefab was not provided, nothing
            if (uiTemplate == null) {
                return;
            }

            // Creation of the UI
            m_ui = Object.Instantiate (uiTemplate);
            // Passing false for worldPositionStays keeps the prefab's own UI layout under the new
            // parent.
            m_ui.transform.SetParent (transform, false);

            // Getting the texts
            Text[] texts = m_ui.GetComponentsInChildren<Text> ();

            for (int i = 0; i < texts.Length; i++) {

                // UI elements are found by exact GameObject name, so a renamed child in the prefab
                // leaves its field null.
                if (texts [i].name == "Status") {
                    connectionStatus = texts [i];
                }

                if (texts [i].name == "Infos") {
                    connectionInfo = texts [i];
                }
            }

            // Retrieving input to be fill by the user
            InputField[] fields = m_ui.GetComponentsInChildren<InputField> ();

            for (int i = 0; i < fields.Length; i++) {

                if (fields [i].name == "InputServer") {
                    serverInput = fields [i];
                }

                if (fields [i].name == "InputPort") {
                    portInput = fields [i];
                }

                if (fields [i].name == "InputInterface") {
                    interfaceInput = fields [i];
                }

            }

            // Button that attempts reconnections
            retryButton = m_ui.GetComponentInChildren<Button> ();

            // Subscription to the Click event of the retry button
            if (retryButton != null) {
                // retryButton's handler, RetryConnection, has an empty body in this class.
                retryButton.onClick.AddListener (RetryConnection);
            }

            // Toggle used to switch discovery
            discoveryToggle = m_ui.GetComponentInChildren<Toggle> ();
            
            if (discoveryToggle) {
                discoveryToggle.isOn = discovery;
                discoveryToggle.onValueChanged.AddListener (ToggleDiscovery);
            }

            // Disabling elements
            if (serverInput != null) {
                // The server field's parent is treated as the whole input menu.
                m_input = serverInput.transform.parent.gameObject;
                m_input.SetActive (false);
            }
        
            // With showOnFail set the UI stays hidden until a failure shows it.
            if (showOnFail) {
                m_ui.SetActive (false);
            }
        }

        /// <summary>
        /// Subscribes to network events in the XsmClient
        /// </summary>
        private void SettingHandlers () {

            // Discovery is turned off once handlers are attached, whatever the toggle showed.
            discovery = false;

            m_client.OnServerConnection += OnConnect;
            m_client.OnServerFail += OnConnectFail;

        }

        /// <summary>
        /// Resets the script to its initial state
        /// </summary>
        void Reset () {
            // Reset runs in the editor when the component is added, and fills in the default
            // prefab from Resources.
            uiTemplate = Resources.Load ("NetworkPanel") as GameObject;
        }

        /// <summary>
        /// Starts the script when dependencies are injected
        /// </summary>
        [Inject]
        private void ShowInfo () {

            // Zenject calls this after injection; the UI must exist before the handlers and input
            // values can touch it.
            GettingDisplay ();
            SettingHandlers ();
            SetInputValues ();

            // Without an Infos text there is nothing to update.
            if (connectionInfo == null) {
                return;
            }

            UpdateDisplay ();

        }

        private void UpdateDisplay () {

            if (m_cconfig.desc.connection != null) {

                System.Text.StringBuilder builder = new System.Text.StringBuilder ();

                builder.Append ("Checking server ");

                builder.Append ("directly on address ").Append (m_cconfig.desc.connection.serverAddress).Append (":").Append (m_cconfig.desc.connection.serverPort);

                connectionInfo.text = builder.ToString ();
            }
        }

        public void SetInputValues () {

            if (m_cconfig.desc.connection != null) {

                // interfaceInput and portInput are used without a null check, so the prefab must
                // provide InputInterface and InputPort.
                interfaceInput.text = m_cconfig.desc.connection.serverAddress;
                portInput.text = m_cconfig.desc.connection.serverPort.ToString ();

            } else {

                Debug.Log ("No connection specified in the ClientConfig", this);

            }

        }

        private void ToggleDiscovery (bool d) {
            discovery = d;
            SetInputValues ();
        }

        /// <summary>
        /// Attempts to reconnect when the initial connection was not successfull
        /// </summary>
        public void RetryConnection () {

        }

        /// <summary>
        /// Callback called when a  connection has been successfuly established to the server
        /// </summary>
        private Task OnConnect () {

            if (connectionStatus != null) {
                connectionStatus.text = "Successfully connected to server";
            }

            connected = true;

            // Returns a completed task because the event expects a Task.
            return Task.FromResult (0);
        }

        private void OnConnectFail (string s) {

            if (showOnFail && m_ui != null) {
                m_ui.SetActive (true);
            }

            // m_input is only set when the prefab has an InputServer field.
            m_input.SetActive (true);

            if (connectionStatus != null) {
                connectionStatus.text = s;
            }
        }

        /// <summary>
        /// Each frame, updates the success timer and hide the UI when it has been successfull for a long time
        /// </summary>
        void Update () {

            // m_ui must exist here, which means the prefab must have been instantiated.
            if (connected && m_ui.activeSelf) {

                successTimer += Time.deltaTime;

                // successTimer is never reset, so the UI hides once about successHideTimer seconds
                // of display have passed.
                if (successTimer >= successHideTimer) {
                    m_ui.SetActive (false);
                }
            }
        }
    }

}
