/*
 * Declares handlers for the stages of dragging an item: enter, begin, drag and end. Each handler
 * takes a sender and an args object.
 */
using Battlehub.UIControls;

namespace GARTATRO.RuntimeEditor
{
    public interface IItemDragController
    {
        void OnItemDragEnter(object p_sender, ItemDropCancelArgs p_args);
        void OnItemBeginDrag(object p_sender, ItemArgs p_args);
        void OnItemDrag(object p_sender, ItemArgs p_args);
        void OnItemEndDrag(object p_sender, ItemArgs p_args);
    }
}
