/*
 * Creates RobotEntity objects for scene parts carrying an XdeRobot component, or from saved
 * behaviour lists, giving each the manager's icon. The three factory overrides differ only in how
 * the entity is filled: saved data is copied in, a scene part is bound, or saved data is copied
 * under a forced id.
 */
using System.Collections.Generic;
using UnityEngine;
using RalmeTor.Robots;

namespace XRTwin.Data
{
    /// <summary>
    /// Manages the robots of the scene.
    /// </summary>
    public class RobotEntityManager : EntityManager<RobotEntity>
    {
        public RobotEntityManager(string p_iconName, XRModelConfiguration p_xrModelConfiguration) : base(p_iconName, p_xrModelConfiguration, 500)
        {
        }

        public override bool CanManageScenePart(GameObject p_scenePart)
        {
            // Objects without an XdeRobot component are refused.
            return p_scenePart.GetComponent<XdeRobot>() != null;
        }

        protected override RobotEntity CreateEntityFromData(List<Behaviour> p_data)
        {
            RobotEntity l_entity = new RobotEntity(this) { Icon = IconName };
            l_entity.CopyFeature(p_data);
            return l_entity;
        }

        protected override RobotEntity CreateEntityFromScenePart(GameObject p_scenePart)
        {
            RobotEntity l_entity = new RobotEntity(this) { Icon = IconName };
            l_entity.BindScenePart(p_scenePart);
            return l_entity;
        }

        protected override RobotEntity CreateEntityForceId(List<Behaviour> p_data, int p_id)
        {
            RobotEntity l_entity = new RobotEntity(this, p_id) { Icon = IconName };
            l_entity.CopyFeature(p_data);
            return l_entity;
        }
    }
}
