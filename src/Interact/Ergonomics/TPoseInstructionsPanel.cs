/*
 * Shows or hides a calibration-failure error object; Start hides it, so it stays hidden until
 * ShowCalibrationFailed is called.
 */
using UnityEngine;

namespace Interact.Ergonomics
{
    public class TPoseInstructionsPanel : MonoBehaviour
    {
        [SerializeField]
        private GameObject m_error;

        void Start()
        {
            HideCalibrationFailed();
        }

        public void ShowCalibrationFailed()
        {
            m_error.SetActive(true);
        }

        public void HideCalibrationFailed()
        {
            m_error.SetActive(false);
        }
    }
}
