/*
 * Entity manager for game objects that carry an XdeRigidBody. It accepts such scene parts, builds
 * RigidBodyEntity objects from stored behaviours, from a scene part or with a given id, and fills
 * their context menu. The delegate members are assigned from outside. KinematicsManager stays null
 * until Init is called.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using GARTATRO.RuntimeEditor;
using RalmeTor.Core;
using RalmeTor.Studio;

namespace XRTwin.Data
{
    /// <summary>
    /// Manages the physicalized parts (objects holding an XdeRigidBody). Their handlers reach the
    /// parent part and the entity of a game object through the providers the physics controller sets.
    /// </summary>
    public class RigidBodyEntityManager : EntityManager<RigidBodyEntity>
    {
        public Func<int, SceneEntity> ParentPartProvider { get; set; }
        public Func<GameObject, SceneEntity> GetEntityFromGameobject { get; set; }
        public Action<SceneEntity> UncombineEntity;
        public Action<SceneEntity> MoveOrigin;
        /// <summary>Physicalizes the parts; set by the physics controller through Init.</summary>
        public KinematicsManager KinematicsManager { get; private set; }

        public event Action<Color[]> PastColors;
        public event Action JointTypeChanged;

        public RigidBodyEntityManager(string p_iconName, XRModelConfiguration p_xrModelConfiguration) : base(p_iconName, p_xrModelConfiguration, 500)
        {
        }

        public void Init(KinematicsManager p_kinematicsManager)
        {
            KinematicsManager = p_kinematicsManager;
        }

        /// <summary>
        /// Only the presence of the component decides. The scene part must not be null, because
        /// GetComponent is called on it.
        /// </summary>
        public override bool CanManageScenePart(GameObject p_scenePart)
        {
            return p_scenePart.GetComponent<XdeRigidBody>() != null;
        }

        public void OnJointTypeChanged()
        {
            JointTypeChanged?.Invoke();
        }

        /// <summary>
        /// Features are copied before the icon is set. Unlike CreateEntityForceId, no id is passed
        /// in here.
        /// </summary>
        protected override RigidBodyEntity CreateEntityFromData(List<Behaviour> p_data)
        {
            RigidBodyEntity l_entity = new RigidBodyEntity(this);
            l_entity.CopyFeature(p_data);
            l_entity.Icon = IconName;
            return l_entity;
        }

        protected override RigidBodyEntity CreateEntityFromScenePart(GameObject p_scenePart)
        {
            RigidBodyEntity l_entity = new RigidBodyEntity(this) { Icon = IconName };
            // The icon is set in the initializer, so it is already there when BindScenePart runs.
            l_entity.BindScenePart(p_scenePart);
            return l_entity;
        }

        protected override RigidBodyEntity CreateEntityForceId(List<Behaviour> p_data, int p_id)
        {
            RigidBodyEntity l_entity = new RigidBodyEntity(this, p_id);
            l_entity.CopyFeature(p_data);
            l_entity.Icon = IconName;
            return l_entity;
        }

        /// <summary>
        /// As for models, an appearance paste hands the stored colours to the colour editors.
        /// </summary>
        protected override void PasteValue(ContextMenuItem<EntityManager<RigidBodyEntity>.CopyDataHolder> l_item, Behaviour l_storedBehaviour)
        {
            // An APPEARANCE paste never reaches the base paste. A stored MeshAppearanceBehaviour
            // raises PastColors with its colours, and any other stored type is ignored.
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

        public override void ContextMenuRequest(SceneEntity p_entity, List<IMenuItem> p_menu)
        {
            // Save, Export and Move origin are added for every entity. Unmerge is added only when
            // the entity has the COMBINED feature.
            p_menu.Add(MenuCreator.CreateContextMenuItem("Save as library", OnEntitySavedInLibrary));
            p_menu.Add(MenuCreator.CreateContextMenuItem("Export 3D Model", () => OnEntityExport(p_entity)));
            // MoveOrigin and UncombineEntity are read when the item is clicked, not when the menu
            // is built. While they are unset, the item does nothing.
            p_menu.Add(MenuCreator.CreateContextMenuItem("Move origin", () => MoveOrigin?.Invoke(p_entity)));
            if (p_entity.HasFeature(Feature.COMBINED))
            {
                p_menu.Add(MenuCreator.CreateContextMenuItem("Unmerge", () => UncombineEntity?.Invoke(p_entity)));
            }
        }
    }
}
