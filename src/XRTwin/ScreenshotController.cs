/*
 * Saves the current viewport as a PNG in the open project's screenshots folder when the
 * "screenshot" command is executed. Start registers this handler and subscribes to viewport spawn
 * and destroy events, which set or clear the viewport that TakeScreenshot reads. OnDestroy undoes
 * each registration. Static events announce when a capture starts and the path it was saved to.
 */
using System.IO;
using GARTATRO.RuntimeEditor;
using UnityEngine;
using GARTATRO.Tools;
using XRTwin.AppLogic.Scene.Cameras;
using Zenject;

namespace XRTwin
{
    public class ScreenshotController : MonoBehaviour, ICommandHandler, IInteractiveTool
    {
        private const string SCREENSHOT_CMD = "screenshot";

        [Header("XR Twin settings")]
        [SerializeField]
        private XRApplication m_application;
        [SerializeField]
        private XRTwinProjectManager m_xrProject;
        [SerializeField]
        private ViewportController m_viewportController;

        private Camera m_currentCamera;
        private IViewport m_currentViewport;

        /// <summary>
        /// Static, so listeners get captures from any instance; CaptureSaved carries the full file
        /// path.
        /// </summary>
        public static event System.Action CaptureStarted;
        public static event System.Action<string> CaptureSaved;
        
        public InteractiveTool Tool { get { return InteractiveTool.SCREENSHOT; } }
        
        public string[] Commands { get { return new[] { SCREENSHOT_CMD }; } }

        private void Start()
        {
            m_currentCamera = null;
            m_application.SceneCameraManager.CameraSelector.DisplayedCameraChanged += OnDisplayedCameraChanged;   
            m_application.RegisterHandler(this);
            
            m_viewportController.ViewportSpawned += OnViewportSpawned;
            m_viewportController.ViewportDestroyed += OnViewportDestroyed;
        }

        private void OnDestroy()
        {
            m_application.UnregisterHandler(this);
            m_application.SceneCameraManager.CameraSelector.DisplayedCameraChanged -= OnDisplayedCameraChanged; 
            
            m_viewportController.ViewportSpawned -= OnViewportSpawned;
            m_viewportController.ViewportDestroyed -= OnViewportDestroyed;
        }

        /// <summary>
        /// Every menu validation request is accepted.
        /// </summary>
        public bool Validate(MenuItemValidationArgs p_args)
        {
            return true;
        }

        public void Execute(string p_cmd)
        {
            if(p_cmd == SCREENSHOT_CMD)
            {
                TakeScreenshot();
            }
        }
        
        private void TakeScreenshot()
        {
            // With no spawned viewport, nothing is captured and neither event is raised.
            if (m_currentViewport == null)
            {
                return;
            }
        

            // Names have one-second resolution, so two captures within the same second resolve to
            // the same path.
            string filename = System.DateTime.Now.ToString("yyyy-MM-dd-HH-mm-ss") + ".png";
            string path = Path.Combine(m_xrProject.CurrentProject.ScreenshotsPath, filename);

            CaptureStarted?.Invoke();
            // The texture is sized to the full screen, whatever the viewport's own size.
            Texture2D l_texture = m_currentViewport.GetTexture(Screen.width, Screen.height);
            Texture2DUtils.SaveTextureAsFile(l_texture, path);
            // The Texture2D returned for each capture is destroyed right after it is written to
            // disk.
            Destroy(l_texture);
            CaptureSaved?.Invoke(path);
        }

        /// <summary>
        /// Only the most recently spawned viewport is kept; a destroy event clears it, whichever
        /// viewport was destroyed.
        /// </summary>
        private void OnViewportSpawned(IViewport p_viewport)
        {
            m_currentViewport = p_viewport;
        }

        private void OnViewportDestroyed()
        {
            m_currentViewport = null;
        }
        
        private void OnDisplayedCameraChanged(CameraData p_cameraData)
        {
            m_currentCamera = p_cameraData.Camera;
        }

        public void OnDesignEntered() {}

        public void OnDesignExited() {}

        public void OnSimulationEntered() {}

        public void OnSimulationExited() {}
    }
}
