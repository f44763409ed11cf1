#region

using System;
using UnityEngine;
using xde.unity;
using cysario.unity;
using RalmeTor.Assembly;

#endregion

namespace XRTwin.Data
{
    /// <summary>
    ///     Entity PointCloud, representing a <see cref="VisualEntity" /> representing a PointCloud
    /// </summary>
    [RequireComponent(typeof(OctopclTree))]
    public class PointCloudEntity : SceneEntity 
    {
        private PointCloudHandler m_pointcloudHandler;
        private PCAppearanceHandler m_pcAppearanceHandler;
        /// <summary>
        ///     The Type of entity
        /// </summary>
        public override EntityType EntityType => EntityType.POINTCLOUD;


        public PointCloudHandler PointCloudHandler
        {
            get => m_pointcloudHandler;
            set { return; }
        }

        /// <summary>
        ///     The Target Point path
        /// </summary>
        public string Path
        {
            // The path lives only in the POINTCLOUD behaviour, which ConfigureFeatures adds. The
            // entity keeps no copy of it.
            get
            {
                TryGetBehaviour(Feature.POINTCLOUD, out PointCloudBehaviour behaviour);
                return behaviour.path;
            }
            set
            {
                TryGetBehaviour(Feature.POINTCLOUD, out PointCloudBehaviour behaviour);
                behaviour.path = value;
            }
        }

        /// <summary>
        ///     Constructor
        /// </summary>
        /// <param name="p_manager">The entity manager</param>
        public PointCloudEntity(IEntityManager p_manager) : base(p_manager)
        {
        }

        /// <summary>
        ///     Constructor
        /// </summary>
        /// <param name="p_manager">The entity manager</param>
        /// <param name="p_id">the specific id</param>
        public PointCloudEntity(IEntityManager p_manager, int p_id) : base(p_manager, p_id)
        {
        }

        public PCAppearanceHandler PCAppearanceHandler
        {
            get => m_pcAppearanceHandler;
            // Copies the five appearance values into the existing handler rather than replacing
            // it, so the handler stays bound to this scene part's OctopclAppearance. Needs
            // ConfigureHandlers to have created the handler first.
            set
            {
                m_pcAppearanceHandler.Shape = value.Shape;
                m_pcAppearanceHandler.IsAutomaticSize = value.IsAutomaticSize;
                m_pcAppearanceHandler.SplatSize = value.SplatSize;
                m_pcAppearanceHandler.Colors = value.Colors;
                m_pcAppearanceHandler.Gradient = value.Gradient;
            }
        }

        /// <summary>
        ///     Configures the feature for this entity using the entity manager and type
        /// </summary>
        protected override void ConfigureFeatures()
        {
            base.ConfigureFeatures();
            // Each feature is added only if missing, so running configuration again adds no
            // duplicate.
            if (!HasFeature(Feature.POINTCLOUD))
                AddFeature(Feature.POINTCLOUD);
            if (!HasFeature(Feature.APPEARANCE))
                AddFeature(Feature.APPEARANCE);
        }

        /// <summary>
        ///     Configures the handlers for this entity using the entity manager and features.
        /// </summary>
        protected override void ConfigureHandlers()
        {
            base.ConfigureHandlers();
            TryGetBehaviour(Feature.TRANSFORM, out TransformBehaviour tBehaviour);
            // Overwrites m_transformHandler after the base call, so the point-cloud transform
            // handler is the one left in place.
            m_transformHandler = new PointCloudTransformHandler(tBehaviour, ScenePart.transform, HierarchyConfiguration);
            TryGetBehaviour(Feature.POINTCLOUD, out PointCloudBehaviour behaviour);
            m_pointcloudHandler = new PointCloudHandler(behaviour, ScenePart.transform);
            TryGetBehaviour(Feature.APPEARANCE, out PCAppearanceBehaviour p_pcAppearanceBehaviour);
            OctopclAppearance octopclAppearance = ScenePart.GetComponent<OctopclAppearance>();
            m_pcAppearanceHandler = new PCAppearanceHandler(octopclAppearance, p_pcAppearanceBehaviour);
        }

        /// <summary>
        /// Reloads only when the server's current file path is not found on disk. The path is then
        /// taken from the POINTCLOUD behaviour, so a path set before loading wins. This uses
        /// m_pointcloudHandler, so ConfigureHandlers must already have run.
        /// </summary>
        protected override void ConfigureScenePart(GameObject p_scenePart)
        {
            // Load again the file if the path has been modified before the entity was actually loaded
            if (!System.IO.File.Exists(m_pointcloudHandler.OctopclTreeServer.filePath))
            {
                m_pointcloudHandler.OctopclTreeServer.filePath = Path;
                m_pointcloudHandler.OctopclTreeServer.LoadFile();
            }
        }
    }
}
