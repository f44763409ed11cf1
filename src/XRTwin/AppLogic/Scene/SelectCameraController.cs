/*
 * For each currently activated scene camera, creates a child copy of a prefab camera that draws
 * the scene with an outline replacement shader, and destroys that copy when its camera stops being
 * activated or the selector resets. A dictionary ties each activated camera to its copy.
 * Projection settings are copied onto the copy when it is created and whenever the viewport
 * reports a resize, while LateUpdate copies the projection mode and size every frame. The outline
 * colour, width and hidden alpha are pushed as global shader values on enable and whenever
 * inspector values change.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using XRTwin.AppLogic.Scene.Cameras;

namespace XRTwin.AppLogic.Scene
{
    public class SelectCameraController : MonoBehaviour
    {
        [SerializeField] private Camera m_selectCameraPrefab;

        [Header("References")] [SerializeField]
        private XRApplication m_application;

        [SerializeField] private ViewportController m_viewportController;
        [SerializeField] private Shader m_outlineShader;

        [Header("Outline shader")] [SerializeField]
        private float m_outlineSize = 4;

        [SerializeField] private Color m_outlineColor = new Color(1f, 0.3490196f, 0f, 0.05098039f);

        [Range(0f, 1f)] [SerializeField] private float m_alphaWhenHidden = .7f;

        private IViewport m_viewport;
        /// <summary>
        /// Maps each activated scene camera to its spawned outline camera. It is created in Awake,
        /// so it exists before OnEnable subscribes the handlers that fill it.
        /// </summary>
        private Dictionary<Camera, Camera> m_instances;

        /// <summary>
        /// Integer property IDs are looked up once and reused by every global shader call below.
        /// </summary>
        private static readonly int OutlineColor = Shader.PropertyToID("_OutlineColor");
        private static readonly int OutlineWidth = Shader.PropertyToID("_OutlineWidth");
        private static readonly int AlphaWhenHidden = Shader.PropertyToID("_AlphaWhenHidden");

        private void Awake()
        {
            m_instances = new Dictionary<Camera, Camera>();
        }
        
        private void OnEnable()
        {
            // Global values reach every shader that declares these property names, including the
            // replacement shader used by the copies.
            Shader.SetGlobalColor(OutlineColor, m_outlineColor);
            Shader.SetGlobalFloat(OutlineWidth, m_outlineSize);
            Shader.SetGlobalFloat(AlphaWhenHidden, m_alphaWhenHidden);

            m_application.SceneCameraManager.CameraSelector.ActivatedCameraChanged += OnActivatedCameraChanged;
            m_application.SceneCameraManager.CameraSelector.Reset += OnSelectorReset;
            m_viewportController.ViewportSpawned += OnViewportSpawned;
            m_viewportController.ViewportDestroyed += OnViewportDestroyed;
        }

        private void OnDisable()
        {
            m_application.SceneCameraManager.CameraSelector.ActivatedCameraChanged -= OnActivatedCameraChanged;
            m_application.SceneCameraManager.CameraSelector.Reset -= OnSelectorReset;
            m_viewportController.ViewportSpawned -= OnViewportSpawned;
            m_viewportController.ViewportDestroyed -= OnViewportDestroyed;
        }

        /// <summary>
        /// Runs in the editor when inspector values change, so outline tweaks apply without
        /// re-enabling the component.
        /// </summary>
        private void OnValidate()
        {
            Shader.SetGlobalColor(OutlineColor, m_outlineColor);
            Shader.SetGlobalFloat(OutlineWidth, m_outlineSize);
            Shader.SetGlobalFloat(AlphaWhenHidden, m_alphaWhenHidden);
        }

        /// <summary>
        /// Runs after all Update calls, so a switch between perspective and orthographic made on
        /// the parent during this frame is mirrored before rendering; the remaining settings are
        /// only re-synced on resize.
        /// </summary>
        private void LateUpdate()
        {
            foreach ((Camera l_parent, Camera l_camera) in m_instances)
            {
                l_camera.orthographic = l_parent.orthographic;
                if (l_camera.orthographic)
                    l_camera.orthographicSize = l_parent.orthographicSize;
            }
        }
        #region Viewport
        /// <summary>
        /// Only the most recently spawned viewport is kept; its resize event triggers a full
        /// re-sync of every copy.
        /// </summary>
        private void OnViewportSpawned(IViewport p_viewport)
        {
            m_viewport = p_viewport;
            m_viewport.CameraResized += OnCameraResized;
        }

        private void OnViewportDestroyed()
        {
            m_viewport = null;
        }

        /// <summary>
        /// A resize can change the parent's rect or projection, so every copy is brought back in
        /// line with its parent.
        /// </summary>
        private void OnCameraResized()
        {
            foreach ((Camera l_parent, Camera l_camera) in m_instances)
            {
                SyncCameras(l_parent, l_camera);
            }
        }
        #endregion
        #region SelectCameras instantiation
        /// <summary>
        /// Keys are copied into a list first because ClearEntry removes from the dictionary, and
        /// changing a dictionary while enumerating it throws.
        /// </summary>
        private void ClearInstances(List<Camera> p_camerasToKeep)
        {
            var l_cameras = m_instances.Keys.ToList();
            for(int i = 0; i < l_cameras.Count; i++)
            {
                var l_camera = l_cameras[i];
                if (!p_camerasToKeep.Contains(l_camera)) 
                    ClearEntry(l_camera);
            }
        }

        /// <summary>
        /// Expects the key to be present; the indexer throws otherwise.
        /// </summary>
        private void ClearEntry(Camera p_camera)
        {
            Destroy(m_instances[p_camera].gameObject);
            m_instances.Remove(p_camera);
        }

        /// <summary>
        /// The data is the full set of cameras now activated. With copies for {A, B} and data [B,
        /// C], A's copy is destroyed, B's is kept and C gets a new one.
        /// </summary>
        private void OnActivatedCameraChanged(IReadOnlyCollection<CameraData> p_data)
        {
            var l_cameras = p_data.Select(p_cameraData => p_cameraData.Camera).ToList();

            ClearInstances(l_cameras);
            foreach (var l_camera in l_cameras)
            {
                if (m_instances.ContainsKey(l_camera))
                {
                    Debug.Log($"[{GetType().Name}] OnCameraActivated, select camera already attached nothing to do.");
                }
                else
                {
                    InstantiateSelectCamera(l_camera);
                }
            }
        }

        /// <summary>
        /// An empty keep list makes every copy get destroyed.
        /// </summary>
        private void OnSelectorReset()
        {
            ClearInstances(new List<Camera>());
        }

        /// <summary>
        /// Parenting the copy under the scene camera makes it follow that camera's position and
        /// rotation. With a null replacement tag, every object is drawn with the outline shader.
        /// </summary>
        private void InstantiateSelectCamera(Camera p_parent)
        {
            var l_camera = Instantiate(m_selectCameraPrefab, p_parent.transform);
            SyncCameras(p_parent, l_camera);
            l_camera.SetReplacementShader(m_outlineShader, null);

            m_instances.Add(p_parent, l_camera);
        }
        #endregion
         private void SyncCameras(Camera p_target, Camera p_select)
        {
            // A depth half a step above the parent makes the copy render after it, drawing the
            // outline on top of the parent's image.
            p_select.depth = p_target.depth + .5f;
            p_select.fieldOfView = p_target.fieldOfView;
            p_select.orthographic = p_target.orthographic;
            p_select.orthographicSize = p_target.orthographicSize;
            p_select.rect = p_target.rect;
            p_select.targetDisplay = p_target.targetDisplay;
            p_select.stereoTargetEye = p_target.stereoTargetEye;
        }
    }
}
