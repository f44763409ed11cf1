using System;
using System.IO;
using UnityEngine;

namespace Interact.RuntimeTools
{
    public class Screener
    {
        #region Members

        /// <summary>
        /// Folder to save the screenshots to.
        /// </summary>
        string m_folderPath;

        #endregion
        #region Events

        /// <summary>
        /// Invoked when a screenshot is taken and saved.
        /// </summary>
        public event Action<string> ScreenshotSaved;

        #endregion
        #region Properties

        /// <summary>
        /// The folder path to save the screenshots to.
        /// </summary>
        public string FolderPath
        {
            get => m_folderPath;
            set
            {
                // Relative paths are ignored without any error, and the previous folder is kept.
                if (Path.IsPathRooted(value))
                {
                    m_folderPath = value;
                }
            }
        }
        #endregion

        #region Constructor
        
        public Screener()
        {
            // Default folder path to Assets/Screenshots
            m_folderPath = Path.Combine(Application.dataPath, "Screenshots");
        }
        #endregion

        #region Public Functions

        /// <summary>
        /// Takes a screenshot from the given camera and saves it to a file.
        /// </summary>
        /// <param name="p_camera">The camera to take the screenshot from.</param>
        /// <param name="p_flash">The camera flash component used for the visual feedback (optional).</param>
        /// <param name="p_name">The name of the screenshot file (optional).</param>
        public void TakeScreenshot(Camera p_camera, CameraFlash p_flash = null, string p_name = "")
        {
            // Get texture from camera.
            Texture2D screenshot = CameraToTexture(p_camera);

            // Save the screenshot.
            string fileName = string.IsNullOrEmpty(p_name) ? GenerateDefaultFileName() : Path.Combine(m_folderPath, p_name);
            // The folder is created if it does not exist yet.
            try
            {
                SaveAsPng(screenshot, fileName);
            }
            finally
            {
                UnityEngine.Object.Destroy(screenshot);
            }

            // Flash to acknowledge the screenshot.
            if (p_flash != null)
            {
                p_flash.Flash();
            }

            // Notify listeners that the screenshot has been saved.
            ScreenshotSaved?.Invoke(fileName);
        }

        #endregion

        #region Private Functions

        /// <summary>
        /// Generates a default file name for the screenshot.
        /// </summary>
        /// <returns>The complete path.</returns>
        string GenerateDefaultFileName()
        {
            // Names have one-second resolution, so two shots in the same second overwrite each
            // other.
            string fileName = "screenshot_" + DateTime.Now.ToString("yyyyMMdd_HHmmss");
            return Path.Combine(m_folderPath, fileName) + ".png";
        }

        /// <summary>
        /// Gets the render texture from camera and converts it to a readable texture.
        /// </summary>
        /// <param name="p_camera">The camera to take the screenshot from.</param>
        /// <returns>The screenshot as a readable Texture2D.</returns>
        Texture2D CameraToTexture(Camera p_camera)
        {
            if (Camera.main != null)
            {
                // Copies the main camera's layers so the capture shows the same objects.
                p_camera.cullingMask = Camera.main.cullingMask;
            }

            // Requires the camera to have a target texture; it reads whatever is already rendered
            // there and does not call Render.
            RenderTexture renderTexture = p_camera.targetTexture;
            RenderTexture.active = renderTexture;

            // The texture is not destroyed here, so each call allocates a new one that the caller
            // owns.
            Texture2D screenshot = new Texture2D(renderTexture.width, renderTexture.height, TextureFormat.ARGB32, false);
            screenshot.ReadPixels(new Rect(0, 0, renderTexture.width, renderTexture.height), 0, 0);
            screenshot.Apply();

            // Restores the active render target so later rendering is not redirected.
            RenderTexture.active = null;

            return screenshot;
        }

        /// <summary>
        /// Saves the screenshot to the specified path as a PNG.
        /// </summary>
        /// <param name="p_texture">The screenshot Texture2D to save.</param>
        /// <param name="p_path">The file path to save the screenshot to.</param>
        void SaveAsPng(Texture2D p_texture, string p_path)
        {
            byte[] bytes = p_texture.EncodeToPNG();
            string directory = Path.GetDirectoryName(p_path);
            if (!string.IsNullOrEmpty(directory))
            {
                Directory.CreateDirectory(directory);
            }
            File.WriteAllBytes(p_path, bytes);
        }
        #endregion
    }
}
