#region

using UnityEngine;
using RalmeTor.Assembly;

#endregion

namespace XRTwin.Data
{
    /// <summary>
    ///     Entity target point, representing a <see cref="VisualEntity" /> representing a target point
    /// </summary>
    public class TargetEntity : SceneEntity
    {
        private TargetPointHandler m_targetPointHandler;

        /// <summary>
        ///     The Type of entity
        /// </summary>
        public override EntityType EntityType =>EntityType.KEYPOINT;

        public TargetPointHandler TargetPointHandler
        {
            get => m_targetPointHandler;
            // Copies the nine values into the handler already built, instead of swapping it. This
            // keeps the transform it was created with. It needs ConfigureHandlers to have run
            // first.
            private set
            {
                m_targetPointHandler.Distance = value.Distance;
                m_targetPointHandler.MainAxis = value.MainAxis;
                m_targetPointHandler.Angle1 = value.Angle1;
                m_targetPointHandler.Angle1Symmetry = value.Angle1Symmetry;
                m_targetPointHandler.Angle2 = value.Angle2;
                m_targetPointHandler.Angle2Symmetry = value.Angle2Symmetry;
                m_targetPointHandler.Alignment = value.Alignment;
                m_targetPointHandler.Welding = value.Welding;
                m_targetPointHandler.PreUnfix = value.PreUnfix;
            }
        }

        /// <summary>
        ///     Constructor
        /// </summary>
        /// <param name="p_manager">The entity manager</param>
        public TargetEntity(IEntityManager p_manager) : base(p_manager)
        {
        }

        /// <summary>
        ///     Constructor
        /// </summary>
        /// <param name="p_manager">The entity manager</param>
        /// <param name="p_id">the specific id</param>
        public TargetEntity(IEntityManager p_manager, int p_id) : base(p_manager, p_id)
        {
        }

        /// <summary>
        ///     Configures the feature for this entity using the entity manager and type
        /// </summary>
        protected override void ConfigureFeatures()
        {
            base.ConfigureFeatures();
            if (!HasFeature(Feature.TARGET))
                AddFeature(Feature.TARGET);
        }

        /// <summary>
        ///     Configures the handlers for this entity using the entity manager and features.
        /// </summary>
        protected override void ConfigureHandlers()
        {
            base.ConfigureHandlers();
            // Only the transform is supplied and the other two arguments are null. The transform
            // is read from m_transformHandler, so this line must stay after the base call.
            m_targetPointHandler = new TargetPointHandler(null, m_transformHandler.Transform, null);
        }
    }
}
