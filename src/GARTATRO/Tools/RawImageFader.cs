/*
 * Fades a RawImage's color through a cyclic list of configured states. Start snaps the image to
 * state 0. Each Fade call advances to the next state, wrapping after the last, and Update then
 * blends from the image's current color to that state's color along the state's curve. FadeEnded
 * is raised when the fade completes. m_speed scales time, so a fade lasts 1/m_speed seconds; for
 * example, 0.5 s at speed 2.
 */
using UnityEngine;
using UnityEngine.UI;

namespace GARTATRO.Tools
{
    [RequireComponent (typeof (RawImage))]
    public class RawImageFader : MonoBehaviour
    {
        [System.Serializable]
        public struct State
        {
            public string name;
            public Color color;
            public AnimationCurve animation;
        }

        public event System.Action FadeEnded;

        [SerializeField]
        private float m_speed;

        [SerializeField]
        private State[] m_states;

        [SerializeField]
        private bool m_fadeOnAwake;

        RawImage m_image;

        bool m_isFading;
        float m_time;
        uint m_currentState;
        Color m_srcColor;
        Color m_dstColor;
        AnimationCurve m_curve;

        // Use this for initialization
        void Start ()
        {
            m_image = GetComponent<RawImage> ();
            m_isFading = false;
            m_time = 0;
            m_srcColor = Color.black;
            m_dstColor = Color.black;
            m_curve = null;
            SetState (0);

            if (m_fadeOnAwake)
                Fade ();
        }

        // Update is called once per frame
        void Update ()
        {
            if (m_isFading)
                FadeColor ();
        }

        /// <summary>
        /// An out-of-range index clamps to the last state, and the color is applied at once with no
        /// fade.
        /// </summary>
        public void SetState (uint p_index)
        {
            m_currentState = System.Math.Min ((uint)m_states.Length - 1, p_index);
            m_image.color = m_states [m_currentState].color;
        }

        public void Fade ()
        {
            m_isFading = true;
            m_time = 0;
            // The index wraps: with three states, a Fade from state 2 targets state 0.
            m_currentState = ++m_currentState % (uint)m_states.Length;
            // Starting from the image's actual color means a fade begun during another fade
            // continues from wherever the earlier one had reached.
            m_srcColor = m_image.color;
            m_dstColor = m_states [m_currentState].color;
            m_curve = m_states [m_currentState].animation;
        }

        void FadeColor ()
        {
            m_time += Time.deltaTime * m_speed;
            // The curve maps normalized time to a blend factor; Color.Lerp clamps that factor to
            // 0..1, so curve values outside that range hold at the end colors.
            var key = m_curve.Evaluate (m_time);
            m_image.color = Color.Lerp (m_srcColor, m_dstColor, key);
            if (m_time >= 1)
                OnFadeEnded ();
        }

        /// <summary>
        /// FadeEnded is raised after m_isFading is cleared, so a handler can call Fade again to
        /// chain the next state, as SplashScreen does.
        /// </summary>
        void OnFadeEnded ()
        {
            m_isFading = false;
            FadeEnded?.Invoke();
        }
    }
}
