/*
 * Turns a drop inside the TreeView into a hierarchy move. It first closes any active editor
 * drag-and-drop, then hands the target, the dragged items and the drop action to the hierarchy
 * controller.
 */
using Battlehub.RTCommon;
using Battlehub.UIControls;
using System.Linq;

namespace GARTATRO.RuntimeEditor
{
    public class BaseItemDropController<T> : IItemDropController where T : class
    {
        public IRTE Editor { get; protected set; }
        public IHierarchyController<T> Hierarchy { get; protected set; }

        public BaseItemDropController(IRTE p_editor, IHierarchyController<T> p_hierarchy)
        {
            Editor = p_editor;
            Hierarchy = p_hierarchy;
        }

        public virtual void OnItemBeginDrop(object p_sender, ItemDropCancelArgs p_args)
        {
        }

        public virtual void OnItemDrop(object p_sender, ItemDropArgs p_args)
        {
            if (Editor.DragDrop.InProgress)
            {
                Editor.DragDrop.RaiseDrop(p_args.PointerEventData);
            }

            // A target that is not of type T becomes null, and OfType leaves out dragged objects
            // that are not of type T.
            T l_destination = p_args.DropTarget as T;
            T[] l_items = p_args.DragItems.OfType<T>().ToArray();

            Hierarchy.MoveItems(l_destination, l_items, p_args.Action);
        }
    }
}
