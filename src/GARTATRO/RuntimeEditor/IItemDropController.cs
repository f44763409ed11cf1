/*
 * Declares handlers for the start of a drop, which gets cancel args, and for the drop itself.
 */
using Battlehub.UIControls;

namespace GARTATRO.RuntimeEditor
{
    public interface IItemDropController
    {
        void OnItemBeginDrop(object p_sender, ItemDropCancelArgs p_args);
        void OnItemDrop(object p_sender, ItemDropArgs p_args);
    }
}
