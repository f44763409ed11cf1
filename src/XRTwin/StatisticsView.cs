/*
 * Presents the statistics panel. It holds text fields for FPS, scene and selection counts and
 * physics timings, and toggles the design, simulation and selection sections. It calls
 * StatisticsAnimation to open the main panel and the optimize section. StatisticsController drives
 * it.
 */
using System.Globalization;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace XRTwin
{
    public class StatisticsView : MonoBehaviour
    {
        [SerializeField]
        private StatisticsAnimation m_statisticsAnimation;

        [SerializeField]
        private TMP_Text m_fps;

        [SerializeField]
        private GameObject m_design;

        [Header("Scene")]
        [SerializeField]
        private TMP_Text m_objectCount;
        [SerializeField]
        private TMP_Text m_polygonCount;
        [SerializeField]
        private TMP_Text m_rigidbodyCount;

        [Header("Selection")]
        [SerializeField]
        private GameObject m_selectionBody;
        [SerializeField]
        private TMP_Text m_selectionObjectCount;
        [SerializeField]
        private TMP_Text m_selectionPolygonCount;
        [SerializeField]
        private TMP_Text m_selectionRigidbodyCount;

        [Header("Simulation")]
        [SerializeField]
        private GameObject m_simulation;
        [SerializeField]
        private TMP_Text m_physicsUpdate;
        [SerializeField]
        private TMP_Text m_contactPoints;

        public void DisplayStatistics()
        {
            m_statisticsAnimation.RunMainPanelAnimation();
        }

        /// <summary>
        /// Shows or hides the whole selection block; its text keeps its last values while hidden.
        /// </summary>
        public void DisplaySelection(bool p_value)
        {
            m_selectionBody.SetActive(p_value);
        }

        /// <summary>
        /// True opens the section and false closes it. The controller calls this on each
        /// moving-average event outside the band, so repeated calls with the same value still reach
        /// the animation.
        /// </summary>
        public void DisplayOptimize(bool p_value)
        {
            if (p_value)
            {
                m_statisticsAnimation.OpenOptimizeSection();
                return;
            }
            m_statisticsAnimation.CloseOptimizeSection();
        }

        public void DisplayDesign(bool p_value)
        {
            m_design.SetActive(p_value);
        }

        public void DisplaySimulation(bool p_value)
        {
            m_simulation.SetActive(p_value);
        }

        /// <summary>
        /// "#,0" groups thousands with the current culture's separator: 1234567 shows as 1,234,567
        /// under en-US.
        /// </summary>
        public void UpdateSelectionValues(int p_objectCount, int p_polyCount, int p_rigidbodyCount)
        {
            m_selectionObjectCount.text = p_objectCount.ToString("#,0");
            m_selectionPolygonCount.text = p_polyCount.ToString("#,0");
            m_selectionRigidbodyCount.text = p_rigidbodyCount.ToString("#,0");
        }

        public void UpdateSceneValues(int p_objectCount, int p_polyCount, int p_rigidbodyCount, Color p_color)
        {
            m_objectCount.text = p_objectCount.ToString("#,0");
            m_polygonCount.text = p_polyCount.ToString("#,0");
            m_rigidbodyCount.text = p_rigidbodyCount.ToString("#,0");
        }

        /// <summary>
        /// Invariant culture keeps a dot as the decimal separator whatever the system locale.
        /// </summary>
        public void UpdateFpsValue(double p_value, Color p_color)
        {
            m_fps.text = p_value.ToString(CultureInfo.InvariantCulture);
            m_fps.color = p_color;
        }

        public void UpdateXdePerformances(float p_xsmIntegrate, double p_timeStep, double p_contactPoint, Color p_physicColor)
        {
            // Example: 12.34 and 16 give "12.3  ms / 16  ms". Only the first value is fixed to one
            // decimal; the time step uses default formatting.
            m_physicsUpdate.text = $"{p_xsmIntegrate.ToString("f1", CultureInfo.InvariantCulture)}  ms / {p_timeStep}  ms";
            m_contactPoints.text = p_contactPoint.ToString(CultureInfo.InvariantCulture);
            m_physicsUpdate.color = p_physicColor;
        }
    }
}
