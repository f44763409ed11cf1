/*
 * Forwards a TreeView's drag gestures to the runtime editor's shared drag-and-drop service,
 * passing the tree as the drag source together with the dragged items.
 */
using Battlehub.RTCommon;
using Battlehub.UIControls;

namespace GARTATRO.RuntimeEditor
{
    public class BaseItemDragController : IItemDragController
    {
        public IRTE Editor { get; protected set; }
        public TreeView TreeView { get; protected set; }

        public BaseItemDragController(IRTE p_editor, TreeView p_treeView)
        {
            Editor = p_editor;
            TreeView = p_treeView;
        }

        public virtual void OnItemDragEnter(object p_sender, ItemDropCancelArgs p_args)
        {
        }

        public virtual void OnItemBeginDrag(object p_sender, ItemArgs p_args)
        {
            Editor.DragDrop.RaiseBeginDrag(TreeView, p_args.Items, p_args.PointerEventData);
        }

        public virtual void OnItemDrag(object p_sender, ItemArgs p_args)
        {
            Editor.DragDrop.RaiseDrag(p_args.PointerEventData);
        }

        public virtual void OnItemEndDrag(object p_sender, ItemArgs p_args)
        {
            // The drop is raised only while the service still reports an active drag.
            // BaseItemDropController.OnItemDrop makes the same check.
            if (Editor.DragDrop.InProgress)
            {
                Editor.DragDrop.RaiseDrop(p_args.PointerEventData);
            }
        }
    }
}
