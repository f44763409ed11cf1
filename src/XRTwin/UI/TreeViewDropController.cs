/*
 * Validates a hierarchy drop just before it happens: it hides the drag marker and sets Cancel from
 * the entity model, checking only the first dragged item. Drops on empty space or beside a
 * top-level entity go through; SetLastChild checks the target as the new parent, and other actions
 * check the target's parent.
 */
using Battlehub.RTCommon;
using Battlehub.UIControls;
using GARTATRO.RuntimeEditor;
using XRTwin.Data;

namespace XRTwin.UI
{
    public class TreeViewDropController<T> : BaseItemDropController<T> where T : class
    {
        private readonly XREntityModel m_model;
        private readonly DragMarker m_marker;
        public TreeViewDropController(IRTE p_editor, IHierarchyController<T> p_hierarchy, XREntityModel p_model, DragMarker p_dragMarker) : base(p_editor, p_hierarchy)
        {

            m_model = p_model;
            m_marker = p_dragMarker;
        }

        public override void OnItemBeginDrop(object p_sender, ItemDropCancelArgs p_args)
        {
            base.OnItemBeginDrop(p_sender, p_args);
            m_marker.SetEnabled(false);

            Entity l_target = p_args.DropTarget as Entity;
            if (l_target == null)
            {
                p_args.Cancel = false;
                return;
            }

            if (p_args.Action == ItemDropAction.SetLastChild)
            {
                p_args.Cancel = !m_model.CanChangeHierarchy(p_args.DragItems[0] as Entity, l_target).Result;
                return;
            }

            // A target without a parent is allowed without asking the model, unlike the drag
            // controller, which still checks against a null parent.
            if (l_target.Parent == null)
            {
                p_args.Cancel = false;
                return;
            }

            p_args.Cancel = !m_model.CanChangeHierarchy(p_args.DragItems[0] as Entity, l_target.Parent).Result;

        }
    }
}
