/*
 * Slides a panel to an open position, then after a serialized delay slides it back. Awake builds
 * two animations, each with one track that moves the panel's anchored position to a fixed target
 * over 0.2 seconds. RunAnimation cancels any pending close and both running animations before
 * opening again, so repeated calls restart the whole sequence.
 */
using Battlehub.Utils;
using GARTATRO.RuntimeEditor;
using System.Collections;
using UnityEngine;

namespace XRTwin
{
    public class ScreenShotAnimation : MonoBehaviour
    {
        [SerializeField]
        private RectTransform m_panel;

        private UIAnimation m_openNotification;
        private UIAnimation m_closeNotification;
        /// <summary>
        /// Used as anchored-position targets for the closed and open states.
        /// </summary>
        private static readonly Vector2 MinSize = new Vector2(10.0f, -52.0f);
        private static readonly Vector2 MaxSize = new Vector2(10f, 10f);

        [SerializeField]
        private float m_closeDuration;

        IEnumerator m_coroutine;
        private RectTransform m_sceneRegion;

        private void Awake()
        {
            m_openNotification = new UIAnimation();
            m_closeNotification = new UIAnimation();

            m_openNotification.AddTrack(p_parameters => CreateWaveAnimation(p_parameters, m_panel, true));
            m_closeNotification.AddTrack(p_parameters => CreateWaveAnimation(p_parameters, m_panel, false));

        }

        void OnDestroy()
        {
            StopAnimation();
        }

        void StopAnimation()
        {
            m_openNotification?.Stop();
            m_closeNotification?.Stop();
        }

        public void RunAnimation()
        {
            // Stops the delay of an earlier run so it cannot close the new opening early.
            if (m_coroutine != null)
            {
                StopCoroutine(m_coroutine);
            }

            StopAnimation();

            m_openNotification.Run();

            m_coroutine = CloseNotification();
            StartCoroutine(m_coroutine);
        }

        private IEnumerator CloseNotification()
        {
            yield return new WaitForSeconds(m_closeDuration);

            m_closeNotification.Run();
        }

        private Vector2AnimationInfo CreateWaveAnimation(UIAnimation.Parameters p_parameters, RectTransform p_rect, bool p_open)
        {
            // The slide starts from the panel's anchored position at the time this is called and
            // ends at the open or closed target.
            return new Vector2AnimationInfo(
                p_rect.anchoredPosition,
                p_open ? MaxSize : MinSize,
                0.2f,
                AnimationInfo<object, Vector2>.EaseLinear,
                p_parameters.animation.CreateCallback<Vector2>(
                    UIAnimation.ChangePosition, p_parameters.track),
                p_rect);
        }
    }
}
