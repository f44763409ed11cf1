/*
 * Manages an extra camera view that works in one of two ways. In VIRTUAL mode the scene camera
 * renders into a 1920x1080 render texture, and that texture is shown as emission on the mesh of
 * whatever Transform is assigned as Preview; the mesh's own material is saved and restored later.
 * In PHYSICAL mode the scene camera is disabled, and RPCGo instead instantiates a mono or stereo
 * window prefab under this object, sized from the public geometry fields. m_preview is shared by
 * both paths: it is a screen mesh in VIRTUAL mode and the spawned window in PHYSICAL mode. Awake
 * builds the texture and material, and it ties PHYSICAL window creation and removal to entering
 * and leaving SIMULATION mode.
 */
using UnityEngine;
using RalmeTor.Core;
using Zenject;
using XdeNetwork;
using System;

namespace XRTwin
{
    public class AdditionalCamera : MonoBehaviour
    {
        /// <summary>
        /// Picks the window prefab in the Mode setter: MONO uses m_prefabMono and STEREO uses
        /// m_prefabStereo.
        /// </summary>
        public enum DisplayMode
        {
            MONO,
            STEREO
        }
        /// <summary>
        /// VIRTUAL shows the camera image on a preview mesh in the scene, while PHYSICAL spawns
        /// window prefabs and turns the scene camera off.
        /// </summary>
        public enum DisplayType
        {
            VIRTUAL,
            PHYSICAL
        }

        /// <summary>
        /// Filled by Zenject injection; RPCGo falls back to the SceneContext container when it is
        /// still null.
        /// </summary>
        [Inject]
        private DiContainer m_container;
        [Inject]
        private XsmSceneManager m_sceneManager;
        [SerializeField]
        private XRApplication m_application;

        [SerializeField]
        private GameObject m_prefabMono;
        [SerializeField]
        private GameObject m_prefabStereo;
        /// <summary>
        /// Only assigned in the Mode setter, so Mode has to be set before RPCGo instantiates it.
        /// </summary>
        private GameObject m_prefab;

        /// <summary>
        /// RPCGo does nothing while this is false; Awake sets it to true.
        /// </summary>
        public bool m_active;
        /// <summary>
        /// Window geometry in pixels, copied onto the spawned windows by RPCGo; in stereo the width
        /// is split between the two windows.
        /// </summary>
        public int m_width;
        public int m_height;
        public int m_left;
        public int m_top;
        [SerializeField]
        private DisplayMode m_displayMode;
        [SerializeField]
        private DisplayType m_displayType;
        [SerializeField]
        private Camera m_camera;
        private float m_fieldOfView;

        private RenderTexture m_texture;
        /// <summary>
        /// Stops RPCGo from spawning a second window and lets RPCKill return early when nothing was
        /// spawned.
        /// </summary>
        private bool m_created;

        private Transform m_preview;

        private Material m_screenMaterial;
        private Material m_previousMaterial;
        /// <summary>
        /// Cached shader property IDs used when building the screen material.
        /// </summary>
        private static readonly int EmissionMap = Shader.PropertyToID("_EmissionMap");
        private static readonly int EmissionColor = Shader.PropertyToID("_EmissionColor");

        public Camera Camera => m_camera;
        public float FieldOfView
        {
            get => m_fieldOfView;
            set
            {
                // Clamps the requested angle into the range 0.00001 to 179 degrees before it
                // reaches any camera, so 0 becomes 0.00001 and 200 becomes 179.
                m_fieldOfView = Mathf.Min(179.0f, Mathf.Max(0.00001f, value));
                // In VIRTUAL mode only the scene camera is updated; in PHYSICAL mode every Camera
                // under the spawned window gets the value, which covers both windows of a stereo
                // prefab.
                if (m_displayType == DisplayType.VIRTUAL)
                {
                    m_camera.fieldOfView = m_fieldOfView;
                    return;
                }
                else
                {
                    if (m_preview != null)
                    {
                        foreach (var camera in m_preview.GetComponentsInChildren<Camera>())
                        {
                            camera.fieldOfView = m_fieldOfView;
                        }
                    }
                }
                
                m_fieldOfView = value;
            }
        }

        public Transform Preview
        {
            get => m_preview;
            set
            {
                // SetMaterial runs before m_preview is replaced so that it can still reach the old
                // preview and restore its material, then puts the screen material on the new one;
                // this only happens in VIRTUAL mode.
                SetMaterial(value);
                m_preview = value;
            }
        }
        public DisplayMode Mode
        {
            get => m_displayMode;
            set
            {
                // The prefab is also chosen when none has been picked yet, so setting the current
                // mode again on a fresh object still selects a prefab.
                if (m_displayMode != value || m_prefab == null)
                {
                    m_prefab = value == DisplayMode.MONO ? m_prefabMono : m_prefabStereo;                
                }

                m_displayMode = value;
            }
        }
        public DisplayType Type
        {
            get => m_displayType;
            set
            {
                m_displayType = value;
                if (m_displayType == DisplayType.PHYSICAL)
                {
                    // The render-texture camera is turned off when real windows are used, and the
                    // preview mesh gets its earlier material back.
                    m_camera.enabled = false;

                    if (m_preview != null && m_preview.TryGetComponent(out MeshRenderer r))
                    {
                        r.material = m_previousMaterial;
                    }
                }
                else
                {
                    // Clearing Preview restores the old preview mesh's material and drops the
                    // reference before the scene camera is re-enabled.
                    Preview = null;
                    m_camera.enabled = true;
                }
            }
        }

        void Awake()
        {
            m_active = true;
            m_created = false;

            // Runs while m_preview is still null, so it only sets the type and enables the camera.
            Type = DisplayType.VIRTUAL;
            InitRenderTexture();
            InitScreenMaterial();
            // Starts from the camera's own field of view, so a later RPCGo passes the same angle
            // to the windows.
            m_fieldOfView = m_camera.fieldOfView;
            // PHYSICAL windows follow the SIMULATION application mode: entering it creates them
            // and leaving it destroys them.
            m_application.ApplicationModeMachine[XRApplicationMode.SIMULATION].Entered += OnSimulationEntered;
            m_application.ApplicationModeMachine[XRApplicationMode.SIMULATION].Exited += OnSimulationExited;
        }

        void OnDestroy()
        {
            m_application.ApplicationModeMachine[XRApplicationMode.SIMULATION].Entered -= OnSimulationEntered;
            m_application.ApplicationModeMachine[XRApplicationMode.SIMULATION].Exited -= OnSimulationExited;
            // Destroys a spawned window that is still alive when this component goes away.
            RPCKill();
        }

        [XdeRPC]
        public void RPCGo()
        {
            if (!m_active) { return; }

            if (m_created)
            {
                Debug.LogWarning("Camera already created");
                return;
            }

            // Injection may not have happened, so the container and scene manager are looked up in
            // the scene; a failed lookup is only logged.
            if (m_container == null)
            {
                m_container = FindObjectOfType<SceneContext>().Container;
            }
            if (m_container == null)
            {
                Debug.LogError("container not found");
            }

            if(m_sceneManager == null)
            {
                m_sceneManager = (FindObjectOfType<XdeScene>()?.UnityComponent as RalmeTor.Core.Component.UCScene)?.Manager;
            }
            if (m_sceneManager == null)
            {
                Debug.LogError("sceneManager not found");
            }

            m_preview = m_container.InstantiatePrefab(m_prefab).transform;
            var w = m_preview.GetComponent<XdeStereo.XdeZMQOpenGlWindow>();
            var shaderStereo = "XDE/Stereo";
            // Single-window prefab: the XdeZMQOpenGlWindow sits on the root and takes the full
            // geometry.
            if (w != null)
            {
                w.height = m_height;
                w.width = m_width;
                w.top = m_top;
                w.left = m_left;
                w.GetComponent<Camera>().fieldOfView = m_fieldOfView;
                w.shaderPath = shaderStereo;
            }
            else
            {
                // Stereo prefab: each child window gets half the width, and the one placed at
                // negative local x is shifted right by half the width. With m_width 1920 and
                // m_left 100, both windows are 960 wide; the negative-x one starts at 1060 and the
                // other at 100.
                foreach(var ws in m_preview.GetComponentsInChildren<XdeStereo.XdeZMQOpenGlWindow>())
                {
                    ws.width = m_width / 2;
                    ws.left = m_left + (ws.transform.localPosition.x < 0 ? m_width / 2 : 0);
                    ws.height = m_height;
                    ws.top = m_top;
                    ws.GetComponent<Camera>().fieldOfView = m_fieldOfView;
                    ws.shaderPath = shaderStereo;
                }
            }
            
            m_created = true;
            // Parented and zeroed so that the window cameras share this object's pose.
            m_preview.SetParent(transform);
            m_preview.localPosition = Vector3.zero;
            m_preview.localRotation = Quaternion.identity;
        }

        [XdeRPC]
        public void RPCKill()
        {
            // Does nothing when no window was spawned, so OnDestroy and OnSimulationExited can
            // call it in any state.
            if (!m_created) { return; }

            if (m_preview != null)
            {
                Destroy(m_preview.gameObject);
            }
            m_preview = null;
            m_created = false;
        }

        public void Go()
        {
            // Goes through the XdeIdentity on the same GameObject with XdeRPCMode.All instead of
            // calling RPCGo directly.
            GetComponent<XdeIdentity>().CallRPC(RPCGo, XdeRPCMode.All);
        }
        public void Kill()
        {
            GetComponent<XdeIdentity>().CallRPC(RPCKill, XdeRPCMode.All);
        }

        private void InitRenderTexture()
        {
            // Fixed 1920x1080 target with a 24-bit depth buffer; from this point the camera draws
            // into it rather than to the screen.
            m_texture = new RenderTexture(1920, 1080, 24, RenderTextureFormat.ARGB32);
            m_camera.targetTexture = m_texture;
        }
        private void InitScreenMaterial()
        {
            // Black albedo with the texture as white emission makes the mesh show the camera image
            // through emission alone, with the lit surface colour contributing nothing.
            m_screenMaterial = new Material(Shader.Find("Standard"))
            {
                color = Color.black
            };
            m_screenMaterial.EnableKeyword("_EMISSION");
            m_screenMaterial.SetTexture(EmissionMap, m_texture);
            m_screenMaterial.SetColor(EmissionColor, Color.white);
        }

        /// <summary>
        /// Acts only in VIRTUAL mode. With a target, it restores m_previousMaterial on the current
        /// preview, saves the target's shared material and swaps in the screen material. With null,
        /// it only restores the current preview.
        /// </summary>
        private void SetMaterial(Transform p_transform = null)
        {
            if (m_displayType == DisplayType.VIRTUAL)
            {
                if (p_transform != null)
                {
                    if(m_preview != null && m_preview.TryGetComponent(out MeshRenderer r))
                    {
                        r.sharedMaterial = m_previousMaterial;
                    }
                    if (p_transform.TryGetComponent(out MeshRenderer meshRenderer))
                    {
                        m_previousMaterial = meshRenderer.sharedMaterial;
                        meshRenderer.sharedMaterial = m_screenMaterial;
                    }
                }
                else
                {
                    if (m_preview != null && m_preview.TryGetComponent(out MeshRenderer meshRenderer))
                    {
                        meshRenderer.sharedMaterial = m_previousMaterial;
                    }
                }
            }
        }

        /// <summary>
        /// Restores the preview mesh's own material without clearing m_preview.
        /// </summary>
        public void OnEntityRemoved()
        {
            SetMaterial();
        }

        private void OnSimulationEntered()
        {
            // Only PHYSICAL cameras react to the simulation mode; VIRTUAL previews are unaffected.
            if (m_displayType == DisplayType.PHYSICAL)
            {
                RPCGo();
            }
        }

        private void OnSimulationExited()
        {
            if (m_displayType == DisplayType.PHYSICAL)
            {
                RPCKill();
            }
        }
    }
}
