/*
 * Builds group entities and supplies their context menu. Each group gets the manager's icon and
 * falls back to the name "Combined" when neither its data nor its scene part provides one. The
 * menu's move-origin and unmerge entries are forwarded to the MoveOrigin and UncombineEntity
 * delegates, which must be assigned from outside for those entries to do anything.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using GARTATRO.RuntimeEditor;

namespace XRTwin.Data
{
    public class GroupEntityManager : EntityManager<GroupEntity>
    {
        /// <summary>
        /// Both delegates are invoked with the null-conditional operator, so leaving either unset
        /// turns its menu entry into a no-op.
        /// </summary>
        public Action<SceneEntity> UncombineEntity;
        public Action<SceneEntity> MoveOrigin;

        public GroupEntityManager(string p_iconName, XRModelConfiguration p_xrModelConfiguration) : base(p_iconName, p_xrModelConfiguration, 500)
        {
        }

        protected override GroupEntity CreateEntityFromData(List<Behaviour> p_data)
        {
            GroupEntity l_entity = new GroupEntity(this) { Icon = IconName };
            l_entity.CopyFeature(p_data);

            if (string.IsNullOrEmpty(l_entity.Name))
            {
                l_entity.Name = "Combined";
            }

            return l_entity;
        }

        protected override GroupEntity CreateEntityFromScenePart(GameObject p_scenePart)
        {
            GroupEntity l_entity = new GroupEntity(this) { Icon = IconName };
            l_entity.BindScenePart(p_scenePart);

            if (string.IsNullOrEmpty(l_entity.Name))
            {
                l_entity.Name = "Combined";
            }

            return l_entity;
        }

        protected override GroupEntity CreateEntityForceId(List<Behaviour> p_data, int p_id)
        {
            GroupEntity l_entity = new GroupEntity(this, p_id) { Icon = IconName };
            l_entity.CopyFeature(p_data);

            if (string.IsNullOrEmpty(l_entity.Name))
            {
                l_entity.Name = "Combined";
            }

            return l_entity;
        }

        private void OnMoveOrigin(SceneEntity p_entity)
        {
            MoveOrigin?.Invoke(p_entity);
        }

        /// <summary>
        /// Adds four entries in a fixed order. Only the save entry ignores the clicked entity and
        /// passes the base handler as is.
        /// </summary>
        public override void ContextMenuRequest(SceneEntity p_entity, List<IMenuItem> p_menu)
        {
            p_menu.Add(MenuCreator.CreateContextMenuItem("Save as library", OnEntitySavedInLibrary));
            p_menu.Add(MenuCreator.CreateContextMenuItem("Export 3D Model", () => OnEntityExport(p_entity)));
            p_menu.Add(MenuCreator.CreateContextMenuItem("Move origin", () => OnMoveOrigin(p_entity)));
            p_menu.Add(MenuCreator.CreateContextMenuItem("Unmerge", () => UncombineEntity?.Invoke(p_entity)));
        }
    }
}
