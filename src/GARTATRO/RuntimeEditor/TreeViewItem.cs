/*
 * Supplies the serialized TreeViewItemDelegate that the base class uses for indent control
 * targets.
 */
using UnityEngine;

namespace GARTATRO.RuntimeEditor
{
    public class TreeViewItem : AbstractTreeViewItem
    {
        [SerializeField] protected TreeViewItemDelegate m_itemDelegate;

        public override IItemDelegate ItemDelegate
        {
            get {
                return m_itemDelegate;
            }
        }
    }
}
