/*
 * Wraps the top bar. The play toggle raises ApplicationModeChanged with its state, the record
 * toggle raises StarRecording or StopRecording, and the home button raises
 * ApplicationModeChangedToLauncher. Screenshot and statistics controls are only exposed for other
 * code to wire. The Set methods change toggle states from code, and IsProjectSaved switches the
 * project name between normal and italic and shows or hides the not-saved label.
 */
using System;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
namespace GARTATRO.XRSuite.UI {
    public class TopBar : MonoBehaviour{
        [SerializeField]
        private XRToggle m_playButton;
        [SerializeField]
        private XRToggle m_recordButton;
        [SerializeField]
        private Button m_homeButton;
        [SerializeField]
        private Button m_screenshotButton;
        [SerializeField]
        private XRToggle m_statistics;
        [SerializeField]
        private TextMeshProUGUI m_projectNameText;
        [SerializeField]
        private TextMeshProUGUI m_notSavedText;
        [SerializeField]
        private TextMeshProUGUI m_playText;
        public Button HomeButton => m_homeButton;
        public Button ScreenshotButton => m_screenshotButton;
        public XRToggle PlayButton => m_playButton;
        public XRToggle RecordButton => m_recordButton;
        public XRToggle Statistics => m_statistics;
        public string PlayText { set => m_playText.text = value; }
        public string ProjectName { get => m_projectNameText.text; set => m_projectNameText.text = value; }
        private bool m_projectSaved;
        private string m_projectName;
        public bool IsProjectSaved {
            get => m_projectSaved;
            set {
                if (value) {
                    m_projectNameText.fontStyle = FontStyles.Normal;
                    m_notSavedText.gameObject.SetActive(false);
                }
                else {
                    m_projectNameText.fontStyle = FontStyles.Italic;
                    m_notSavedText.gameObject.SetActive(true);
                }
                m_projectSaved = value;
            }
        }
        public event Action<bool> ApplicationModeChanged;
        public event Action ApplicationModeChangedToLauncher;
        public event Action StarRecording;
        public event Action StopRecording;
        /// <summary>
        /// Listeners are added here, so toggle changes before Start raise no events, and an
        /// override that skips base leaves the controls unwired.
        /// </summary>
        protected virtual void Start() {
            m_playButton.onValueChanged.AddListener(OnApplicationModeChanged);
            m_recordButton.onValueChanged.AddListener(OnRecording);
            m_homeButton.onClick.AddListener(OnApplicationModeChangedToLauncher);
        }
        /// <summary>
        /// Listeners are removed around the IsOn assignment, so setting the state from code raises
        /// no ApplicationModeChanged. Whatever RemoveAllListeners clears, only
        /// OnApplicationModeChanged is added back.
        /// </summary>
        public void SetPlayButton(bool p_status) {
            m_playButton.onValueChanged.RemoveAllListeners();
            m_playButton.IsOn = p_status;
            m_playButton.onValueChanged.AddListener(OnApplicationModeChanged);
        }
        /// <summary>
        /// Same pattern as SetPlayButton, restoring only OnRecording.
        /// </summary>
        public void SetRecordButton(bool p_status) {
            RecordButton.onValueChanged.RemoveAllListeners();
            RecordButton.IsOn = p_status;
            RecordButton.onValueChanged.AddListener(OnRecording);
        }
        /// <summary>
        /// Clears the statistics toggle's listeners before setting it; no listener is added back
        /// here.
        /// </summary>
        public void SetStatisticsButton(bool p_status) {
            Statistics.onValueChanged.RemoveAllListeners();
            Statistics.IsOn = p_status;
        }
        protected virtual void OnDestroy() {
            m_playButton.onValueChanged.RemoveAllListeners();
            m_playButton.onValueChanged.RemoveAllListeners();
            m_homeButton.onClick.RemoveAllListeners();
        }
        /// <summary>
        /// These virtual hooks let subclasses act before raising the events, or instead of raising
        /// them if base is not called.
        /// </summary>
        protected virtual void OnApplicationModeChanged(bool p_statue) {
            ApplicationModeChanged?.Invoke(p_statue);
        }
        protected virtual void OnApplicationModeChangedToLauncher() {
            ApplicationModeChangedToLauncher?.Invoke();
        }
        /// <summary>
        /// True, meaning the toggle turned on, starts recording; false stops it.
        /// </summary>
        private void OnRecording(bool p_statue) {
            if (p_statue)
                OnStartRecording();
            else
                OnStopRecording();
        }
        protected virtual void OnStartRecording() {
            StarRecording?.Invoke();
        }
        protected virtual void OnStopRecording() {
            StopRecording?.Invoke();
        }
    }
}
