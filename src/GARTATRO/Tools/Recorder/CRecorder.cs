/*
 * Serializable per-object settings for the recorder: the GameObject to capture, plus four flags
 * that make RecorderCommonData leave out position, rotation, scale or active state, both when
 * writing a record and when parsing one back.
 */
using UnityEngine;
using GARTATRO.String;

namespace GARTATRO.Tools.Recorder
{
    [System.Serializable]
    public class CRecorder
    {
        [Tooltip("GameObject to record")]
        [SerializeField]
        private GameObject m_object = null;
        /// <summary>
        /// Settable so that RecorderCommonData.Start can fall back to its own GameObject when none
        /// was assigned in the inspector.
        /// </summary>
        public GameObject gameObject
        {
            get => m_object;
            set => m_object = value;
        }
        
        [Header("Params to ignore during record")]
        [Tooltip("GameObject to record")]
        [SerializeField]
        private bool m_ignorePosition = false;
        public bool IgnorePosition => m_ignorePosition;

        [SerializeField]
        private bool m_ignoreRotation = false;
        public bool IgnoreRotation => m_ignoreRotation;

        [SerializeField]
        private bool m_ignoreScale = false;
        public bool IgnoreScale => m_ignoreScale;

        [SerializeField]
        private bool m_ignoreState = false;
        public bool IgnoreState => m_ignoreState;
    }
}
