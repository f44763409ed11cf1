/*
 * Adapts the base hierarchy controller for scene entities so that every tree move goes through a
 * ReparentAction, and blocks row expansion while the filter model is active. MoveItems hands the
 * drop to that action, which calls back into DoMoveItems to do the move and is also given the
 * model's silent insert and invalidate methods. A drop with no action and no destination detaches
 * each item from its parent and re-adds it at the top level.
 */
using XRTwin.Data;
using GARTATRO.RuntimeEditor;

namespace XRTwin.UI
{
    public class HierarchyController : BaseHierarchyController<SceneEntity>
    {
        private XRFilterModel m_filter;
        private readonly ReparentAction m_reparentAction;

        public HierarchyController(IItemModel<SceneEntity> p_model, TreeView p_treeView, XRFilterModel p_filter) : base(p_model, p_treeView)
        {
            m_filter = p_filter;
            m_reparentAction = new ReparentAction(DoMoveItems, p_model.InsertChildWithoutNotify, p_model.Invalidate);
        }

        public override void OnItemExpanding(object p_sender, Battlehub.UIControls.VirtualizingItemExpandingArgs p_args)
        {
            if (m_filter.IsActive)
            {
                return;
            }

            base.OnItemExpanding(p_sender, p_args);
        }
        public override void MoveItems(SceneEntity p_destination, SceneEntity[] p_items, Battlehub.UIControls.ItemDropAction p_action)
        {
            m_reparentAction.Do(p_destination, p_items, p_action);
        }

        private void DoMoveItems(SceneEntity p_destination, SceneEntity[] p_items, Battlehub.UIControls.ItemDropAction p_action)
        {
            if (p_action == Battlehub.UIControls.ItemDropAction.None)
            {
                if (p_destination == null)
                {
                    foreach (SceneEntity item in p_items)
                    {
                        // Removing and adding without notify keeps each item's update silent; the
                        // single Invalidate after the loop refreshes the view once.
                        Model.RemoveChildWithoutNotify(item, Model.GetParent(item));
                        Model.AddChildWithoutNotify(item, null);
                    }
                    Model.Invalidate();
                    return;
                }
            }
            else
            {
                base.MoveItems(p_destination, p_items, p_action);
            }
        }
    }
}
