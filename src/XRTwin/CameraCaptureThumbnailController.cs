/*
 * Renders a one-off thumbnail of the current scene and writes it to a file. CaptureThumbnail
 * builds a temporary camera through InitSceneCamera, hands it to Texture2DUtils with the capture
 * and thumbnail sizes, and saves the result. It then destroys both the texture and the camera
 * object. The camera is framed from two bounds: the merged bounds of the scene's entities, and the
 * current environment's bounds when there is one. The displayed camera, tracked through the
 * selector's DisplayedCameraChanged event while the component is enabled, only supplies the clear
 * flags and background colour.
 */
using System.Linq;
using UnityEngine;
using XRTwin.AppLogic.Scene;
using XRTwin.AppLogic.Scene.Cameras;
using XRTwin.Data;
using static XRTwin.UI.EnvironmentLibrary;

namespace XRTwin
{
    /// <summary>
    /// Captures a thumbnail of the current scene
    /// </summary>
    public class CameraCaptureThumbnailController : MonoBehaviour
    {
        [SerializeField] protected XRApplication m_application;
        [SerializeField, Range(0, 1)] private float m_targetHeightRatio;
        [SerializeField, Range(0, 90)] private float m_targetAngle;
        [SerializeField, Range(0, 1)] private float m_cornerBoxRatio;
        /// <summary>
        /// Both sizes are passed straight to Texture2DUtils.GetCameraTexture, first the capture
        /// size and then the thumbnail size.
        /// </summary>
        [SerializeField] private Vector2Int m_captureSize;
        [SerializeField] private Vector2Int m_thumbnailSize;

        /// <summary>
        /// Stays null until the first DisplayedCameraChanged event; until then InitSceneCamera keeps
        /// the temporary camera's default clear settings.
        /// </summary>
        private Camera m_currentCamera;

        private void Awake()
        {
            m_currentCamera = null;
        }

        private void OnEnable()
        {
            // Subscribed only while enabled; while disabled, m_currentCamera keeps the last camera
            // it received.
            m_application.SceneCameraManager.CameraSelector.DisplayedCameraChanged += OnDisplayedCameraChanged;
        }

        private void OnDisable()
        {
            m_application.SceneCameraManager.CameraSelector.DisplayedCameraChanged -= OnDisplayedCameraChanged;
        }

        private void OnDisplayedCameraChanged(CameraData p_cameraData)
        {
            m_currentCamera = p_cameraData.Camera;
        }

        public void CaptureThumbnail(string p_path)
        {
            Camera l_thumbnailCamera = InitSceneCamera();
            Texture2D l_thumbnail = Texture2DUtils.GetCameraTexture(l_thumbnailCamera, m_captureSize, m_thumbnailSize);
            Texture2DUtils.SaveTextureAsFile(l_thumbnail, p_path);
            // Every call creates and frees its own texture and camera pair, so nothing is left in
            // the scene between captures.
            Destroy(l_thumbnail);
            Destroy(l_thumbnailCamera.gameObject);
        }

        private Camera InitSceneCamera()
        {
            // A fresh camera object is created on each call, and the caller owns it and must
            // destroy it, as CaptureThumbnail does.
            Camera l_thumbnailCamera = new GameObject("CameraCaptureThumbnail").AddComponent<Camera>();
            if (m_currentCamera != null)
            {
                l_thumbnailCamera.clearFlags = m_currentCamera.clearFlags;
                // Alpha is forced to 1 so the background stays opaque in the capture even when the
                // displayed camera's colour is translucent.
                l_thumbnailCamera.backgroundColor = new Color(m_currentCamera.backgroundColor.r, m_currentCamera.backgroundColor.g, m_currentCamera.backgroundColor.b, 1);
            }
            l_thumbnailCamera.stereoTargetEye = StereoTargetEyeMask.None;
            l_thumbnailCamera.nearClipPlane = 0.01f;
            l_thumbnailCamera.depth = 80f;
            l_thumbnailCamera.rect = new Rect(Vector2.zero, Vector2.one);
            l_thumbnailCamera.renderingPath = RenderingPath.DeferredShading;

            Bounds l_sceneBounds = GetBoundsScene();
            // A current environment selects the first branch below. With no environment,
            // GetBoundsEnvironment returns zero size and the camera frames the scene bounds only.
            Bounds l_environmentBounds = GetBoundsEnvironment();

            // Camera positionning around environment
            if (l_environmentBounds.size != Vector3.zero)
            {
                // upper corners of the environment
                Vector3[] l_corners = new Vector3[]
                {
                        l_environmentBounds.center + new Vector3(l_environmentBounds.extents.x, l_environmentBounds.extents.y, l_environmentBounds.extents.z),
                        l_environmentBounds.center + new Vector3(l_environmentBounds.extents.x, l_environmentBounds.extents.y, -l_environmentBounds.extents.z),
                        l_environmentBounds.center + new Vector3(-l_environmentBounds.extents.x, l_environmentBounds.extents.y, l_environmentBounds.extents.z),
                        l_environmentBounds.center + new Vector3(-l_environmentBounds.extents.x, l_environmentBounds.extents.y, -l_environmentBounds.extents.z)
                };

                // point the camera from the furthest corner
                Vector3 l_cameraBasePos = l_corners.OrderByDescending(x => Vector3.Distance(x, l_sceneBounds.center)).FirstOrDefault();

                // compute the scene size and the camera field of view :
                float l_environmentHeight = Vector3.Magnitude(l_sceneBounds.extents);
                // Half the vertical field of view in radians; with Unity's default of 60° this is
                // 30°, about 0.524 rad.
                float l_verticalFOV = l_thumbnailCamera.fieldOfView * Mathf.Deg2Rad * 0.5f;
                // Full horizontal FOV from tan(h/2) = tan(v/2)·aspect. At aspect 1 it stays 60°;
                // at aspect 2, atan(0.577·2) ≈ 49.1°, giving about 98.2°.
                float l_horizontalFOV = Mathf.Atan(Mathf.Tan(l_verticalFOV) * l_thumbnailCamera.aspect) * 2f;

                // distance the camera needs to frame the scene
                float l_cameraDistance = 1.5f * l_environmentHeight / Mathf.Sin(l_horizontalFOV / 2f);

                // position the camera and move it closer to the scene if it is too far :
                l_thumbnailCamera.transform.position = l_cameraBasePos;
                // The start point is the upper environment corner furthest from the scene centre.
                // The required distance is 1.5·r / sin(hfov/2), with r the scene bounds'
                // half-diagonal: r = 2 and a 60° horizontal FOV give 1.5·2/0.5 = 6.
                l_thumbnailCamera.transform.LookAt(l_sceneBounds.center);
                // The camera only moves forward, along its own view axis. A corner 20 units from
                // the centre with a required distance of 6 moves it 14 units, ending 6 units away.
                // A corner already closer than 6, or a zero distance from empty scene bounds,
                // leaves it at the corner.
                if (l_cameraDistance < Vector3.Distance(l_cameraBasePos, l_sceneBounds.center) && l_cameraDistance != 0f)
                    l_thumbnailCamera.transform.Translate(Vector3.forward * (Vector3.Distance(l_cameraBasePos, l_sceneBounds.center) - l_cameraDistance));
            }
            // Camera positionning around the scene
            else
            {
                // compute the scene size and the camera field of view :
                float l_sceneHeight = Vector3.Magnitude(l_sceneBounds.extents);
                float l_verticalFOV = l_thumbnailCamera.fieldOfView * Mathf.Deg2Rad * 0.5f;
                float l_horizontalFOV = Mathf.Atan(Mathf.Tan(l_verticalFOV) * l_thumbnailCamera.aspect) * 2f;

                // distance the camera needs to frame the scene
                float l_cameraDistance = 1.5f * l_sceneHeight / Mathf.Sin(l_horizontalFOV / 2f);

                // position the camera and make sure the scene is entirely visible:
                l_thumbnailCamera.transform.position = l_sceneBounds.center + new Vector3(l_sceneBounds.extents.x, l_sceneBounds.extents.y, l_sceneBounds.extents.z);
                // The camera starts at the scene bounds' maximum corner and faces the centre.
                l_thumbnailCamera.transform.LookAt(l_sceneBounds.center);
                // It then steps back along its view direction, ending |extents| + distance from
                // the centre: extents (1,1,1), about 1.73, with a distance of 6 put it about 7.73
                // away.
                l_thumbnailCamera.transform.Translate(Vector3.forward * -l_cameraDistance);
            }

            return l_thumbnailCamera;
        }
        /// <summary>
        /// Draws the twelve edges of the given box with Debug.DrawLine, each kept for 30 seconds,
        /// as a visual aid for checking bounds.
        /// </summary>
        private void DrawBounds(Bounds p_bounds, Color p_color)
        {
            // representation of the bounds
            Vector3 l_v1 = p_bounds.center + new Vector3(p_bounds.extents.x, p_bounds.extents.y, p_bounds.extents.z),
                    l_v2 = p_bounds.center + new Vector3(p_bounds.extents.x, p_bounds.extents.y, -p_bounds.extents.z),
                    l_v3 = p_bounds.center + new Vector3(p_bounds.extents.x, -p_bounds.extents.y, p_bounds.extents.z),
                    l_v4 = p_bounds.center + new Vector3(p_bounds.extents.x, -p_bounds.extents.y, -p_bounds.extents.z),
                    l_v5 = p_bounds.center + new Vector3(-p_bounds.extents.x, p_bounds.extents.y, p_bounds.extents.z),
                    l_v6 = p_bounds.center + new Vector3(-p_bounds.extents.x, p_bounds.extents.y, -p_bounds.extents.z),
                    l_v7 = p_bounds.center + new Vector3(-p_bounds.extents.x, -p_bounds.extents.y, p_bounds.extents.z),
                    l_v8 = p_bounds.center + new Vector3(-p_bounds.extents.x, -p_bounds.extents.y, -p_bounds.extents.z);

            // The four edges of the +x face.
            Debug.DrawLine(l_v1, l_v2, p_color, 30);
            Debug.DrawLine(l_v2, l_v4, p_color, 30);
            Debug.DrawLine(l_v4, l_v3, p_color, 30);
            Debug.DrawLine(l_v3, l_v1, p_color, 30);

            // The four edges of the −x face.
            Debug.DrawLine(l_v5, l_v6, p_color, 30);
            Debug.DrawLine(l_v6, l_v8, p_color, 30);
            Debug.DrawLine(l_v8, l_v7, p_color, 30);
            Debug.DrawLine(l_v7, l_v5, p_color, 30);

            // The four edges joining the two faces.
            Debug.DrawLine(l_v1, l_v5, p_color, 30);
            Debug.DrawLine(l_v2, l_v6, p_color, 30);
            Debug.DrawLine(l_v3, l_v7, p_color, 30);
            Debug.DrawLine(l_v4, l_v8, p_color, 30);
        }

        /// <summary>
        /// Returns zero-size bounds at the origin when there is no current environment. Otherwise
        /// it looks up the environment data by the identifier on its ENVIRONMENT behaviour, which
        /// must be present because the out value is used directly.
        /// </summary>
        private Bounds GetBoundsEnvironment()
        {
            SceneEntity l_environmentEntity = m_application.DataModel.Managers.Environments.Current;
            if (l_environmentEntity == null)
            {
                return new Bounds(Vector3.zero, Vector3.zero);
            }

            EnvironmentBehaviour l_environmentBehaviour;
            l_environmentEntity.TryGetBehaviour(Feature.ENVIRONMENT, out l_environmentBehaviour);
            ushort l_identifier = l_environmentBehaviour.identifier;
            Environment l_environment = m_application.EnvironmentLibrary.GetEnvironment(l_identifier);

            // The stored centre and size are scaled component-wise by the entity's scale, and the
            // centre is then offset by its position. Centre (0,1,0), size (10,2,10), scale 2 and
            // position (5,0,0) give centre (5,2,0) and size (20,4,20).
            return new Bounds(Vector3.Scale(l_environment.Center, l_environmentEntity.TransformHandler.Scale) + l_environmentEntity.TransformHandler.Position,
                              Vector3.Scale(l_environment.Size, l_environmentEntity.TransformHandler.Scale));
        }

        private Bounds GetBoundsScene()
        {
            // Only root-data scene entities count, and players, environments and scenarios are
            // left out.
            var l_allSceneEntitiesWithoutEnv = m_application.DataModel.RootData
                .OfType<SceneEntity>()
                .Where(p_entity => p_entity.EntityType != EntityType.PLAYER && p_entity.EntityType != EntityType.ENVIRONMENT && p_entity.EntityType != EntityType.SCENARIO)
                .ToList();

            // Stays zero-size at the origin when no entity qualifies, which gives a zero camera
            // distance in InitSceneCamera.
            Bounds l_result = new Bounds(Vector3.zero, Vector3.zero);
            if (l_allSceneEntitiesWithoutEnv.Any())
            {
                // récupérer la bounds de chaque entité de la scène
                l_result = l_allSceneEntitiesWithoutEnv[0].TransformHandler.GetBounds(l_allSceneEntitiesWithoutEnv[0]);
                // The first entity's bounds seed the result as they are. Later entities with zero
                // extents are skipped, because Encapsulate would otherwise stretch the box to take
                // in their centre point.
                for (int i = 1; i < l_allSceneEntitiesWithoutEnv.Count; i++)
                {
                    var l_entityBounds = l_allSceneEntitiesWithoutEnv[i].TransformHandler.GetBounds(l_allSceneEntitiesWithoutEnv[i]);
                    if (l_entityBounds.extents != Vector3.zero)
                        l_result.Encapsulate(l_entityBounds);
                }
            }

            return l_result;
        }
    }
}
