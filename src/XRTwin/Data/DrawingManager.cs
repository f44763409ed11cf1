/*
 * Manages drawing entities, meaning scene objects that carry a MeshRenderer, and works with a
 * NodeManager when a whole loaded hierarchy arrives. OnDrawingLoaded walks that hierarchy
 * recursively. Each GameObject with a MeshRenderer becomes a drawing entity, and every other
 * GameObject becomes a node entity from NodeManager, parented to the entity made for its parent.
 * Both managers run a MULTI_CREATION operation around the walk, so NodeManager must be set
 * beforehand. Pasting an appearance is turned into a PastColors event rather than a normal value
 * paste.
 */
using System.Collections.Generic;
using UnityEngine;

namespace XRTwin.Data
{
    using GARTATRO.RuntimeEditor;

    public class DrawingManager : EntityManager<DrawingEntity>
    {
        #region EVENTS

        public event System.Action<Color[]> PastColors;

        #endregion

        #region PROPERTIES

        public NodeManager NodeManager { get; set; }
        #endregion

        #region CONSTRUCTORS

        public DrawingManager(string p_iconName, XRModelConfiguration p_xrModelConfiguration) : base(p_iconName, p_xrModelConfiguration, 500)
        {
        }

        #endregion

        #region METHODS

        public override bool CanManageScenePart(GameObject p_scenePart)
        {
            // MeshRenderer only on the object itself counts; children are not checked.
            return p_scenePart.GetComponent<MeshRenderer>() != null;
        }
        protected override DrawingEntity CreateEntityFromData(List<Behaviour> p_data)
        {
            var l_entity = new DrawingEntity(this);
            l_entity.CopyFeature(p_data, true);
            l_entity.Icon = IconName;
            RegisterConfigurations(l_entity, l_entity.EntityType);
            return l_entity;
        }

        protected override DrawingEntity CreateEntityFromScenePart(GameObject p_scenePart)
        {
            var l_entity = new DrawingEntity(this) { Icon = IconName };
            l_entity.BindScenePart(p_scenePart);
            // A scene part with an empty name is renamed "Drawing", which also renames the
            // GameObject.
            if (string.IsNullOrEmpty(l_entity.Name))
            {
                l_entity.Name = "Drawing";
            }

            return l_entity;
        }

        protected override DrawingEntity CreateEntityForceId(List<Behaviour> p_data, int p_id)
        {
            var l_entity = new DrawingEntity(this, p_id);
            l_entity.CopyFeature(p_data, true);
            l_entity.Icon = IconName;
            return l_entity;
        }

        private SceneEntity CreateEntity(Entity p_parent, GameObject p_object)
        {
            // Depth-first walk. The root gets a null parent, and each child is created with the
            // entity of its own GameObject as parent, whichever manager created it.
            IEntityManager l_manager = CanManageScenePart(p_object) ? this : NodeManager;

            var l_entity = l_manager.CreateEntity(p_object, p_parent);

            foreach (Transform l_child in p_object.transform)
            {
                CreateEntity(l_entity, l_child.gameObject);
            }

            return l_entity;
        }

        public void OnDrawingLoaded(GameObject p_object)
        {
            BeginOperation(EntityOperation.MULTI_CREATION);
            // The NodeManager operation is opened after this manager's and closed before it, so
            // the two operations nest.
            NodeManager.BeginOperation(EntityOperation.MULTI_CREATION);
            m_creation.Selected.Add(CreateEntity(null, p_object));
            NodeManager.EndOperation();
            EndOperation();
        }

        protected override void PasteValue(ContextMenuItem<CopyDataHolder> l_item, Behaviour l_storedBehaviour)
        {
            // An appearance paste only raises PastColors when the stored behaviour is a
            // MeshAppearanceBehaviour. Any other appearance behaviour does nothing, and other
            // features use the base paste.
            if(l_item.Context.Feature == Feature.APPEARANCE)
            {
                if(l_storedBehaviour is MeshAppearanceBehaviour l_meshAppearance)
                {
                    PastColors?.Invoke(l_meshAppearance.Colors);
                }
            }
            else
            {
                base.PasteValue(l_item, l_storedBehaviour);
            }
        }
        #endregion
    }
}
