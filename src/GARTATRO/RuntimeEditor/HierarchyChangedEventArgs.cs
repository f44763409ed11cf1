/*
 * Event data carrying two tree items, an old and a new parent, set once in the constructor and
 * read-only afterward.
 */
using System;

namespace GARTATRO.RuntimeEditor
{
    public class HierarchyChangedEventArgs : EventArgs
    {
        public TreeViewData OldParent { get; private set; }
        public TreeViewData NewParent { get; private set; }
        public HierarchyChangedEventArgs(TreeViewData p_oldParent, TreeViewData p_newParent)
        {
            OldParent = p_oldParent;
            NewParent = p_newParent;
        }
    }
}
