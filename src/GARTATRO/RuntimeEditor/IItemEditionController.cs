/*
 * Declares begin and end edit handlers, each receiving the sender and a TreeViewBinding.
 */
namespace GARTATRO.RuntimeEditor
{
    public interface IItemEditionController
    {
        void OnItemBeginEdit(object p_sender, TreeViewBinding p_args);
        void OnItemEndEdit(object p_sender, TreeViewBinding p_args);
    }
}
