/*
 * Switches the T-pose instructions panel between two views. The normal view shows the left and
 * right controller images; the failure view hides them and shows the calibration-failed panel.
 * Calibrating shows the failure view when trackers are missing and the normal view once all of
 * them are present.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Interact.Ergonomics
{
    public class TPoseInstructionsPanel : MonoBehaviour
    {
        [SerializeField] private Image m_leftControllerImage;
        [SerializeField] private Image m_rightControllerImage;
        [SerializeField] private Image m_calibrationFailedPanel;
        public void ShowCalibrationFailed()
        {
            m_leftControllerImage.gameObject.SetActive(false);
            m_rightControllerImage.gameObject.SetActive(false);
            m_calibrationFailedPanel.gameObject.SetActive(true);
        }

        public void HideCalibrationFailed()
        {
            m_leftControllerImage.gameObject.SetActive(true);
            m_rightControllerImage.gameObject.SetActive(true);
            m_calibrationFailedPanel.gameObject.SetActive(false);
        }
    }
}
