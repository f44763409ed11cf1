/*
 * Shows an activity's HRN score and risk label on backgrounds coloured by score band, and packs
 * the same values into a KeysComponent.ActivityScore. HrnScore and RiskScore are set from outside.
 * Start draws only once, so SetUI must be called again after they change.
 */
using UnityEngine;
using UnityEngine.UI;

namespace XRTwin
{
    public class ActivityScore : MonoBehaviour
    {
        [Header("UI Elements")]
        [SerializeField] private Text m_hrnText;
        [SerializeField] private Text m_riskText;
        [SerializeField] private Image m_hrnBackground;
        [SerializeField] private Image m_riskBackground;

        [Header("color")]
        public Color m_backgroundColor;

        public float HrnScore { get; set; }
        public string RiskScore { get; set; }

        private void Start()
        {
            SetUI();
        }

        public void SetUI()
        {
            // A score of zero counts as unrated and is shown red here, while ToColor maps zero to
            // white for the packed score.
            if (HrnScore == 0)
            {
                m_hrnText.text = "Unrated";
                m_riskText.text = "Unrated Risk";
                m_hrnBackground.color = Color.red;
            }
            else
            {
                m_hrnText.text = HrnScore.ToString();
                m_riskText.text = RiskScore;
                m_hrnBackground.color = ToColor(HrnScore);
            }

            // The risk background always copies the HRN background colour.
            m_riskBackground.color = m_hrnBackground.color;
        }

        public KeysComponent.ActivityScore HandleComputActivity()
        {
            return new KeysComponent.ActivityScore()
            {
                m_hrn = HrnScore,
                m_risk = RiskScore,
                m_backgroundColor = ToColor(HrnScore)
            };
        }
        /// <summary>
        /// The bands are: 0 is white, (0,10] is yellow, (10,100] is orange, and anything above 100
        /// or below 0 is red. For example, 7 gives yellow and 150 gives red.
        /// </summary>
        public Color ToColor(float p_score)
        {
            if (p_score == 0)
            {
                return Color.white;
            }

            if ((0 < p_score) && (p_score <= 10))
            {
                return Color.yellow;
            }

            if ((10 < p_score) && (p_score <= 100))
            {
                return new Color(1f, 0.65f, 0f);
            }

            return Color.red;
        }
    }
}
