/*
 * Provides an off-screen orthographic camera that draws only when Render is called and sends its
 * image to a RawImage through RenderTextureCamera. DrawableGraphic only groups a mesh, a material,
 * an offset and a scale; nothing in this file reads it. The Background setter pushes a new colour
 * to both the render pipeline utility and the camera.
 */
using Battlehub.RTCommon;

using UnityEngine;
using UnityEngine.UI;

namespace GARTATRO.RuntimeEditor
{

    public class DrawableGraphic
    {
        public Mesh m_Graphics;
        public Material m_Materials;

        public Vector3 m_Offset;
        public Vector3 m_Scale;

        public DrawableGraphic()
        {

        }

        public DrawableGraphic(Mesh graphics, Material materials, Vector3 offset, Vector3 scale)
        {
            m_Graphics = graphics;
            m_Materials = materials;
            m_Offset = offset;
            m_Scale = scale;
        }
    }

    public class TimelineCamera
    {
        private readonly Camera m_camera;
        private readonly RenderTextureCamera m_renderTexture;

        /// <summary>
        /// Starts as default(Color), which is transparent black. Setting Background to Color.clear
        /// first therefore does nothing, since the setter ignores equal values.
        /// </summary>
        private Color m_background;
        public Color Background
        {
            get { return m_background; }
            set
            {
                if (m_background != value)
                {
                    m_background = value;

                    if (m_camera != null)
                    {
                        IRenderPipelineCameraUtility util = IOC.Resolve<IRenderPipelineCameraUtility>();
                        if (util != null)
                        {
                            util.EnablePostProcessing(m_camera, false);
                            util.SetBackgroundColor(m_camera, m_background);
                        }
                        m_camera.backgroundColor = m_background;
                    }
                }
            }
        }

        public Camera Camera { get { return m_camera; } }

        public RenderTextureCamera RenderTexture { get { return m_renderTexture; } }


        public TimelineCamera(RawImage p_target)
        {
            // The object stays inactive while its components are set up. It is parented under the
            // editor root without keeping its world position.
            GameObject go = new GameObject
            {
                name = "[RenderGraphics] TimelineCamera"
            };
            go.SetActive(false);

            IRTE rte = IOC.Resolve<IRTE>();
            go.transform.SetParent(rte.Root, false);

            m_camera = go.AddComponent<Camera>();
            IRenderPipelineCameraUtility util = IOC.Resolve<IRenderPipelineCameraUtility>();
            if (util != null)
            {
                util.EnablePostProcessing(m_camera, false);
                util.SetBackgroundColor(m_camera, m_background);
            }
            m_camera.enabled = false;
            m_camera.orthographic = true;
            m_camera.orthographicSize = .5f;
            m_camera.clearFlags = CameraClearFlags.SolidColor;
            // A culling mask of 0 excludes every layer, so no scene objects appear. An
            // orthographicSize of 0.5 makes the view one world unit tall.
            m_camera.cullingMask = 0;

            m_renderTexture = go.AddComponent<RenderTextureCamera>();
            m_renderTexture.Fullscreen = false;
            m_renderTexture.Output = p_target;


            go.SetActive(true);
            m_renderTexture.enabled = false;
        }

        public void Render()
        {
            // Enabling the camera only around the manual Render call keeps it out of normal
            // per-frame rendering.
            m_camera.enabled = true;
            m_camera.Render();
            m_camera.enabled = false;
        }
    }
}
