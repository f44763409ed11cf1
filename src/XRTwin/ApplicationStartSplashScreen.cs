/*
 * Drives a launch splash screen. Awake loads a text file from
 * Application.dataPath/m_subFolder/m_fileName.txt and shows it together with the first image. Once
 * the user passes that page, by Enter, by Return or by a call to PassRGPD, the second image is
 * shown and the video plays; when the video reaches its end, the start scene is loaded. If the
 * text file is missing, the page is skipped and the video starts straight away.
 */
using System.IO;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Video;
using RalmeTor.Studio;

namespace XRTwin
{
    public class ApplicationStartSplashScreen : MonoBehaviour
    {

        [SerializeField]
        private VideoPlayer m_video;
        [SerializeField]
        private RawImage m_rawImage;
        [SerializeField]
        private Text m_text;
        [SerializeField]
        private string m_subFolder;
        [SerializeField]
        private string m_fileName;
        [SerializeField]
        private Texture[] m_rawImages;

        [SerializeField]
        private GameObject m_passRGPD;

        private bool m_passed;

        void Awake()
        {
            var dataPath = Application.dataPath;
            var readmePath = Path.Combine(dataPath, Path.Combine(m_subFolder, (m_fileName + ".txt")));
            LoadText(readmePath);
        }

        void LoadText(string p_path)
        {
            string[] lines = new string[0];
            if (CheckFile(p_path))
            {
                lines = File.ReadAllLines(p_path);                

                // Lines are appended to whatever text the component already holds; an empty file
                // shows nothing and leaves the page waiting for Enter.
                if (lines != null && lines.Length > 0)
                {
                    foreach (string s in lines)
                    {
                        m_text.text += s + "\n";
                    }

                    m_rawImage.texture = m_rawImages[0];
                }
            }
            else
            {
                PassRGPD();
            }
        }

        private void Update()
        {
            if (Input.GetKeyDown(KeyCode.KeypadEnter) || Input.GetKeyDown(KeyCode.Return))
            {
                PassRGPD();
            }
        }

        public void PassRGPD()
        {
            // m_passed makes the hand-off run once, even if Enter is pressed again during the
            // video. m_rawImages needs at least two entries: index 0 for the text page and index 1
            // for the video.
            if (m_passed)
                return;
            m_passed = true;
            m_passRGPD.SetActive(false);
            m_text.text = string.Empty;
            m_rawImage.texture = m_rawImages[1];
            m_video.Play();
            // When the video reaches its end point, CheckOver loads the start scene.
            m_video.loopPointReached += CheckOver;
        }

        void OnDestroy()
        {
            m_video.loopPointReached -= CheckOver;
        }

        bool CheckFile(string p_path)
        {
            return File.Exists(p_path);
        }
        void CheckOver(VideoPlayer p_vp)
        {
            ApplicationManager.LoadStartScene();
        }
    }
}
