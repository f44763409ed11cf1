#region

using System;

#endregion

namespace XRTwin.Data
{
    /// <summary>
    ///     Entity VirtualCamera, representing a <see cref="VisualEntity" /> representing additional camera
    /// </summary>
    public class VirtualCameraEntity : SceneEntity
    {

        private AdditionalCameraHandler m_additionalCameraHandler;
        /// <summary>
        ///     The Type of entity
        /// </summary>
        public override EntityType EntityType => EntityType.VIRTUAL_CAMERA;

        /// <summary>
        ///     Constructor
        /// </summary>
        /// <param name="p_manager">The entity manager</param>
        public VirtualCameraEntity(IEntityManager p_manager) : base(p_manager)
        {

        }

        /// <summary>
        ///     Constructor
        /// </summary>
        /// <param name="p_manager">The entity manager</param>
        /// <param name="p_id">the specific id</param>
        public VirtualCameraEntity(IEntityManager p_manager, int p_id) : base(p_manager, p_id)
        {
        }

        /// <summary>
        ///     Configures the feature for this entity using the entity manager and type
        /// </summary>
        protected override void ConfigureFeatures()
        {
            base.ConfigureFeatures();
            if (!HasFeature(Feature.CAMERA))
                AddFeature(Feature.CAMERA);
        }

        /// <summary>
        ///     Configures the handlers for this entity using the entity manager and features.
        /// </summary>
        protected override void ConfigureHandlers()
        {
            base.ConfigureHandlers();
            // The CAMERA behaviour is looked up here; ConfigureFeatures adds CAMERA when it is
            // missing.
            TryGetBehaviour(Feature.CAMERA, out CameraBehaviour camBehaviour);
            // GetComponent gives null when the scene part lacks an AdditionalCamera. The "as" cast
            // gives null when m_manager is not a VirtualCameraEntityManager.
            m_additionalCameraHandler = new AdditionalCameraHandler(camBehaviour, ScenePart.GetComponent<AdditionalCamera>(),m_manager as VirtualCameraEntityManager);
        }


        /// <summary>
        /// Stays null until ConfigureHandlers has run.
        /// </summary>
        public AdditionalCameraHandler AdditionalCameraHandler => m_additionalCameraHandler;
    }
}
