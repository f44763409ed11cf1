/*
 * Passes the begin and end edit events of a tree row straight to that row's ItemDelegate.
 */
using Battlehub.UIControls;

namespace GARTATRO.RuntimeEditor
{
    public class BaseItemEditionController : IItemEditionController
    {
        public void OnItemBeginEdit(object p_sender, TreeViewBinding p_args)
        {
            p_args.ItemDelegate.BeginEdit();
        }

        public void OnItemEndEdit(object p_sender, TreeViewBinding p_args)
        {
            p_args.ItemDelegate.EndEdit();
        }
    }
}
