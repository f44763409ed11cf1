/*
 * Mirrors a camera's target texture into a UI RawImage. While copying is on, a command buffer that
 * runs after everything else the camera renders blits targetTexture into a screen-sized
 * RenderTexture, which the image displays. EnableCommandBuffer and DisableCommandBuffer must
 * alternate, and the camera is switched on only while copying. Size changes reported by the
 * ContentSizeEmitter are checked at most once every POLLING_STEP seconds. The buffer and texture
 * are rebuilt when the screen size differs.
 */
using Battlehub.UIControls;
using GARTATRO.RuntimeEditor;
using UnityEngine;
using UnityEngine.Rendering;
using UnityEngine.UI;

namespace XRTwin
{
    [RequireComponent(typeof(Camera))]
    public class CopyCamera : MonoBehaviour
    {
        /// <summary>
        /// Minimum number of seconds between size checks in TryResize.
        /// </summary>
        private const float POLLING_STEP = 0.5f;

        [SerializeField]
        private ContentSizeEmitter m_sizeEmitter;

        private Camera m_camera;
        private bool m_isCopying;
        private RawImage m_image;
        private CommandBuffer m_cmdBuffer;

        private float m_lastPollTime;

        private int m_screenWidth;
        private int m_screenHeight;

        public RawImage Image {
            get {
                return m_image;
            }
        }

        void Awake()
        {
            m_camera = GetComponent<Camera>();
            m_isCopying = false;
            m_image = null;
            m_cmdBuffer = null;

            // -1 marks that no screen size has been captured yet.
            m_screenWidth = -1;
            m_screenHeight = -1;
        }

        void OnEnable()
        {
            // Keeps a re-enabled component from rendering while no copy is active.
            m_camera.enabled = m_isCopying;
        }

        public void EnableCommandBuffer(RawImage p_output)
        {
            if(m_isCopying) {
                Debug.LogError("[" + GetType().Name + "] Already enabled");
                return;
            }

            // The size must be captured before CreateCommandBuffer, which sizes the copy texture
            // from these fields.
            m_screenWidth = Screen.width;
            m_screenHeight = Screen.height;

            m_lastPollTime = Time.time;

            // p_output must not be null, because CreateCommandBuffer writes to it straight away.
            m_image = p_output;
            CreateCommandBuffer();
            m_isCopying = true;
            m_camera.enabled = m_isCopying;

            m_sizeEmitter.DimensionsChanged += TryResize;
        }

        public void DisableCommandBuffer()
        {
            if(!m_isCopying) {
                Debug.LogWarning("[" + GetType().Name + "] Not enabled");
                return;
            }

            m_sizeEmitter.DimensionsChanged -= TryResize;

            m_camera.RemoveAllCommandBuffers();
            // ReleaseCopy finds the old texture through m_image, so the image reference is cleared
            // only afterwards.
            ReleaseCopy();

            m_image.color = Color.clear;
            m_image.texture = null;
            m_image = null;

            m_isCopying = false;
            m_camera.enabled = m_isCopying;
        }

        private void CreateCommandBuffer(bool p_clean = false)
        {
            // A rebuild frees the old buffer and texture first, while the old texture is still
            // assigned to the image where ReleaseCopy looks for it.
            if(p_clean) {
                m_camera.RemoveAllCommandBuffers();
                ReleaseCopy();
            }

            RenderTexture copyTexture = new RenderTexture(m_screenWidth, m_screenHeight, 32, RenderTextureFormat.ARGB32);

            m_cmdBuffer = new CommandBuffer();
            m_cmdBuffer.name = "CopyCamera";
            m_cmdBuffer.Blit(m_camera.targetTexture, copyTexture);

            m_camera.AddCommandBuffer(CameraEvent.AfterEverything, m_cmdBuffer);

            m_image.color = Color.white;
            m_image.texture = copyTexture;
            // Only the width follows the screen. The image keeps its existing height.
            m_image.GetComponent<RectTransform>().sizeDelta = new Vector2(m_screenWidth, m_image.rectTransform.sizeDelta.y);
        }

        private void ReleaseCopy()
        {
            if(m_cmdBuffer != null) {
                m_cmdBuffer.Release();
                m_cmdBuffer = null;
            }
            RenderTexture oldTexture = m_image != null ? m_image.texture as RenderTexture : null;
            if(oldTexture != null) {
                oldTexture.Release();
                // Release frees the texture's GPU memory, and Destroy removes the texture object
                // itself.
                Destroy(oldTexture);
            }
        }

        private void RecheckSize()
        {
            TryResize(null);
        }

        public void TryResize(RectTransform p_rt)
        {
            // Runs only while copying and at most once per POLLING_STEP; an event inside that
            // interval schedules a later check. The buffer is rebuilt only if the screen size
            // really differs.
            if(m_isCopying && Time.time <= m_lastPollTime + POLLING_STEP) {
                // Example: the last check ran at 10.0 s and an event arrives at 10.3 s. Since 10.3
                // ≤ 10.5, a recheck is scheduled for 10.8 s, which passes the interval test and
                // compares sizes. Further events before then add no second invocation.
                if(!IsInvoking(nameof(RecheckSize))) {
                    Invoke(nameof(RecheckSize), POLLING_STEP);
                }
            } else if(m_isCopying) {
                m_lastPollTime = Time.time;

                if(Screen.width != m_screenWidth || Screen.height != m_screenHeight) {
                    Debug.Log("[" + GetType().Name + "] Resize detected, recreate copy command buffer");

                    m_screenWidth = Screen.width;
                    m_screenHeight = Screen.height;

                    CreateCommandBuffer(true);
                }
            }
        }
    }
}
