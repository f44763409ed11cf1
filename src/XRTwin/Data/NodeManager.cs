/*
 * Manages plain scene entities, which are nodes without geometry, and also receives the mesh-less
 * objects of CAD imports from ModelManager. The data-based factories name a nameless node "Empty
 * Node", while a node built from a scene part takes the GameObject's name. Nodes created by the
 * user go through a CreateNodeAction that calls back into DoCreateNode. The context menu forwards
 * move-origin and merge requests to delegates assigned from outside.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using GARTATRO.RuntimeEditor;

namespace XRTwin.Data
{
    public class NodeManager : EntityManager<SceneEntity>
    {
        public Action<SceneEntity> GroupHierarchy { get; set; }
        public Func<SceneEntity, bool> CanGroup { get; set; }
        public Action<SceneEntity> MoveOrigin;
        private readonly CreateNodeAction m_createNodeAction;

        public NodeManager(string p_iconName, XRModelConfiguration p_xrModelConfiguration) : base(p_iconName, p_xrModelConfiguration, 500)
        {
            m_createNodeAction = new CreateNodeAction(DoCreateNode);
        }

        public SceneEntity CreateNode(bool p_shouldBeSelected = true, bool p_shouldBeAttached = true) => m_createNodeAction.Do(p_shouldBeSelected, p_shouldBeAttached, null);

        protected override SceneEntity CreateEntityFromData(List<Behaviour> p_data)
        {
            SceneEntity l_entity = new SceneEntity(this) { Icon = IconName };
            l_entity.CopyFeature(p_data);

            if (string.IsNullOrEmpty(l_entity.Name))
            {
                l_entity.Name = "Empty Node";
            }

            return l_entity;
        }

        protected override SceneEntity CreateEntityFromScenePart(GameObject p_scenePart)
        {
            // The GameObject's name is used as is with no fallback, so an object with an empty
            // name gives a node with an empty name.
            SceneEntity l_entity = new SceneEntity(this) { Icon = IconName, Name = p_scenePart.name };
            l_entity.BindScenePart(p_scenePart);
            return l_entity;
        }

        protected override SceneEntity CreateEntityForceId(List<Behaviour> p_data, int p_id)
        {
            SceneEntity l_entity = new SceneEntity(this, p_id) { Icon = IconName };
            l_entity.CopyFeature(p_data);

            if (string.IsNullOrEmpty(l_entity.Name))
            {
                l_entity.Name = "Empty Node";
            }

            return l_entity;
        }

        public override void ContextMenuRequest(SceneEntity p_entity, List<IMenuItem> p_menu)
        {
            p_menu.Add(MenuCreator.CreateContextMenuItem("Save as library", () => OnEntitySavedInLibrary()));
            p_menu.Add(MenuCreator.CreateContextMenuItem("Export 3D Model", () => OnEntityExport(p_entity)));
            p_menu.Add(MenuCreator.CreateContextMenuItem("Move origin", () => OnMoveOrigin(p_entity)));
            // Merge is offered with the same condition and text as on model entities, and its
            // condition is false when CanGroup is unassigned.
            p_menu.Add(MenuCreator.CreateContextMenuItem(
                 $"Merge",
                 () => GroupHierarchy?.Invoke(p_entity),
                 () => CanGroup?.Invoke(p_entity) ?? false,
                 $"You can merge only 3D models and nodes"
             ));
        }

        private SceneEntity DoCreateNode(bool p_shouldBeSelected, bool p_shouldBeAttached, SceneEntity p_parentEntity = null)
        {
            BeginOperation(EntityOperation.CREATION);
            SceneEntity l_entity = new SceneEntity(this) { Name = "Empty Node" };
            // The scene part comes from ScenePartCreator when it is assigned; otherwise null is
            // passed to BindScenePart.
            l_entity.BindScenePart(ScenePartCreator?.Invoke(l_entity));
            // Attaching to the parent happens before FinalizeEntityCreation, and both run within
            // the one creation operation.
            p_parentEntity?.AddChildToRoot(l_entity);
            FinalizeEntityCreation(l_entity, p_shouldBeSelected, p_shouldBeAttached);

            EndOperation();
            return l_entity;
        }

        private void OnMoveOrigin(SceneEntity p_entity)
        {
            MoveOrigin?.Invoke(p_entity);
        }
    }
}
