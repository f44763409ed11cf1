/*
 * Extends the Battlehub tree item binding arguments with a settable item delegate.
 */
using Battlehub.UIControls;

namespace GARTATRO.RuntimeEditor
{
    public class TreeViewBinding : VirtualizingTreeViewItemDataBindingArgs
    {
        public IItemDelegate ItemDelegate { get; set; }
    }
}
