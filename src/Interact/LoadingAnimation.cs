/*
 * Shows a loading indicator: the Status text followed by one, two or three dots cycling every 0.6
 * seconds, plus a child logo image that spins. Start looks up children named "Text" and "Logo", so
 * both must exist before Update runs.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Interact
{
    public class LoadingAnimation : MonoBehaviour
    {
        [SerializeField]
        private string m_status;

        public string Status
        {
            get => m_status;
            set => m_status = value;
        }

        private Text m_text;
        private Image m_logo;
        private float m_counter = 0F;

        void Start()
        {
            m_text = transform.Find("Text").GetComponent<Text>();
            m_logo = transform.Find("Logo").GetComponent<Image>();
        }

        void Update()
        {
            m_counter += Time.deltaTime;
            // Example: 0.5 seconds after start the counter maps to 0.5, which is above 0.4, so
            // three dots are shown.
            float repeat_counter = Mathf.Repeat(m_counter, .6F);

            string dots;
            if (repeat_counter <= .2F)
            {
                dots = ".";
            }
            else if (repeat_counter <= .4F)
            {
                dots = "..";
            }
            else
            {
                dots = "...";
            }

            m_text.text = m_status + dots;

            // The logo cycle lasts 1.5 seconds: one full turn, eased by the 0.9 power, over the
            // first second, then a 0.5 second pause near its starting angle.
            float time_repeat = Mathf.Repeat(Time.time, 1.5F);
            if (time_repeat < 1)
            {
                m_logo.transform.localRotation = Quaternion.Euler(0, 0, -360 * Mathf.Pow(time_repeat, 0.9f));
            }
        }
    }
}
