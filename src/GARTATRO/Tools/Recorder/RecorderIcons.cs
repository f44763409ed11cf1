/*
 * Serializable set of thirteen textures for the recorder bar, each behind a read-only property: a
 * normal and a click image for record, play, pause, next, previous and stop, plus an active record
 * image. RecorderGUI keeps two instances, m_icons32 and m_icons64, and copies the one m_useIcons32
 * selects.
 */
using UnityEngine;

namespace GARTATRO.Tools.Recorder
{
    // container for icons
    [System.Serializable]
    public class RecorderIcons
    {
        [SerializeField]
        private Texture m_imgRecord;
        public Texture Record => m_imgRecord;

        /// <summary>
        /// Alternates with Record about every half second while recording, giving the blinking
        /// button.
        /// </summary>
        [SerializeField]
        private Texture m_imgRecordActive;
        public Texture RecordActive => m_imgRecordActive;

        /// <summary>
        /// Shown for m_clickDelay seconds after the record button is pressed; the other click
        /// textures work the same way for their buttons.
        /// </summary>
        [SerializeField]
        private Texture m_imgRecordClick;
        public Texture RecordClick => m_imgRecordClick;

        /// <summary>
        /// Also becomes the pause button's face while the recorder is paused, with PlayClick as its
        /// click image.
        /// </summary>
        [SerializeField]
        private Texture m_imgPlay;
        public Texture Play => m_imgPlay;

        [SerializeField]
        private Texture m_imgPlayClick;
        public Texture PlayClick => m_imgPlayClick;

        [SerializeField]
        private Texture m_imgPause;
        public Texture Pause => m_imgPause;

        [SerializeField]
        private Texture m_imgPauseClick;
        public Texture PauseClick => m_imgPauseClick;

        [SerializeField]
        private Texture m_imgNext;
        public Texture Next => m_imgNext;

        [SerializeField]
        private Texture m_imgNextClick;
        public Texture NextClick => m_imgNextClick;

        [SerializeField]
        private Texture m_imgPrevious;
        public Texture Previous => m_imgPrevious;

        [SerializeField]
        private Texture m_imgPreviousClick;
        public Texture PreviousClick => m_imgPreviousClick;

        [SerializeField]
        private Texture m_imgStop;
        public Texture Stop => m_imgStop;

        [SerializeField]
        private Texture m_imgStopClick;
        public Texture StopClick => m_imgStopClick;
    }
}
