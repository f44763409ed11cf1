/*
 * Shows or hides a hand visual depending on how far the tracking palm is from the skeleton palm,
 * with a hysteresis band around the threshold so it does not flicker near the boundary. Start
 * looks up the OpenXR hand device once when hand tracking is enabled. Each Update then refreshes
 * the tracked state and toggles the visual only when hand tracking is off or the device reports
 * tracking.
 */
using Interact.XdeExtension;
using UnityEngine;
using UnityEngine.Serialization;

namespace Interact.Immersion.Avatar
{
    public class HandDistanceVisualizer : MonoBehaviour
    {
        [SerializeField] private GameObject m_handVisualizer = null;
        [SerializeField] private Transform m_trackingPalm = null;
        [SerializeField] private Transform m_skeletonPalm = null;
        [SerializeField] private bool m_usingHandTracking = false;
        [SerializeField] private GameObject m_deviceHand = null;        

        [SerializeField, Range(0f, 1f)] private float m_distanceThreshold = 0.2f;
        [SerializeField, HideInInspector] private float m_hysteresis = 0.03f;

        private XdeOpenXRHandDevice m_openXRHandDevice = null;
        /// <summary>
        /// Stays false if Start found no device, so with m_usingHandTracking set the visual is then
        /// never toggled.
        /// </summary>
        private bool m_isHandTrackingActive = false;
        private void Start()
        {
            if (m_usingHandTracking && m_deviceHand != null)
            {
                m_openXRHandDevice = m_deviceHand.GetComponent<XdeOpenXRHandDevice>();
            }
        }

        private void Update()
        {
            if (m_openXRHandDevice != null)
            {
                m_isHandTrackingActive = m_openXRHandDevice.IsTracked;
            }

            // Both palm transforms must be assigned, or this throws every frame.
            var distance = Vector3.Distance(m_trackingPalm.position, m_skeletonPalm.position);

            if (!m_usingHandTracking || m_usingHandTracking && m_isHandTrackingActive)
            {
                if (m_handVisualizer.gameObject.activeSelf)
                {
                    // Example with threshold 0.2 and hysteresis 0.03: hide below 0.17, show above
                    // 0.23, and keep the current state between the two.
                    if (distance < m_distanceThreshold - m_hysteresis)
                        m_handVisualizer.gameObject.SetActive(false);
                }
                else
                {
                    if (distance > m_distanceThreshold + m_hysteresis)
                        m_handVisualizer.gameObject.SetActive(true);
                }
            }
        }
    }
}
