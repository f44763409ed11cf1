/*
 * Slides a statistics panel in and out and expands or collapses an optimize section inside it,
 * each with a 0.2-second linear UIAnimation. Awake builds one open and one close animation per
 * element and immediately runs both close animations, so both start hidden. Open animations
 * activate their GameObject when their track starts, and close animations deactivate it when their
 * track ends, so an element becomes inactive only after it has fully closed. Each public call
 * stops both animations of an element before starting one, so the two never drive the same
 * RectTransform at once.
 */
namespace XRTwin
{
	using Battlehub.RTEditor;
	using Battlehub.RTHandles;
	using UnityEngine;
    using UnityEngine.Serialization;
    using UnityEngine.UI;
    using UnityEngine.SceneManagement;
    using UnityEngine.Video;

    using Battlehub.Utils;
    using GARTATRO.RuntimeEditor;
    using Battlehub.UIControls.DockPanels;

    public class StatisticsAnimation : MonoBehaviour
	{
        #region variables

        [SerializeField]
        private RectTransform m_mainPanel = null;
        [SerializeField]
        private RectTransform m_optimizeSection = null;

        private UIAnimation m_openMainPanel;
        private UIAnimation m_closeMainPanel;
        private Vector2 m_minSizeMainPanel;
        private Vector2 m_maxSizeMainPanel;
        private bool m_isMainPanelOpened;

        private UIAnimation m_openOptimizeSection;
        private UIAnimation m_closeOptimizeSection;
        private Vector2 m_minSizeOptimize;
        private Vector2 m_maxSizeOptimize;
        private bool m_isOptimizeSectionOpened;

        #endregion variables

        private void Awake()
        {
            // Although named as sizes, these vectors are anchoredPosition targets. Closed keeps x
            // at -116 and uses the panel's current sizeDelta.y as y; open moves y to -10.
            m_minSizeMainPanel = new Vector2(-116, m_mainPanel.sizeDelta.y);
            m_maxSizeMainPanel = new Vector2(-116, -10);
            m_openMainPanel = new UIAnimation();
            m_closeMainPanel = new UIAnimation();

            // The lambdas read the fields when they are invoked, not when they are added, so a
            // change to m_minSizeMainPanel made before a track is built is seen by that track.
            m_openMainPanel.AddTrack(p_parameters => CreateWaveAnimation(p_parameters, m_mainPanel, true, m_minSizeMainPanel, m_maxSizeMainPanel));
            m_closeMainPanel.AddTrack(p_parameters => CreateWaveAnimation(p_parameters, m_mainPanel, false, m_minSizeMainPanel, m_maxSizeMainPanel));
            m_isMainPanelOpened = false;

            m_openMainPanel.TrackStarted += OnMainPanelAnimationStarted;
            m_closeMainPanel.TrackEnded += OnClosedMainPanel;
            // Running the close animation here hides the panel at start, because OnClosedMainPanel
            // deactivates it when the track ends.
            m_closeMainPanel.Run();

            // The height is captured once here and held by the open lambda, so opening always
            // restores the height the section had at Awake.
            var l_optimizeHeight = m_optimizeSection.sizeDelta.y;
            m_openOptimizeSection = new UIAnimation();
            m_closeOptimizeSection = new UIAnimation();

            m_openOptimizeSection.AddTrack(p_parameters => CreateExpendAnimation(p_parameters, m_optimizeSection, l_optimizeHeight));
            m_closeOptimizeSection.AddTrack(p_parameters => CreateExpendAnimation(p_parameters, m_optimizeSection, 0));
            m_isOptimizeSectionOpened = false;

            m_openOptimizeSection.TrackStarted += OnOptimizeSectionAnimationStarted;
            m_closeOptimizeSection.TrackEnded += OnClosedOptimizeSection;
            m_closeOptimizeSection.Run();
        }

        /// <summary>
        /// Toggles the main panel. The flag flips at once rather than when the animation ends, so a
        /// second call mid-slide reverses it from wherever it stopped, since each track starts from
        /// the current anchoredPosition.
        /// </summary>
        public void RunMainPanelAnimation()
        {
            StopMainPanelAnimation();
            if (m_isMainPanelOpened)
            {
                // Before closing, the closed y is refreshed from the panel's current height, so
                // the closed position follows any size change made since Awake.
                m_minSizeMainPanel = new Vector2(m_minSizeMainPanel.x, m_mainPanel.sizeDelta.y);
                m_closeMainPanel.Run();
                m_isMainPanelOpened = false;
            }
            else
            {
                m_openMainPanel.Run();
                m_isMainPanelOpened = true;
            }
        }

        public void OpenOptimizeSection()
        {
            StopOptimizeSectionAnimation();
            m_openOptimizeSection.Run();
            m_isOptimizeSectionOpened = true;
        }

        public void CloseOptimizeSection()
        {
            StopOptimizeSectionAnimation();
            m_closeOptimizeSection.Run();
            m_isOptimizeSectionOpened = false;
        }

        /// <summary>
        /// Stops any running animations and detaches the handlers, so none of them fire against
        /// this destroyed component.
        /// </summary>
        private void OnDestroy()
        {
            StopMainPanelAnimation();
            m_openMainPanel.TrackStarted -= OnMainPanelAnimationStarted;
            m_closeMainPanel.TrackEnded -= OnClosedMainPanel;
            StopOptimizeSectionAnimation();
            m_openOptimizeSection.TrackStarted -= OnOptimizeSectionAnimationStarted;
            m_closeOptimizeSection.TrackEnded -= OnClosedOptimizeSection;
        }

        private void StopMainPanelAnimation()
        {
            // The null-conditional calls let this run even when the animations have not been
            // created yet.
            m_openMainPanel?.Stop();
            m_closeMainPanel?.Stop();
        }

        private void StopOptimizeSectionAnimation()
        {
            m_openOptimizeSection?.Stop();
            m_closeOptimizeSection?.Stop();
        }

        private void OnOptimizeSectionAnimationStarted(UIAnimation p_obj, int p_i)
        {
            m_optimizeSection.gameObject.SetActive(true);
        }

        private void OnClosedOptimizeSection(UIAnimation p_obj, int p_i)
        {
            m_optimizeSection.gameObject.SetActive(false);
        }

        private void OnMainPanelAnimationStarted(UIAnimation p_obj, int p_i)
        {
            m_mainPanel.gameObject.SetActive(true);
        }

        private void OnClosedMainPanel(UIAnimation p_obj, int p_i)
        {
            m_mainPanel.gameObject.SetActive(false);
        }

        /// <summary>
        /// Moves anchoredPosition through UIAnimation.ChangePosition from its current value to
        /// p_maxSize when opening or to p_minSize when closing.
        /// </summary>
        private Vector2AnimationInfo CreateWaveAnimation(UIAnimation.Parameters p_parameters, RectTransform p_rect, bool p_open, Vector2 p_minSize, Vector2 p_maxSize)
        {
            return new Vector2AnimationInfo(p_rect.anchoredPosition, p_open ? p_maxSize : p_minSize, 0.2f, AnimationInfo<object, Vector2>.EaseLinear, p_parameters.animation.CreateCallback<Vector2>(UIAnimation.ChangePosition, p_parameters.track), p_rect);
        }

        /// <summary>
        /// Animates sizeDelta.y through UIAnimation.ChangeYSize from its current value to p_value;
        /// a p_value of 0 collapses the section.
        /// </summary>
        private FloatAnimationInfo CreateExpendAnimation(UIAnimation.Parameters p_parameters, RectTransform p_rect, float p_value)
        {
            return new FloatAnimationInfo(p_rect.sizeDelta.y, p_value, 0.2f, AnimationInfo<object, float>.EaseLinear, p_parameters.animation.CreateCallback<float>(UIAnimation.ChangeYSize, p_parameters.track), p_rect);
        }
    }
}
