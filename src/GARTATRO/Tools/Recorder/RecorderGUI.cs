/*
 * Draws an immediate-mode control bar in the bottom-left corner and forwards its button presses to
 * a RecorderManager. Update reloads textures when the icon-size flag changes, toggles visibility
 * on Right Shift + R, blinks the record button while recording and swaps buttons to their click
 * textures. Each press handler stamps a click time. For m_clickDelay seconds after it the button
 * shows its click texture, and the play and stop flags keep OnGUI's previous layout so the pressed
 * image stays visible. The pause button shows a play or a pause face, following the recorder's
 * IsPause.
 */
using UnityEngine;

namespace GARTATRO.Tools.Recorder
{
	using GUI = UnityEngine.GUI;
    public class RecorderGUI : MonoBehaviour
    {
        /// <summary>
        /// Queried every frame for IsRecording, IsPlaying, IsPause, RecordName, Count and
        /// ReadIndex, and called by the button handlers.
        /// </summary>
        [SerializeField]
        private RecorderManager m_recorder = null;
        [SerializeField]
        private RecorderIcons m_icons32 = null;
        [SerializeField]
        private RecorderIcons m_icons64 = null;
        /// <summary>
        /// Picks m_icons32 or m_icons64; m_useIcons32OldValue remembers the set last loaded, so
        /// Update reloads the textures when this is changed at runtime.
        /// </summary>
        [SerializeField]
        private bool m_useIcons32 = false;
        private bool m_useIcons32OldValue = false;

        /// <summary>
        /// Copied from the selected icon set by SetIconsSize.
        /// </summary>
        private Texture m_imgRecord;
        private Texture m_imgRecordActive;
        private Texture m_imgRecordClick;

        private Texture m_imgPlay;
        private Texture m_imgPlayClick;

        private Texture m_imgPause;
        private Texture m_imgPauseClick;

        private Texture m_imgNext;
        private Texture m_imgNextClick;
        private Texture m_imgPrevious;
        private Texture m_imgPreviousClick;

        private Texture m_imgStop;
        private Texture m_imgStopClick;

        /// <summary>
        /// True while m_btnPause shows the pause icon, false while it shows the play icon, so
        /// ClickManagement swaps the face only once per change of IsPause.
        /// </summary>
        private bool m_btIsPause = false;

        /// <summary>
        /// Textures actually drawn; each switches between its normal and click image, and record
        /// also alternates with its active image.
        /// </summary>
        private Texture m_btnRecord;
        private Texture m_btnPlay;
        private Texture m_btnPause;
        private Texture m_btnStop;
        private Texture m_btnNext;
        private Texture m_btnPrevious;

        /// <summary>
        /// Click image matching whichever face the pause button currently shows.
        /// </summary>
        private Texture m_imgPlayPauseClick;
        /// <summary>
        /// Blink half-period in seconds: while recording the record button is active for about 0.5
        /// s, then normal for about 0.5 s.
        /// </summary>
        private float m_recordStep = 0.5f;
        private float m_recordTime = 0.0f;

        /// <summary>
        /// Visibility of the whole bar, toggled by pressing the two keys together.
        /// </summary>
        private bool m_showrecorder = true;
        private KeyCode m_hideShowRecorderKey1 = KeyCode.RightShift;
        private KeyCode m_hideShowRecorderKey2 = KeyCode.R;

        public const string TIME_SEPARATOR = "#";
        public const string DATA_SEPARATOR = "|";

        /// <summary>
        /// Sets m_btIsPause to true to match the pause face that SetIconsSize puts on the pause
        /// button.
        /// </summary>
        private void Start()
        {
            SetIconsSize();
            m_btIsPause = true;
        }
        /// <summary>
        /// Loads every image from the selected set, then resets the drawn textures to their normal
        /// images and the pause button to its pause face.
        /// </summary>
        private void SetIconsSize()
        {
            if (m_useIcons32)
            {
                m_imgRecord = m_icons32.Record;
                m_imgRecordActive = m_icons32.RecordActive;
                m_imgRecordClick = m_icons32.RecordClick;

                m_imgPlay = m_icons32.Play;
                m_imgPlayClick = m_icons32.PlayClick;

                m_imgPause = m_icons32.Pause;
                m_imgPauseClick = m_icons32.PauseClick;

                m_imgNext = m_icons32.Next;
                m_imgNextClick = m_icons32.NextClick;
                m_imgPrevious = m_icons32.Previous;
                m_imgPreviousClick = m_icons32.PreviousClick;

                m_imgStop = m_icons32.Stop;
                m_imgStopClick = m_icons32.StopClick;
            }
            else
            {
                m_imgRecord = m_icons64.Record;
                m_imgRecordActive = m_icons64.RecordActive;
                m_imgRecordClick = m_icons64.RecordClick;

                m_imgPlay = m_icons64.Play;
                m_imgPlayClick = m_icons64.PlayClick;

                m_imgPause = m_icons64.Pause;
                m_imgPauseClick = m_icons64.PauseClick;

                m_imgNext = m_icons64.Next;
                m_imgNextClick = m_icons64.NextClick;
                m_imgPrevious = m_icons64.Previous;
                m_imgPreviousClick = m_icons64.PreviousClick;

                m_imgStop = m_icons64.Stop;
                m_imgStopClick = m_icons64.StopClick;
            }
            m_useIcons32OldValue = m_useIcons32;

            m_btnNext = m_imgNext;
            m_btnPrevious = m_imgPrevious;
            m_btnPlay = m_imgPlay;
            m_btnStop = m_imgStop;
            m_btnRecord = m_imgRecord;
            m_btnPause = m_imgPause;

            m_imgPlayPauseClick = m_imgPauseClick;
        }

        /// <summary>
        /// Runs the per-frame texture updates that OnGUI then draws.
        /// </summary>
        private void Update()
        {
            if (m_useIcons32OldValue != m_useIcons32)
                SetIconsSize();
            // Either key held while the other goes down this frame, so pressing them in either
            // order toggles once.
            if ((Input.GetKey(m_hideShowRecorderKey1) && Input.GetKeyDown(m_hideShowRecorderKey2)) || (Input.GetKeyDown(m_hideShowRecorderKey1) && Input.GetKey(m_hideShowRecorderKey2)))
                m_showrecorder = !m_showrecorder;

            UpdateRecordBt();
        }

        /// <summary>
        /// Click times start at -1, so at startup Time.time - (-1) is at least 1, above 0.2, and no
        /// button begins in its click state.
        /// </summary>
        private float m_clickDelay = 0.2f;
        private bool m_recordIsClicked = false;
        private float m_recordClickedTime = -1;

        private bool m_playIsClicked = false;
        private float m_playClickedTime = -1;

        private bool m_stopIsClicked = false;
        private float m_stopClickedTime = -1;

        private bool m_nextIsClicked = false;
        private float m_nextClickedTime = -1;

        private bool m_previousIsClicked = false;
        private float m_previousClickedTime = -1;

        private bool m_pauseIsClicked = false;
        private float m_pauseClickedTime = -1;

        /// <summary>
        /// Refreshes all six buttons' click textures, then settles the pause button's face. The
        /// face is left alone while pause is in its click state so the pressed image is not
        /// replaced mid-delay.
        /// </summary>
        private void ClickManagement()
        {
            ManageButtonClick(ref m_btnRecord, m_imgRecord, m_imgRecordClick, ref m_recordIsClicked, m_recordClickedTime);
            ManageButtonClick(ref m_btnPlay, m_imgPlay, m_imgPlayClick, ref m_playIsClicked, m_playClickedTime);
            ManageButtonClick(ref m_btnPause, m_imgPause, m_imgPlayPauseClick, ref m_pauseIsClicked, m_pauseClickedTime);
            ManageButtonClick(ref m_btnStop, m_imgStop, m_imgStopClick, ref m_stopIsClicked, m_stopClickedTime);
            ManageButtonClick(ref m_btnNext, m_imgNext, m_imgNextClick, ref m_nextIsClicked, m_nextClickedTime);
            ManageButtonClick(ref m_btnPrevious, m_imgPrevious, m_imgPreviousClick, ref m_previousIsClicked, m_previousClickedTime);

            // Recorder paused while the button still shows pause: switch to the play image and its
            // click image.
            if (m_recorder.IsPause && !m_pauseIsClicked && m_btIsPause)
            {
                m_btnPause = m_imgPlay;
                m_imgPlayPauseClick = m_imgPlayClick;
                m_btIsPause = false;
            }
            if (!m_recorder.IsPause && !m_pauseIsClicked && !m_btIsPause)
            {
                m_btnPause = m_imgPause;
                m_imgPlayPauseClick = m_imgPauseClick;
                m_btIsPause = true;
            }
        }
        private void ManageButtonClick(ref Texture p_textureButton, Texture p_notClickTecture, Texture p_clickTexture, ref bool p_clickState, float p_clickTime)
        {
            // Holds the pressed texture while within m_clickDelay of the click; after
            // m_clickDelay the normal texture returns.
            if (Time.time - p_clickTime < m_clickDelay)
            {
                // The button's click flag stays true for the delay, and OnGUI reads the play and
                // stop flags to keep the previous layout.
                p_clickState = true;
                p_textureButton = p_clickTexture;
            }
            else if (p_clickState && Time.time - p_clickTime > m_clickDelay)
            {
                p_clickState = false;
                p_textureButton = p_notClickTecture;
            }
        }

        /// <summary>
        /// Lays buttons left to right, advancing by width * coeff after each. Which buttons appear
        /// depends on the recorder state and the play and stop click flags. It then draws the
        /// record name and, during playback, a slider over the record indices.
        /// </summary>
        void OnGUI()
        {
            // Spacing factor: a 64-pixel button advances 72 pixels, a 32-pixel one 36, leaving a
            // gap of an eighth of the width.
            float coeff = 1.125f;
            if (m_showrecorder)
            {

                // The style object comes from the active skin, and its font size is set to 30 on
                // each call.
                GUIStyle fontSmall = GUI.skin.GetStyle("label");
                fontSmall.fontSize = 30;

                int border = 5;

                int centerX = border;
                // Bottom-aligns buttons with a 5-pixel margin, e.g. 1080 - (64 + 5) = 1011 on a
                // 1080-pixel screen.
                int centerY = Screen.height - (m_btnRecord.height + border);
                // The record button is shown when not playing, and also during the click delay
                // after play, so the pressed play image stays in the old layout; it is hidden
                // during the delay after stop.
                if ((!m_recorder.IsPlaying || m_playIsClicked) && !m_stopIsClicked)
                {
                    if (GUI.Button(new Rect(centerX, centerY, m_btnRecord.width, m_btnRecord.height), m_btnRecord, GUIStyle.none))
                        StartStopRecord();
                    centerX += (int)(m_btnRecord.width * coeff);
                }
                if (!m_recorder.IsRecording)
                {
                    // Playing, or just stopped: show stop and pause. Otherwise show play, previous
                    // and next.
                    if ((m_recorder.IsPlaying && !m_playIsClicked) || m_stopIsClicked)
                    {
                        if (GUI.Button(new Rect(centerX, centerY, m_btnStop.width, m_btnStop.height), m_btnStop, GUIStyle.none))
                            PlayStop();
                        centerX += (int)(m_btnStop.width * coeff);
                        if (GUI.Button(new Rect(centerX, centerY, m_btnPause.width, m_btnPause.height), m_btnPause, GUIStyle.none))
                            Pause();
                        centerX += (int)(m_btnRecord.width * coeff);
                    }
                    else
                    {
                        if (GUI.Button(new Rect(centerX, centerY, m_btnPlay.width, m_btnPlay.height), m_btnPlay, GUIStyle.none))
                            PlayStart();
                        centerX += (int)(m_btnPlay.width * coeff);
                        if (GUI.Button(new Rect(centerX, centerY, m_btnPrevious.width, m_btnPrevious.height), m_btnPrevious, GUIStyle.none))
                            Previous();
                        centerX += (int)(m_btnPlay.width * coeff);
                        if (GUI.Button(new Rect(centerX, centerY, m_btnNext.width, m_btnNext.height), m_btnNext, GUIStyle.none))
                            Next();
                        centerX += (int)(m_btnNext.width * coeff);
                    }
                    // The label is sized to fit the record name in the 30-point style.
                    GUIContent content = new GUIContent(m_recorder.RecordName);
                    Vector2 size = fontSmall.CalcSize(content);
                    int labelWidth = (int)size.x;
                    centerY += -m_btnNext.height + fontSmall.fontSize;
                    float labelHegiht = 17;
                    if (m_btnNext.height == 32)
                        labelHegiht = 4;
                    // Places the label from the screen bottom: 30 + 5 + 17 = 52 pixels up for
                    // 64-pixel icons, 30 + 5 + 4 = 39 when the next icon is 32 pixels high.
                    centerY = (int)(Screen.height - fontSmall.fontSize - border - labelHegiht);
                    GUI.Label(new Rect(centerX, centerY, labelWidth, size.y), m_recorder.RecordName, fontSmall);
                    centerX += (int)(labelWidth * coeff);
                    // The slider appears while playing a record with entries, or during the delay
                    // after stop, but not during the delay after play.
                    if (((m_recorder.IsPlaying && m_recorder.Count > 0) || m_stopIsClicked) && !m_playIsClicked)
                    {
                        // Spans from after the label to 30 pixels short of the right edge. The
                        // float value is truncated to an index from 0 to Count - 1, and only a
                        // change from ReadIndex triggers ReadFromValue.
                        int sliderIndex = (int)GUI.HorizontalSlider(new Rect(centerX, centerY + fontSmall.fontSize / 2, Screen.width - centerX - fontSmall.fontSize, fontSmall.fontSize), m_recorder.ReadIndex, 0, m_recorder.Count - 1);
                        if (sliderIndex != m_recorder.ReadIndex)
                        {
                            m_recorder.ReadFromValue(sliderIndex);
                        }
                    }
                }
            }
        }
        /// <summary>
        /// Each handler stamps its button's click time before calling the recorder; ClickManagement
        /// uses that time to show the click texture for m_clickDelay.
        /// </summary>
        private void Previous()
        {
            m_previousClickedTime = Time.time;
            m_recorder.PreviousFile();
        }
        private void Next()
        {
            m_nextClickedTime = Time.time;
            m_recorder.NextFile();
        }
        private void PlayStart()
        {
            m_playClickedTime = Time.time;
            m_recorder.StartPlay();
        }
        private void PlayStop()
        {
            m_stopClickedTime = Time.time;
            m_recorder.StopPlay();
        }

        /// <summary>
        /// While recording, a second after m_recordTime it shows the active image and restarts the
        /// timer, and half a second after it shows the normal image. Starting at t = 0 gives
        /// active, normal at 0.5, active at 1.0, and so on. ClickManagement runs afterwards, so a
        /// recent click's texture wins.
        /// </summary>
        private void UpdateRecordBt()
        {
            if (m_recorder.IsRecording)
            {
                if (Time.time > m_recordTime + m_recordStep * 2)
                {
                    m_btnRecord = m_imgRecordActive;
                    m_recordTime = Time.time;
                }
                else if (Time.time > m_recordTime + m_recordStep)
                {
                    m_btnRecord = m_imgRecord;
                }
            }
            ClickManagement();
        }
        /// <summary>
        /// Starting a record resets the blink timer and shows the active image at once; stopping
        /// restores the normal image. Either way the click time is stamped for the record button's
        /// click texture.
        /// </summary>
        private void StartStopRecord()
        {

            if (m_recorder.IsRecording)
            {
                m_recorder.StopRecord();
                m_btnRecord = m_imgRecord;
            }
            else
            {
                m_recorder.StartRecord();
                m_recordTime = Time.time;
                m_btnRecord = m_imgRecordActive;
            }
            m_recordClickedTime = Time.time;
        }
        /// <summary>
        /// Toggles the recorder's pause state; ClickManagement switches the button face once the
        /// click delay ends.
        /// </summary>
        private void Pause()
        {
            m_pauseClickedTime = Time.time;
            m_recorder.SetPause(!m_recorder.IsPause);
        }
    }
}
