/*
 * Keeps a raycast scene's point-cloud colliders and each point cloud's view camera in step with
 * the data model. OnEnable takes the point-cloud manager from the application and subscribes to
 * manager events, to priority camera changes and to entry into launcher mode, and OnDestroy
 * unsubscribes. New visible clouds add their tree collider, removed or hidden ones take it out,
 * and entering launcher mode clears the whole collider set. The latest priority camera is held in
 * m_camera and handed both to existing clouds and to clouds imported later.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using XRTwin.AppLogic.Scene.Cameras;
using XRTwin.Data;

namespace XRTwin.Pcl.UI
{
    public class PointCloudController : MonoBehaviour
    {
        #region Member

        private PointCloudEntityManager m_manager;

        [Header("XR Twin settings")]
        [SerializeField] private XRApplication m_application;

        /// <summary>
        /// Scene whose collider set is raycast against; its resolution is re-estimated after each
        /// import.
        /// </summary>
        [SerializeField] private cysario.unity.OctopclRaycastScene m_pclRaycastScene;

        /// <summary>
        /// Null until the first PriorityCameraChanged event, so clouds imported before that get a
        /// null viewCamera.
        /// </summary>
        private Camera m_camera;
        /// <summary>
        /// OnEnable can run again each time the component is re-enabled, while only OnDestroy
        /// unsubscribes; this flag keeps the handlers from being attached twice.
        /// </summary>
        private bool m_isRegistered = false;

        #endregion

        #region Monobehaviour

        void OnEnable()
        {
            m_manager = m_application.DataModel.Managers.PointClouds;
            RegisterEvents();
        }

        void OnDestroy()
        {
            UnregisterEvents();
        }

        #endregion

        #region Private methods

        private void RegisterEvents()
        {
            if (!m_isRegistered)
            {
                m_manager.EntitiesCreated += OnPointCloudImported;
                m_manager.EntitiesRemoved += OnPointCloudRemoved;
                m_manager.EntitiesCleaned += OnEntitiesCleaned;
                m_manager.EntitiesVisibilityChanged += OnVisibilityChanged;
                m_application.SceneCameraManager.CameraSelector.PriorityCameraChanged += OnPriorityCameraChanged;
                m_application.ApplicationModeMachine[XRApplicationMode.LAUNCHER].Entered += OnLauncherEntered;
                m_isRegistered = true;
            }
        }

        private void UnregisterEvents()
        {
            if (m_isRegistered)
            {
                m_manager.EntitiesCreated -= OnPointCloudImported;
                m_manager.EntitiesRemoved -= OnPointCloudRemoved;
                m_manager.EntitiesCleaned -= OnEntitiesCleaned;
                m_manager.EntitiesVisibilityChanged -= OnVisibilityChanged;
                m_application.SceneCameraManager.CameraSelector.PriorityCameraChanged -= OnPriorityCameraChanged;
                m_application.ApplicationModeMachine[XRApplicationMode.LAUNCHER].Entered -= OnLauncherEntered;
                m_isRegistered = false;
            }
        }

        /// <summary>
        /// OfType skips any non-point-cloud entities in the event. A hidden cloud gets no collider
        /// here; OnVisibilityChanged adds it once it becomes visible. Every cloud gets the current
        /// camera, visible or not.
        /// </summary>
        private void OnPointCloudImported(EntityCreationEvent p_event)
        {
            var pclEntities = p_event.Entities.OfType<PointCloudEntity>();
            foreach (PointCloudEntity var in pclEntities)
            {
                if (var.IsVisible)
                    m_pclRaycastScene.addCollider(var.PointCloudHandler.OctopclTreeCollider);
                var.PointCloudHandler.OctopclTreeServer.viewCamera = m_camera;
            }

            // update raycast resolution
            float estimatedResolution = m_pclRaycastScene.estimateResolution();
            // A non-positive estimate, for example 0, falls back to a resolution of 0.1.
            m_pclRaycastScene.resolution = estimatedResolution > 0f ? estimatedResolution : 0.1f;
        }

        private void OnPointCloudRemoved(IEnumerable<Entity> p_entities)
        {
            foreach (var entity in p_entities)
            {
                var pcl = entity as PointCloudEntity;
                m_pclRaycastScene.removeCollider(pcl?.PointCloudHandler.OctopclTreeCollider);
            }
        }

        private void OnEntitiesCleaned(IEnumerable<Entity> p_entities)
        {
        }

        /// <summary>
        /// Stores the camera first so later imports pick it up, then pushes it to each existing
        /// cloud. The filter compares exact types, so a subclass of PointCloudEntity would not
        /// match, unlike OfType.
        /// </summary>
        private void OnPriorityCameraChanged(CameraData p_data)
        {
            m_camera = p_data.Camera;
            var pclEntities = m_application.DataModel.SceneParts.Values
                .Where((p_) => p_.GetType() == typeof(PointCloudEntity))
                .ToList().Cast<PointCloudEntity>().ToList();

            if (pclEntities.Count > 0)
            {
                foreach (PointCloudEntity var in pclEntities)
                {
                    var.PointCloudHandler.OctopclTreeServer.viewCamera = m_camera;
                }
            }
        }

        /// <summary>
        /// Visible entities have their collider added and hidden ones have it removed, so the
        /// raycast scene follows visibility.
        /// </summary>
        private void OnVisibilityChanged(IEnumerable<Entity> p_entities)
        {
            foreach (Entity entity in p_entities)
            {
                var pcl = entity as PointCloudEntity;
                if (entity.IsVisible)
                {
                    m_pclRaycastScene.addCollider(pcl.PointCloudHandler.OctopclTreeCollider);
                }
                else
                {
                    m_pclRaycastScene.removeCollider(pcl?.PointCloudHandler.OctopclTreeCollider);
                }
            }
        }

        /// <summary>
        /// Leaving for the launcher drops every collider at once, whatever visibility state the
        /// clouds are in.
        /// </summary>
        private void OnLauncherEntered()
        {
            m_pclRaycastScene.cleanColliders();
        }

        #endregion
    }
}
