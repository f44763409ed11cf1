// Stand-in for the Unity engine: Camera, with Unity's view and projection maths (camera space looks
// down -z, clip space is OpenGL's) for the screen, viewport and world conversions; nothing is drawn.
using System.Linq;

namespace UnityEngine
{
    public class Camera : Behaviour
    {
        float m_Aspect = -1;

        public float fieldOfView { get; set; } = 60f;
        public float nearClipPlane { get; set; } = 0.3f;
        public float farClipPlane { get; set; } = 1000f;
        public bool orthographic { get; set; }
        public float orthographicSize { get; set; } = 5f;
        public float depth { get; set; }
        public int cullingMask { get; set; } = -1;
        public CameraClearFlags clearFlags { get; set; } = CameraClearFlags.Skybox;
        public Color backgroundColor { get; set; } = new Color(0.19f, 0.3f, 0.47f, 0f);
        public RenderTexture targetTexture { get; set; }
        public DepthTextureMode depthTextureMode { get; set; }
        public RenderingPath renderingPath { get; set; } = RenderingPath.UsePlayerSettings;
        public Rect rect { get; set; } = new Rect(0, 0, 1, 1);
        public int targetDisplay { get; set; }
        public StereoTargetEyeMask stereoTargetEye { get; set; } = StereoTargetEyeMask.Both;
        public Rect pixelRect
        {
            get
            {
                float w = targetTexture != null ? targetTexture.width : Screen.width, h = targetTexture != null ? targetTexture.height : Screen.height;
                return new Rect(rect.x * w, rect.y * h, rect.width * w, rect.height * h);
            }
        }
        public int pixelWidth { get { return (int)pixelRect.width; } }
        public int pixelHeight { get { return (int)pixelRect.height; } }
        public float aspect { get { return m_Aspect > 0 ? m_Aspect : pixelHeight > 0 ? (float)pixelWidth / pixelHeight : 1f; } set { m_Aspect = value; } }
        public void ResetAspect() { m_Aspect = -1; }

        /// <summary>The enabled camera tagged MainCamera.</summary>
        public static Camera main { get { return allCameras.FirstOrDefault(c => c.CompareTag("MainCamera")); } }
        /// <summary>The camera being rendered: none outside rendering.</summary>
        public static Camera current { get; internal set; }
        public static Camera[] allCameras { get { return FindObjectsOfType<Camera>().Where(c => c.enabled).ToArray(); } }
        public static int allCamerasCount { get { return allCameras.Length; } }

        /// <summary>
        /// Render, SetReplacementShader and ResetReplacementShader do nothing here; in Unity,
        /// Render draws the camera into its target on the call, and a replacement shader changes
        /// how later renders draw.
        /// </summary>
        public void Render() { }
        public void SetReplacementShader(Shader shader, string replacementTag) { }
        public void ResetReplacementShader() { }

        // Matrices set by a script replace the computed ones until they are reset.
        Matrix4x4? m_WorldToCamera, m_Projection;
        public void ResetWorldToCameraMatrix() { m_WorldToCamera = null; }
        public void ResetProjectionMatrix() { m_Projection = null; }

        public Matrix4x4 worldToCameraMatrix
        {
            get { return m_WorldToCamera ?? Matrix4x4.Scale(new Vector3(1, 1, -1)) * Matrix4x4.TRS(transform.position, transform.rotation, Vector3.one).inverse; }
            set { m_WorldToCamera = value; }
        }
        public Matrix4x4 cameraToWorldMatrix { get { return worldToCameraMatrix.inverse; } }

        public Matrix4x4 projectionMatrix
        {
            set { m_Projection = value; }
            get
            {
                if (m_Projection.HasValue) return m_Projection.Value;
                float n = nearClipPlane, f = farClipPlane;
                var m = new Matrix4x4();
                if (orthographic)
                {
                    float h = orthographicSize, w = h * aspect;
                    m.m00 = 1 / w; m.m11 = 1 / h; m.m22 = -2 / (f - n); m.m23 = -(f + n) / (f - n); m.m33 = 1;
                }
                else
                {
                    float t = 1 / Mathf.Tan(fieldOfView * Mathf.Deg2Rad / 2);
                    m.m00 = t / aspect; m.m11 = t; m.m22 = -(f + n) / (f - n); m.m23 = -2 * f * n / (f - n); m.m32 = -1;
                }
                return m;
            }
        }

        public Vector3 WorldToViewportPoint(Vector3 position)
        {
            Vector3 v = worldToCameraMatrix.MultiplyPoint3x4(position);
            Vector4 c = projectionMatrix * new Vector4(v.x, v.y, v.z, 1);
            return new Vector3(c.x / c.w * 0.5f + 0.5f, c.y / c.w * 0.5f + 0.5f, -v.z);
        }
        public Vector3 ViewportToScreenPoint(Vector3 p) { Rect r = pixelRect; return new Vector3(r.x + p.x * r.width, r.y + p.y * r.height, p.z); }
        public Vector3 ScreenToViewportPoint(Vector3 p) { Rect r = pixelRect; return new Vector3((p.x - r.x) / r.width, (p.y - r.y) / r.height, p.z); }
        public Vector3 WorldToScreenPoint(Vector3 position) { return ViewportToScreenPoint(WorldToViewportPoint(position)); }

        /// <summary>z is the distance in front of the camera.</summary>
        public Vector3 ViewportToWorldPoint(Vector3 p)
        {
            // This works only from transform, fieldOfView, orthographicSize and aspect, so a
            // worldToCameraMatrix or projectionMatrix set by a script is ignored here, though
            // WorldToViewportPoint uses both; Unity unprojects through the camera's matrices.
            float x = p.x * 2 - 1, y = p.y * 2 - 1, h = orthographic ? orthographicSize : p.z * Mathf.Tan(fieldOfView * Mathf.Deg2Rad / 2);
            return transform.position + transform.rotation * new Vector3(x * h * aspect, y * h, p.z);
        }
        public Vector3 ScreenToWorldPoint(Vector3 position) { return ViewportToWorldPoint(ScreenToViewportPoint(position)); }

        /// <summary>From the near plane, through the point.</summary>
        public Ray ViewportPointToRay(Vector3 p)
        {
            Vector3 origin = ViewportToWorldPoint(new Vector3(p.x, p.y, nearClipPlane));
            return new Ray(origin, orthographic ? transform.forward : (origin - transform.position).normalized);
        }
        public Ray ScreenPointToRay(Vector3 position) { return ViewportPointToRay(ScreenToViewportPoint(position)); }

        // Command buffers are kept per camera event; nothing executes them.
        readonly System.Collections.Generic.List<System.Collections.Generic.KeyValuePair<Rendering.CameraEvent, Rendering.CommandBuffer>> m_CommandBuffers = new System.Collections.Generic.List<System.Collections.Generic.KeyValuePair<Rendering.CameraEvent, Rendering.CommandBuffer>>();
        public void AddCommandBuffer(Rendering.CameraEvent evt, Rendering.CommandBuffer buffer) { m_CommandBuffers.Add(new System.Collections.Generic.KeyValuePair<Rendering.CameraEvent, Rendering.CommandBuffer>(evt, buffer)); }
        public void RemoveCommandBuffer(Rendering.CameraEvent evt, Rendering.CommandBuffer buffer) { m_CommandBuffers.RemoveAll(p => p.Key == evt && p.Value == buffer); }
        public void RemoveAllCommandBuffers() { m_CommandBuffers.Clear(); }
    }
}
