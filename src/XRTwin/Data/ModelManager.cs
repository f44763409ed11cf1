/*
 * Manages entities backed by meshes and builds editor entities for imported CAD hierarchies and
 * for primitives. OnCadLoaded walks the imported GameObject tree and hands each object that has a
 * MeshRenderer to this manager and every other object to NodeManager, with both managers inside
 * one multi-creation operation. Primitives go through a CreatePrimitiveAction that calls back into
 * DoCreatePrimitive. Pasting an appearance is diverted to the PastColors event, and the context
 * menu forwards move-origin and merge requests to delegates set from outside.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using GARTATRO.RuntimeEditor;

namespace XRTwin.Data
{
    public class ModelManager : EntityManager<ModelEntity>
    {
        /// <summary>
        /// Must be set before OnCadLoaded runs, because mesh-less objects of an import are created
        /// through it.
        /// </summary>
        public NodeManager NodeManager { get; set; }

        public Material StandardTriplanar { get; set; }

        public Material TransparentTriplanar { get; set; }

        public Action<SceneEntity> MoveOrigin { get; set; }

        public Action<SceneEntity> GroupHierarchy { get; set; }

        public Func<SceneEntity, bool> CanGroup { get; set; }
        private readonly CreatePrimitiveAction m_createPrimitiveAction;

        public PrimitiveType primitiveType;

        public event Action<Color[]> PastColors;

        public ModelManager(string p_iconName, XRModelConfiguration p_xrModelConfiguration) : base(p_iconName, p_xrModelConfiguration, 500)
        {
            m_createPrimitiveAction = new CreatePrimitiveAction(DoCreatePrimitive);
        }

        public SceneEntity CreatePrimitive(PrimitiveType p_primitiveType, bool p_shouldBeSelected = true, bool p_shouldBeAttached = true) =>
            m_createPrimitiveAction.Do(p_primitiveType, p_shouldBeSelected, p_shouldBeAttached, null);

        public override bool CanManageScenePart(GameObject p_scenePart)
        {
            return (p_scenePart.GetComponent<MeshRenderer>() != null);
        }

        public void OnCadLoaded(GameObject p_object)
        {
            // The two operations are nested and closed in the reverse order of opening. Only the
            // root entity of the import is added to the selection.
            BeginOperation(EntityOperation.MULTI_CREATION);
            this.NodeManager.BeginOperation(EntityOperation.MULTI_CREATION);
            m_creation.Selected.Add(CreateEntity(null, p_object));
            NodeManager.EndOperation();
            EndOperation();
        }

        protected override ModelEntity CreateEntityFromData(List<Behaviour> p_data)
        {
            ModelEntity l_entity = new ModelEntity(this);
            l_entity.CopyFeature(p_data);
            l_entity.Icon = IconName;
            return l_entity;
        }

        protected override ModelEntity CreateEntityFromScenePart(GameObject p_scenePart)
        {
            ModelEntity l_entity = new ModelEntity(this) { Icon = IconName };
            l_entity.BindScenePart(p_scenePart);

            if (string.IsNullOrEmpty(l_entity.Name))
            {
                l_entity.Name = "Triangle set";
            }

            return l_entity;
        }

        protected override ModelEntity CreateEntityForceId(List<Behaviour> p_data, int p_id)
        {
            ModelEntity l_entity = new ModelEntity(this, p_id);
            l_entity.CopyFeature(p_data);
            l_entity.Icon = IconName;
            return l_entity;
        }

        protected override void PasteValue(ContextMenuItem<EntityManager<ModelEntity>.CopyDataHolder> l_item, Behaviour l_storedBehaviour)
        {
            // An appearance paste never reaches the base. A stored mesh appearance only raises
            // PastColors with its colors, and any other stored type is dropped.
            if (l_item.Context.Feature == Feature.APPEARANCE)
            {
                if (l_storedBehaviour is MeshAppearanceBehaviour l_behaviour)
                {
                    PastColors?.Invoke(l_behaviour.Colors);
                }
                return;
            }
            base.PasteValue(l_item, l_storedBehaviour);

        }

        private SceneEntity CreateEntity(Entity p_parent, GameObject p_object)
        {
            // The choice is made per object from its own components. For example, a root without a
            // MeshRenderer holding a wheel mesh yields a node entity with a model entity as its
            // child.
            IEntityManager l_entityManager = CanManageScenePart(p_object) ? this : NodeManager;
            SceneEntity l_entity = l_entityManager.CreateEntity(p_object, p_parent);

            foreach (Transform l_child in p_object.transform)
            {
                CreateEntity(l_entity, l_child.gameObject);
            }

            return l_entity;
        }

        public override void ContextMenuRequest(SceneEntity p_entity, List<IMenuItem> p_menu)
        {
            p_menu.Add(MenuCreator.CreateContextMenuItem("Save as library", () => OnEntitySavedInLibrary()));
            p_menu.Add(MenuCreator.CreateContextMenuItem("Export 3D Model", () => OnEntityExport(p_entity)));
            p_menu.Add(MenuCreator.CreateContextMenuItem("Move origin", () => OnMoveOrigin(p_entity)));
            // The condition callback yields false when CanGroup is unassigned, and the final
            // string is the text passed alongside it.
            p_menu.Add(MenuCreator.CreateContextMenuItem(
                     $"Merge",
                     () => GroupHierarchy?.Invoke(p_entity),
                     () => CanGroup?.Invoke(p_entity) ?? false,
                     $"You can merge only 3D models and nodes"
                 ));
        }

        private void OnMoveOrigin(SceneEntity p_entity)
        {
            MoveOrigin?.Invoke(p_entity);
        }

        private ModelEntity DoCreatePrimitive(PrimitiveType p_primitiveType, bool p_shouldBeSelected, bool p_shouldBeAttached, SceneEntity p_parentEntity = null)
        {
            BeginOperation(EntityOperation.CREATION);

            // The shape is stored in this public field before ScenePartCreator runs, because the
            // creator is handed only the entity.
            this.primitiveType = p_primitiveType;
            ModelEntity l_entity = new ModelEntity(this);
            l_entity.BindScenePart(ScenePartCreator(l_entity));

            // When a parent is given, the new entity is attached under it and moved to the
            // parent's world position and rotation. The public CreatePrimitive passes no parent.
            if (p_parentEntity != null)
            {
                p_parentEntity?.AddChildToRoot(l_entity);
                l_entity.ScenePart.transform.SetPositionAndRotation(p_parentEntity.ScenePart.transform.position, p_parentEntity.ScenePart.transform.rotation);
            }

            FinalizeEntityCreation(l_entity, p_shouldBeSelected, p_shouldBeAttached);

            EndOperation();
            return l_entity;
        }

        public enum PrimitiveType
        {
            SPHERE,
            CAPSULE,
            CYLINDER,
            CUBE,
            PLANE,
            PYRAMID
        }
    }
}
