/*
 * Creates TargetEntity objects for objects carrying an XdeAsbKeypoint, either from saved
 * behaviours, from a bound scene part or from saved behaviours under a forced id, each tagged with
 * the manager's icon.
 */
using System.Collections.Generic;
using UnityEngine;
using RalmeTor.Assembly;

namespace XRTwin.Data
{
    /// <summary>
    /// Manages the target points (objects holding an XdeAsbKeypoint) that placing actions aim at.
    /// </summary>
    public class TargetEntityManager : EntityManager<TargetEntity>
    {
        public TargetEntityManager(string p_iconName, XRModelConfiguration p_xrModelConfiguration) : base(p_iconName, p_xrModelConfiguration, 500)
        {
        }

        public override bool CanManageScenePart(GameObject p_scenePart)
        {
            return p_scenePart.GetComponent<XdeAsbKeypoint>() != null;
        }

        protected override TargetEntity CreateEntityFromData(List<Behaviour> p_data)
        {
            TargetEntity l_entity = new TargetEntity(this) { Icon = IconName };
            l_entity.CopyFeature(p_data);
            return l_entity;
        }

        protected override TargetEntity CreateEntityFromScenePart(GameObject p_scenePart)
        {
            TargetEntity l_entity = new TargetEntity(this) { Icon = IconName };
            l_entity.BindScenePart(p_scenePart);
            return l_entity;
        }

        protected override TargetEntity CreateEntityForceId(List<Behaviour> p_data, int p_id)
        {
            TargetEntity l_entity = new TargetEntity(this, p_id) { Icon = IconName };
            l_entity.CopyFeature(p_data);
            return l_entity;
        }

        /// <summary>
        /// Makes the entity of a keypoint object, in a creation operation of its own.
        /// </summary>
        public TargetEntity CreateTargetEntity(Transform p_target)
        {
            // The CREATION operation is opened before CreateEntity and closed after it, so the new
            // entity is recorded within this single operation.
            BeginOperation(EntityOperation.CREATION);
            // The as cast yields null if CreateEntity returns an entity of another type; p_target
            // itself must not be null, since its gameObject is read.
            TargetEntity l_entity = CreateEntity(p_target.gameObject) as TargetEntity;
            EndOperation();
            return l_entity;
        }
    }
}
