#region

using System;
using XRTwin.Graphics;
using RalmeTor.Assembly;
using UnityEngine;
using xde;
using xde.unity;
using RalmeTor.Command;


#endregion

namespace XRTwin.Data
{
    /// <summary>
    ///     Entity robot, representing a <see cref="VisualEntity" /> representing a robot
    /// </summary>
    public class RobotEntity : SceneEntity
    {
        /// <summary>
        ///     The Type of entity
        /// </summary>
        public override EntityType EntityType => EntityType.ROBOT;

        /// <summary>
        ///     Constructor
        /// </summary>
        /// <param name="p_manager">The entity manager</param>
        public RobotEntity(IEntityManager p_manager) : base(p_manager)
        {
        }

        /// <summary>
        ///     Constructor
        /// </summary>
        /// <param name="p_manager">The entity manager</param>
        /// <param name="p_id">the specific id</param>
        public RobotEntity(IEntityManager p_manager, int p_id) : base(p_manager, p_id)
        {
        }
    }
}
