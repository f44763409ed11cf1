/*
 * Every frame, even in edit mode, places a UI Text on a circle around its parent's origin, with
 * radius m_offsetPosition and angle m_offsetRotation in degrees. In play mode it also writes
 * m_alpha into the text color's alpha, and enabling or disabling sets that alpha to zero.
 */
using UnityEngine;
using UnityEngine.Serialization;
using UnityEngine.UI;

namespace Interact.Immersion
{
    [ExecuteInEditMode]
    public class TooltipManager : MonoBehaviour
    {
        public float m_timeBeforeAppearance = 2.0f;
        [FormerlySerializedAs("offsetPosition")]
        public float m_offsetPosition;
        [FormerlySerializedAs("offsetRotation")]
        public float m_offsetRotation;

        float m_alpha = 1.0f;
        Text m_tooltipText;
        Color m_tooltipColor = new Color();
        System.Diagnostics.Stopwatch m_vTimer;

        public void Awake()
        {
            m_tooltipText = GetComponent<Text>();
        }

        void OnEnable()
        {
            // Caching the Text's own color keeps its RGB, so the later writes change only the
            // alpha.
            m_tooltipColor = m_tooltipText.color;

            if(Application.isPlaying)
            {
                m_alpha = 0.0f;
                m_tooltipColor.a = m_alpha;
                m_tooltipText.color = m_tooltipColor;
            }
        }

        public void Update()
        {
            // Polar to local position: an offset of 0.1 at 90 degrees gives about (0, 0.1, 0).
            transform.localPosition = new Vector3(m_offsetPosition* Mathf.Cos(m_offsetRotation * Mathf.Deg2Rad), m_offsetPosition* Mathf.Sin(m_offsetRotation * Mathf.Deg2Rad), 0);

            if(Application.isPlaying)
            {
                m_tooltipColor.a = m_alpha;
                m_tooltipText.color = m_tooltipColor;
            }
        }

        void OnDisable()
        {
            if(Application.isPlaying)
            {
                m_alpha = 0.0f;
                m_tooltipColor.a = m_alpha;
                m_tooltipText.color = m_tooltipColor;
            }
        }
    }
}
