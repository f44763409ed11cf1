/*
 * Gives feedback for screenshots: a white flash that fades out when a capture starts, and a
 * sliding panel showing the file name when a file is saved. Saved events come from both the
 * screenshot controller and the physics manager's screener, and both store the path. The button
 * reads that path when clicked to open its folder. Each capture restarts the flash coroutine.
 */
using Interact.Simulation;
using System.Collections;
using System.IO;
using System.Windows.Forms;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace XRTwin
{
    public class ScreenShotNotification : MonoBehaviour
    {
        [SerializeField]
        private ScreenShotAnimation m_screenShotAnimation;

        [SerializeField]
        private UnityEngine.UI.Button m_review;

        [SerializeField]
        private TextMeshProUGUI m_label;

        [SerializeField]
        public float m_flashTime;

        [SerializeField]
        protected Image m_flashImage;

        private string m_filePath;

        IEnumerator m_flashing;

        private void OnEnable()
        {
            // Hidden on enable so the flash appears only after a capture starts.
            m_flashImage.enabled = false;
        }

        private void Start()
        {
            ScreenshotController.CaptureStarted += OnCaptureStarted;
            ScreenshotController.CaptureSaved += OnCaptureSaved;

            InteractPhysicsManager.Instance.Screener.ScreenshotSaved += OnCaptureSaved;

            // Reads m_filePath at click time, so the button opens the last saved screenshot.
            m_review.onClick.AddListener(delegate { OpenFolder(m_filePath); });
        }

        private void OnDestroy()
        {
            ScreenshotController.CaptureStarted -= OnCaptureStarted;
            ScreenshotController.CaptureSaved -= OnCaptureSaved;

            // Unity's null check skips the screener when the manager instance is already gone.
            if (InteractPhysicsManager.Instance)
            {
                InteractPhysicsManager.Instance.Screener.ScreenshotSaved -= OnCaptureSaved;
            }

            m_review.onClick.RemoveAllListeners();
        }

        private void OnCaptureStarted()
        {
            // Stops a fade still running so two coroutines never write the alpha at once; the
            // flash then restarts at full white.
            if (m_flashing != null)
            {
                StopCoroutine(m_flashing);
            }

            m_flashImage.color = Color.white;
            m_flashImage.enabled = true;

            m_flashing = FlashCoroutine();
            StartCoroutine(m_flashing);
        }

        private void OnCaptureSaved(string p_filePath)
        {
            // The label shows the file name and OpenFolder needs File.Exists to be true.
            m_filePath = p_filePath;
            m_label.text = Path.GetFileName(p_filePath);
            m_screenShotAnimation.RunAnimation();
        }

        private void OpenFolder(string p_filePath)
        {
            // Nothing happens when the path is null, empty or no longer exists, since File.Exists
            // is false for those.
            if (File.Exists(p_filePath))
            {
                FileInfo l_info = new FileInfo(p_filePath);

                // Opens the folder that contains the file in Explorer through the shell.
                System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo("explorer.exe")
                {
                    WindowStyle = System.Diagnostics.ProcessWindowStyle.Normal,
                    UseShellExecute = true,
                    FileName = l_info.Directory.FullName,
                    Verb = "open",
                });

                //Selecting the screenshot in the folder
                SendKeys.SendWait(l_info.Name);
            }
        }
        /// <summary>
        /// Fades the alpha from 1 to 0 over m_flashTime seconds. Worked: with m_flashTime 0.5,
        /// after 0.25 s t is 0.5 and alpha is 0.5. Once past 0.5 s, t is clamped to 1, alpha
        /// becomes 0 and the image is hidden.
        /// </summary>
        private IEnumerator FlashCoroutine()
        {
            //Wait for the end of the frame before fading out the flash.
            yield return new WaitForEndOfFrame();

            bool l_done = false;
            float l_startTime = Time.time;

            while (!l_done)
            {
                Color l_currentColor = m_flashImage.color;

                float l_timeAtT = Time.time - l_startTime;

                l_timeAtT /= m_flashTime;

                if (l_timeAtT > 1)
                {
                    l_timeAtT = 1;
                    l_done = true;
                    // Cleared so the next OnCaptureStarted does not try to stop a coroutine that
                    // has finished.
                    m_flashing = null;
                    m_flashImage.enabled = false;
                }

                l_currentColor.a = Mathf.Lerp(1, 0, l_timeAtT);

                m_flashImage.color = l_currentColor;

                yield return null;
            }
        }
    }
}
