/*
 * Holds the per-item state that a TreeView keeps in its flat list of visible items, and answers
 * questions about children by scanning that list for entries whose Parent is this object.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace GARTATRO.RuntimeEditor
{
    /// <summary>
    /// The tree state of one item of a TreeView: its parent, depth, expansion, selection and indent.
    /// </summary>
    public class TreeViewData
    {
        public event Action<TreeViewData> IndentUpdated;

        private float m_indent;

        public object Item { get; set; }
        public TreeViewData Parent { get; set; }
        public bool IsExpanded { get; set; }
        public bool CanExpand { get; set; }
        public bool IsSelected { get; set; }
        /// <summary>The depth under the parents, unless an item sets its own (e.g. flat, without indentation).</summary>
        public int Depth { get => m_depth ?? (Parent == null ? 0 : Parent.Depth + 1); set => m_depth = value; }
        /// <summary>
        /// Null until Depth is set; once set, it overrides the parent chain for good, whereas a
        /// grandchild otherwise gets 0 + 1 + 1 = 2.
        /// </summary>
        private int? m_depth;

        public float Indent
        {
            get => m_indent;
            set
            {
                m_indent = value;
                IndentUpdated?.Invoke(this);
            }
        }

        public void ClearIndentUpdatedListners()
        {
            IndentUpdated = null;
        }

        public bool HasChildren(TreeView p_treeView)
        {
            return Children(p_treeView).Any();
        }

        public TreeViewData FirstChild(TreeView p_treeView)
        {
            return Children(p_treeView).FirstOrDefault();
        }

        public TreeViewData NextChild(TreeView p_treeView, TreeViewData p_currentChild)
        {
            // If the given entry is not a child here, SkipWhile consumes the whole list and the
            // result is null.
            return Children(p_treeView).SkipWhile(p_child => p_child != p_currentChild).Skip(1).FirstOrDefault();
        }

        public TreeViewData LastChild(TreeView p_treeView)
        {
            return Children(p_treeView).LastOrDefault();
        }

        public TreeViewData LastDescendant(TreeView p_treeView)
        {
            TreeViewData last = LastChild(p_treeView);
            // Recurses through the last child each time, so it returns the deepest last entry, or
            // the last child itself when that has no children.
            return last == null ? null : last.LastDescendant(p_treeView) ?? last;
        }

        private IEnumerable<TreeViewData> Children(TreeView p_treeView)
        {
            // Only entries present in the view's list count, so an item whose children have been
            // collapsed away reports none even while CanExpand is true.
            return p_treeView.Data.Where(p_data => p_data.Parent == this);
        }

        public override string ToString()
        {
            return "Depth " + Depth + (IsExpanded ? " expanded" : string.Empty);
        }
    }
}
