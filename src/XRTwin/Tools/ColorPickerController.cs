/*
 * Samples the color under the mouse while the color-pick tool is active. When ToolsController
 * switches to this tool, it captures the displayed camera and allocates screen-sized textures;
 * switching to any other tool destroys them. While picking, each frame either ends on a primary
 * pointer press, which raises ColorPicked and returns to selection, or starts a coroutine that
 * reads one pixel at the end of the frame. ColorChanged is raised when that pixel differs from the
 * last sample. Inside the camera's viewport the pixel comes from a re-render with a replacement
 * shader; elsewhere it is read from the active render target.
 */
using Battlehub.RTCommon;
using System;
using System.Collections;
using UnityEngine;

namespace XRTwin.Tools
{
    /// <summary>
    /// Handle the picking of a color with the color picker tool
    /// </summary>
    public class ColorPickerController : MonoBehaviour, IInteractiveTool
    {
        /// <summary>
        /// Tool handled by this controller
        /// </summary>
        public InteractiveTool Tool => InteractiveTool.PICKCOLOR;

        [SerializeField]
        private ToolsController m_toolsController;

        [SerializeField]
        private XRApplication m_application;

        /// <summary>
        /// The camera uses this as a replacement shader, keyed on the RenderType tag, during the
        /// sampling render.
        /// </summary>
        [SerializeField]
        private Shader m_unlitReplacementShader;

        private Camera m_camera;
        /// <summary>
        /// Gates Update. It is true between Init and Reset.
        /// </summary>
        private bool m_picking;
        private IRTE m_editor;

        private Vector3 m_mousePos;
        private Texture2D m_texture;
        private RenderTexture m_renderTexture;
        /// <summary>
        /// The last color reported. ColorChanged fires only when a new sample differs from it.
        /// </summary>
        private Color m_currentColor;

        /// <summary>
        /// Event raised when the current color (picked) changes
        /// </summary>
        public event Action<Color> ColorChanged;

        public event Action ColorPicked;

        private void OnEnable()
        {
            m_toolsController.ToolChanged += OnToolChanged;
            m_editor = IOC.Resolve<IRTE>();
            // Registers this instance in the IOC container so other code can resolve it.
            IOC.Register(this);
        }

        private void OnDisable()
        {
            m_toolsController.ToolChanged -= OnToolChanged;
        }

        private void Update()
        {
            if (!m_picking)
                return;

            m_mousePos = Input.mousePosition;
            // Pointer 0 is the primary button, and a press on it confirms the current color.
            if (m_editor.Input.GetPointerDown(0))
            {
                ColorPicked?.Invoke();

                EndPick();
            }
            else
            {
                // The coroutine is started by name on each frame while picking, and the sample
                // itself is taken in GetColor after the frame has rendered.
                StartCoroutine("GetColor");
            }
        }

        /// <summary>
        /// Event handler when the tool change
        /// </summary>
        /// <param name="p_tool">New tool</param>
        private void OnToolChanged(InteractiveTool p_tool)
        {
            if (p_tool == Tool)
            {
                Init();
            }
            else
            {
                Reset();
            }
        }

        /// <summary>
        /// Initialize the controller, should be called when we enter the color picker tool
        /// </summary>
        private void Init()
        {
            m_camera = m_application.SceneCameraManager.CameraSelector.DisplayedCamera.Camera;
            m_picking = true;
            // Both textures are sized to the screen at the moment the tool is entered. A later
            // resolution change takes effect only at the next Init. Only pixel (0,0) of m_texture
            // is ever written.
            m_texture = new Texture2D(Screen.width, Screen.height, TextureFormat.RGB24, false);
            m_renderTexture = new RenderTexture(Screen.width, Screen.height, 24);
        }

        /// <summary>
        /// Exit the tool and go back to the normal selection
        /// </summary>
        private void EndPick()
        {
            m_toolsController.BackToSelection();
        }

        /// <summary>
        /// Reset the controller, clear all references. Should be called when we exit the color picker tool
        /// </summary>
        private void Reset()
        {
            Destroy(m_texture);
            Destroy(m_renderTexture);

            m_picking = false;
            m_camera = null;
        }

        private IEnumerator GetColor()
        {
            // Waiting for the end of the frame ensures rendering has finished, so ReadPixels sees
            // the completed frame.
            yield return new WaitForEndOfFrame();

            if (m_camera != null)
            {
                // Clamping keeps the 1x1 read rectangle on screen. For example, on a 1920x1080
                // screen a mouse at (1925.4, -3) becomes (1919, 0), which floors to pixel (1919,
                // 0).
                m_mousePos.x = Mathf.Clamp(m_mousePos.x, 0, Screen.width - 1);
                m_mousePos.y = Mathf.Clamp(m_mousePos.y, 0, Screen.height - 1);

                Color _color;
                if (IsMouseInsideViewport())
                {
                    // The original rendering path and target texture are saved so they can be
                    // restored after the sampling render.
                    RenderingPath _renderingPath = m_camera.renderingPath;
                    RenderTexture _targetTexture = m_camera.targetTexture;
                    // The camera renders with the Forward path and the replacement shader into
                    // m_renderTexture. That texture is then made active so ReadPixels reads from
                    // it.
                    m_camera.renderingPath = RenderingPath.Forward;
                    m_camera.SetReplacementShader(m_unlitReplacementShader, "RenderType");
                    m_camera.targetTexture = m_renderTexture;
                    m_camera.Render();
                    RenderTexture.active = m_renderTexture;
                    m_texture.ReadPixels(
                        new Rect(Mathf.FloorToInt(m_mousePos.x), Mathf.FloorToInt(m_mousePos.y), 1, 1),
                        0,
                        0);
                    _color = m_texture.GetPixel(0, 0);

                    // Restores the camera's state and clears RenderTexture.active, so later
                    // rendering and reads go to their usual targets.
                    m_camera.targetTexture = _targetTexture;
                    m_camera.renderingPath = _renderingPath;
                    m_camera.ResetReplacementShader();
                    RenderTexture.active = null;
                }
                else
                {
                    // Outside the viewport there is no re-render. ReadPixels reads the active
                    // render target, which is the screen when RenderTexture.active is null.
                    m_texture.ReadPixels(
                        new Rect(Mathf.FloorToInt(m_mousePos.x), Mathf.FloorToInt(m_mousePos.y), 1, 1),
                        0,
                        0);
                    _color = m_texture.GetPixel(0, 0);
                }

                if (_color != m_currentColor)
                {
                    m_currentColor = _color;
                    ColorChanged?.Invoke(m_currentColor);
                }
            }
        }

        private bool IsMouseInsideViewport()
        {
            Vector3 _pos = m_camera.ScreenToViewportPoint(m_mousePos);
            // Viewport coordinates run from 0 to 1 across the camera's rect, with both bounds
            // inclusive. For example, with the camera covering the left half of a 1920-wide
            // screen, x = 1400 maps to about 1.46, which is outside.
            return _pos.x >= 0 && _pos.x <= 1 && _pos.y >= 0 && _pos.y <= 1;
        }

        #region IToolListener

        public void OnDesignEntered()
        {
            //Not needed in this implementation
        }

        public void OnDesignExited()
        {
            // Leaving design mode drops the tool and returns to selection.
            m_toolsController.BackToSelection();
        }

        public void OnSimulationEntered()
        {
            //Not needed in this implementation
        }

        public void OnSimulationExited()
        {
            //Not needed in this implementation
        }

        #endregion IToolListener
    }
}
