/*
 * Declares a tree item's state: its parent, permissions for editing, dragging, selecting,
 * expanding, reparenting and holding children, selection and expansion flags, indent, and its
 * IItemDelegate.
 */
namespace GARTATRO.RuntimeEditor
{
    public interface ITreeViewItem
    {
        TreeViewData Parent { get; set; }
        bool CanChangeHierarchy { get; set; }
        bool CanHaveChildren { get; set; }
        bool HasChildren { get; }
        bool CanBeEdited { get; set; }
        bool CanBeDragged { get; set; }
        bool IsSelected { get; set; }
        bool CanBeSelected { get; set; }
        bool CanExpand { get; set; }
        bool IsExpanded { get; set; }
        float Indent { get; }
        IItemDelegate ItemDelegate { get; }
        void UpdateIndent();
    }
}
