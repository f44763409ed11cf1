/*
 * Unity component that keeps a timeline label's start and duration in public fields and exposes
 * its inspector-assigned text field and background RectTransform.
 */
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace XRTwin
{
    public class TimelineLabel : MonoBehaviour
    {
        public float m_Start;
        public float m_Duration;

        [SerializeField] TMP_InputField m_textField;
        public TMP_InputField TextField
        {
            get => m_textField;
        }


        [SerializeField] RectTransform m_background;
        public RectTransform Background
        {
            get => m_background;
        }
    }

}
