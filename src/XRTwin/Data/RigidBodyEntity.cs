#region

using System;
using UnityEngine;
using XRTwin.Store;

#endregion

namespace XRTwin.Data
{
    /// <summary>
    ///     Entity for a rigid body having physical properties using a rigid body and colliders.
    /// </summary>
    public class RigidBodyEntity : SceneEntity
    {
        private RigidBodyHandler m_rigidBodyHandler;
        private ActuatorHandler m_actuatorHandler;

        /// <summary>
        ///     Type of entity
        /// </summary>
        public override EntityType EntityType => EntityType.RIGIDBODY;

        /// <summary>
        ///     Handler for rigid body entity
        /// </summary>
        public RigidBodyHandler RigidBodyHandler => m_rigidBodyHandler;

        public ActuatorHandler ActuatorHandler => m_actuatorHandler;

        /// <summary>
        ///     Constructor for rigid body entity
        /// </summary>
        /// <param name="p_manager">the entity manager</param>
        public RigidBodyEntity(IEntityManager p_manager) : base(p_manager)
        {
        }

        /// <summary>
        ///     Constructor for rigid body entity
        /// </summary>
        /// <param name="p_manager">the entity manager</param>
        /// <param name="p_id">an id</param>
        public RigidBodyEntity(IEntityManager p_manager, int p_id) : base(p_manager, p_id)
        {
        }

        /// <summary>
        ///     Manages and adds features to the entity based on its <see cref="EntityType" /> type.
        /// </summary>
        protected override void ConfigureFeatures()
        {
            base.ConfigureFeatures();
            // PHYSICS and STATISTICS are added only when missing, so a feature already present is
            // not added twice.
            if (!HasFeature(Feature.PHYSICS))
                AddFeature(Feature.PHYSICS);
            if (!HasFeature(Feature.STATISTICS))
                AddFeature(Feature.STATISTICS);
        }

        /// <summary>
        ///     Configures the handlers for this entity using the entity manager and features.
        /// </summary>
        protected override void ConfigureHandlers()
        {
            base.ConfigureHandlers();
            // Manager is cast with "as", so a manager of any other type hands null to the rigid
            // body handler instead of throwing.
            RigidBodyEntityManager l_manager = Manager as RigidBodyEntityManager;
            // Both handlers take TransformHandler as it stands after the base call, so they must
            // stay below base.ConfigureHandlers.
            m_rigidBodyHandler = new RigidBodyHandler(TransformHandler, l_manager, this);
            m_actuatorHandler = new ActuatorHandler(this, TransformHandler);
        }
    }
}
