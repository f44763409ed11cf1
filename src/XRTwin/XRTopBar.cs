/*
 * Extends the shared top bar with group-session controls: microphone, attendee count, stop-session
 * and leave-session toggles, chat and optimize. The application controller calls SetDesignButtons,
 * SetReportingButtons or SetSimulationButtons when a mode is entered. Each one shows or hides the
 * buttons for its mode, and the network controls appear only in a non-SOLO simulation. The record
 * toggle sends the application's start and stop recording commands, and its state follows whether
 * recording validates.
 */
using GARTATRO.RuntimeEditor;
using GARTATRO.XRSuite.UI;
using Network;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using XRTwin.Network;

namespace XRTwin
{
    /// <summary>
    /// XR twin version of the Top bar with networking support
    /// </summary>
    public class XRTopBar : GARTATRO.XRSuite.UI.TopBar
    {
        // Unity editor
        [SerializeField]
        private MicroToggle m_microphoneToggle;
        /// <summary>
        /// Stop-session is shown to a HOST and leave-session to a CLIENT; both call the same
        /// launcher request.
        /// </summary>
        [SerializeField]
        private XRToggle m_attendeesButton;
        [SerializeField]
        private XRToggle m_stopSessionButton;
        [SerializeField]
        private XRToggle m_leaveSessionButton;
        [SerializeField]
        private TextMeshProUGUI m_attendeesNumber;
        [SerializeField]
        private XRToggle m_chatButton;
        [SerializeField]
        private XRToggle m_optimizeButton;

        [SerializeField]
        private XRApplication       m_application;

        // Public
        public MicroToggle Microphone { get { return m_microphoneToggle; } }
        public XRToggle Attendees { get { return m_attendeesButton; } }
        public XRToggle ChatButton { get { return m_chatButton; } }
        public XRToggle Optimize { get { return m_optimizeButton; } }

        /// <summary>
        /// base.Start runs first, so any runtime listeners on the record toggle are cleared before
        /// OnRecordStateChanged is attached. Listeners set in the inspector are not removed by
        /// RemoveAllListeners.
        /// </summary>
        protected override void Start()
        {
            base.Start();

            RecordButton.onValueChanged.RemoveAllListeners();
            RecordButton.onValueChanged.AddListener(OnRecordStateChanged);

            // The toggle value is ignored, so any change, on or off, makes the same launcher
            // request.
            m_stopSessionButton.onValueChanged.AddListener((bool p_value) => OnApplicationModeChangedToLauncher());
            m_leaveSessionButton.onValueChanged.AddListener((bool p_value) => OnApplicationModeChangedToLauncher());

            m_application.ApplyUiAppearance(transform);
        }
        /// <summary>
        /// Clears the runtime listeners that Start added to the two session toggles.
        /// </summary>
        protected override void OnDestroy()
        {
            base.OnDestroy();

            m_stopSessionButton.onValueChanged.RemoveAllListeners();
            m_leaveSessionButton.onValueChanged.RemoveAllListeners();
        }

        /// <summary>
        /// In design mode the play toggle reads Start and is off, optimize and home are available,
        /// and recording and network controls are hidden.
        /// </summary>
        public void SetDesignButtons(string p_project)
        {
            m_optimizeButton.gameObject.SetActive(true);
            ShowRecordButton(false);

            PlayButton.gameObject.SetActive(true);
            PlayText = "Start";
            ProjectName = p_project;
            HomeButton.interactable = true; 
            SetPlayButton(false); // No button pressed by default

            DeactivateNetworkButtons();
        }

        /// <summary>
        /// Reporting mode hides play, optimize and record, leaving home and the project name.
        /// </summary>
        public void SetReportingButtons(string p_project)
        {
            m_optimizeButton.gameObject.SetActive(false);
            PlayButton.gameObject.SetActive(false);
            ShowRecordButton(false);
            ProjectName = p_project;

            HomeButton.interactable = true;
            SetPlayButton(false); // No button pressed by default

            DeactivateNetworkButtons();
        }

        /// <summary>
        /// Shows the play toggle as pressed. In SOLO it reads Stop and the record button is shown,
        /// subject to the licence check. In HOST or CLIENT, play and record are hidden and the
        /// session controls appear with the attendee count. The project name is updated only on the
        /// network branch.
        /// </summary>
        public void SetSimulationButtons(NetworkMode p_mode, string p_project, int p_clientsNumber, bool p_canGoToLauncher, CommsController p_commsController)
        {
            m_optimizeButton.gameObject.SetActive(false);
            HomeButton.interactable = p_canGoToLauncher;
            SetPlayButton(true); // the play button was pressed

            if (p_mode == NetworkMode.SOLO)
            {
                PlayButton.gameObject.SetActive(true);
                PlayText = "Stop";
                ShowRecordButton(true);

                DeactivateNetworkButtons();
            }
            else
            {
                ProjectName = p_project;
                PlayButton.gameObject.SetActive(false);
                RecordButton.gameObject.SetActive(false);

                ActivateNetworkButtons(p_mode, p_clientsNumber, p_commsController);
            }
        }

        /// <summary>
        /// The microphone toggle is reset before the comms controller initialises it. Leave-session
        /// is shown first, then the switch picks one: HOST hides it and shows stop-session, and
        /// CLIENT does the reverse. Any other mode keeps leave-session shown and leaves
        /// stop-session as it was.
        /// </summary>
        private void ActivateNetworkButtons(NetworkMode p_mode, int p_clientsNumber, CommsController p_commsController)
        {
            m_microphoneToggle.gameObject.SetActive(true);
            m_microphoneToggle.Reset();
            p_commsController.InitializeMicroToggle(m_microphoneToggle);

            m_leaveSessionButton.gameObject.SetActive(true);

            m_attendeesNumber.text = p_clientsNumber.ToString();

            switch (p_mode)
            {
                case NetworkMode.HOST:
                    m_stopSessionButton.gameObject.SetActive(true);
                    m_leaveSessionButton.gameObject.SetActive(false);
                    break;
                case NetworkMode.CLIENT:
                    m_stopSessionButton.gameObject.SetActive(false);
                    m_leaveSessionButton.gameObject.SetActive(true);
                    break;
            }
        }

        /// <summary>
        /// Hides the microphone and both session toggles; the attendee count and the chat button
        /// are not touched here.
        /// </summary>
        private void DeactivateNetworkButtons()
        {
            m_microphoneToggle.gameObject.SetActive(false);

            m_leaveSessionButton.gameObject.SetActive(false);
            m_stopSessionButton.gameObject.SetActive(false);

            m_leaveSessionButton.gameObject.SetActive(false);
        }

        /// <summary>
        /// When the button is shown, its control state is set from whether the application
        /// validates startrecording. The tooltip is enabled with the upgrade text only when that
        /// check fails, and is disabled with empty text otherwise.
        /// </summary>
        private void ShowRecordButton(bool p_show)
        {
            RecordButton.gameObject.SetActive(p_show);

            //Record button feature unavailable check
            if (p_show)
            {
                bool canRecord = m_application.ValidateCommand("startrecording");
                UIControl control = RecordButton.GetComponent<UIControl>();
                Tooltip tooltip = RecordButton.GetComponent<Tooltip>();
                control.SetState(canRecord);
                tooltip.enabled = !canRecord;
                tooltip.Text = canRecord  ? string.Empty : "Upgrade your licence to access this feature";
            }
        }

        /// <summary>
        /// Maps the toggle to commands: on sends startrecording, off sends stoprecording.
        /// </summary>
        private void OnRecordStateChanged(bool p_value)
        {
            if (p_value)
            {
                m_application.OnExecuteCommand("startrecording");
            }
            else
            {
                m_application.OnExecuteCommand("stoprecording");
            }
        }
    }
}
