/*
 * Drives the record toggle of a UI panel against the scene's SceneRecorder. Turning the toggle on
 * first checks that the destination folder typed in the SaveRecordPanel exists, showing a popup
 * and switching the toggle back off if not. A real change of state then swaps the toggle's visuals
 * and starts or stops recording. Each frame while the recorder is recording, the elapsed record
 * time is written to the time label in min:sec:hundredths form.
 */
using System;
using System.IO;
using UnityEngine;
using UnityEngine.UI;
using RalmeTor.Studio;

namespace XRTwin
{
    public class RecordPanel : MonoBehaviour
    {
        private PlayerManager m_playerManager;
        private SceneRecorder m_sceneRecorder;

        [SerializeField]
        private Text m_timeText;
        [SerializeField]
        private Text m_frameCountText;
        [SerializeField]
        private Toggle m_recordToggle;
        [SerializeField]
        private Image m_recordBackground;
        [SerializeField]
        private Image m_recordCheckmark;
        [SerializeField]
        private Image m_border;
        [SerializeField]
        private SaveRecordPanel m_saveRecordPanel;
        [SerializeField]
        private GameObject m_recordController;
        [SerializeField]
        private LSPopup m_lsPopup;
        
        /// <summary>
        /// Last state that was acted on; OnChangedValue compares against it so Record or
        /// OnStopRecording runs only when the toggle's value actually changed.
        /// </summary>
        [SerializeField]
        private bool m_recordToggleLastState;

        public TimeSpan m_time;

        private void Start()
        {
            m_playerManager =  FindObjectOfType<PlayerManager>();
            m_sceneRecorder = FindObjectOfType<SceneRecorder>();
            
            // Starts off, with the background as the click target and the checkmark as the on
            // graphic, and hides the recording border.
            m_recordToggle.isOn = m_recordToggleLastState = false;
            m_recordToggle.targetGraphic = m_recordBackground;
            m_recordToggle.graphic = m_recordCheckmark;
            m_border.gameObject.SetActive( m_recordToggle.isOn );

            SetViewports();
        }

        public void OnChangedValue()
        {
            // Any call while the toggle is on with a missing folder forces it off before the state
            // comparison below, so no recording is started to that folder.
            if( m_recordToggle.isOn && !Directory.Exists( m_saveRecordPanel.m_destinationInput.text ) )
            {
                Debug.LogWarning( "RecordPanel.OnChangedValue(). Selected directory to save files not exist." );
                OpenWrongFolderPopup();
                
                m_recordToggle.isOn = false;
            }
            
            if( m_recordToggleLastState != m_recordToggle.isOn )
            {
                m_border.gameObject.SetActive( m_recordToggle.isOn );
                m_recordBackground.gameObject.SetActive( !m_recordToggle.isOn );

                if( m_recordToggle.isOn )
                {
                    // While recording, the checkmark becomes the click target and the background
                    // is hidden, leaving the border to show the recording state.
                    m_recordToggle.targetGraphic = m_recordCheckmark;
                    Record();
                }
                else
                {
                    m_recordToggle.targetGraphic = m_recordBackground;
                    OnStopRecording();
                }

                m_recordToggleLastState = m_recordToggle.isOn;
            }
        }

        private void RefreshRecorder()
        {
            if( m_sceneRecorder.IsRecording )
            {
                SetRecordTime( m_sceneRecorder.RecordTime );
            }
        }

        void Update()
        {
            RefreshRecorder();
            SetViewports();
        }

        private void SetRecordTime( float p_t )
        {
            m_timeText.text = TimeString( p_t );
        }

        public static string TimeString( float p_t )
        {
            // Hundredths, seconds and whole minutes, each padded to two digits: 125.678 s gives
            // 67, 5 and 2, so "02:05:67"; minutes do not wrap into hours, so 3700 s gives
            // "61:40:00".
            int hundredths = (int)( p_t * 100 ) % 100;
            int sec = (int)p_t % 60;
            int min = (int)( p_t ) / 60;

            return ( min < 10 ? "0" + min.ToString() : min.ToString() ) + ":" + ( sec < 10 ? "0" + sec.ToString() : sec.ToString() ) + ":" + ( hundredths < 10 ? "0" + hundredths.ToString() : hundredths.ToString() );
        }

        public void Record()
        {
            // The path is set first, and a running operation is paused and then stopped before the
            // new recording starts.
            m_sceneRecorder.recordPath = m_saveRecordPanel.GetXrReplayFilename();

            if( m_sceneRecorder.IsOperating )
            {
                m_sceneRecorder.PauseCurrentOperation();
                m_sceneRecorder.StopCurrentOperation();
            }
            
            m_sceneRecorder.RecordScene();
        }

        public void OnStopRecording()
        {
            m_sceneRecorder.StopCurrentOperation();
        }

        public void SetViewports()
        {
        }

        public void SetRecordController()
        {
            
        }

        private void OpenWrongFolderPopup()
        {
            // The popup is a new instance of the prefab, parented to the nearest Canvas above this
            // panel with worldPositionStays false so it keeps its own local layout; only its apply
            // button remains, relabelled OK.
            Canvas lsOverlayCanvas = gameObject.GetComponentInParent<Canvas>();
            LSPopup lsPopup = Instantiate( m_lsPopup );
            lsPopup.m_popupTitle.text = "WRONG FOLDER"; 
            lsPopup.m_popupMessage.text = "Selected destination folder is not valid or missing.\n" +
                                          "Click OK to abord this record.\n" +
                                          "You can select a new destination folder in the Record panel and try to record again.";
            lsPopup.transform.SetParent( lsOverlayCanvas.transform, false );
            lsPopup.m_cancelButton.gameObject.SetActive( false );
            lsPopup.m_applyButton.GetComponentInChildren<Text>().text = "OK";
        }
    }
}
