/*
 * Serializable holder for a play/stop toggle and four frame-navigation buttons assigned in the
 * Inspector. Read-only properties expose them so other code can attach listeners. CleanListeners
 * strips listeners from each assigned control and skips unassigned ones, so handlers can be
 * registered again without stacking duplicates.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

namespace GARTATRO.RuntimeEditor
{
    /// <summary>
    /// Serializable, so Unity can embed it as a field of a MonoBehaviour and show its controls in
    /// the Inspector.
    /// </summary>
    [Serializable] 
    public class PlayInputController
    {
        [SerializeField]
        private Toggle m_playStopToggle;
        public Toggle PlayStopToggle
        {
            get { return m_playStopToggle; }
        }

        [SerializeField]
        private Button m_nextFrameButton;
        public Button NextFrameButton
        {
            get { return m_nextFrameButton; }
        }

        [SerializeField]
        private Button m_prevFrameButton;
        public Button PrevFrameButton
        {
            get { return m_prevFrameButton; }
        }

        [SerializeField]
        private Button m_firstFrameButton;
        public Button FirstFrameButton
        {
            get { return m_firstFrameButton; }
        }

        [SerializeField]
        private Button m_lastFrameButton;
        public Button LastFrameButton
        {
            get { return m_lastFrameButton; }
        }


        /// <summary>
        /// RemoveAllListeners drops only listeners added from script, so persistent Inspector-set
        /// listeners stay in place.
        /// </summary>
        public void CleanListeners()
        {
            if (m_playStopToggle != null)
                m_playStopToggle.onValueChanged.RemoveAllListeners();

            if (m_nextFrameButton != null)
                m_nextFrameButton.onClick.RemoveAllListeners();

            if (m_prevFrameButton != null)
                m_prevFrameButton.onClick.RemoveAllListeners();

            if (m_firstFrameButton != null)
                m_firstFrameButton.onClick.RemoveAllListeners();

            if (m_lastFrameButton != null)
                m_lastFrameButton.onClick.RemoveAllListeners();
        }
    }
}
